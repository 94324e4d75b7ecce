namespace aquaSyncConfiguration.Data.ProjectTree
{
    /// <summary>
    /// One folder of a project as the folder tree list shows it. Folder 0 is the project root.
    /// TreeListId and ParentTreeListId are the key and parent fields of the tree list; the root has
    /// no parent (-1).
    /// </summary>
    public class TreeFolder
    {
        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Project name and folder names from the top down, separated by "/".
        /// </summary>
        public string Path { get; set; }

        public int TreeListId { get; set; }

        public int ParentTreeListId { get; set; }
    }
}
