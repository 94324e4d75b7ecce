using System;

namespace aqua.Dto.Tree
{
    /// <summary>
    /// A folder of a project; the top folders have parent 0.
    /// </summary>
    [Serializable]
    public class ProjectFolder
    {
        public virtual int Id { get; set; }

        public virtual int ProjectId { get; set; }

        public virtual string Name { get; set; }

        public virtual int ParentProjectFolderId { get; set; }
    }
}
