using System.Collections.Generic;
using System.Linq;
using aqua.Cache.Folders;
using aqua.Dto.Tree;

namespace aquaSyncConfiguration.Data.ProjectTree
{
    /// <summary>
    /// The folder tree of one project, as a flat list for the tree list (root first) and with
    /// lookups by folder id.
    /// </summary>
    public class ProjectTreeWrapper
    {
        private readonly CachedProjectTree _Tree;
        private readonly Dictionary<int, TreeFolder> _FoldersById = new Dictionary<int, TreeFolder>();

        public ProjectTreeWrapper(Project _project)
        {
            ProjectId = _project.Id;
            _Tree = new CachedProjectTree(_project.Id, _project.ProjectTreeTransfer);
            ProjectTree = new List<TreeFolder>();

            TreeFolder root = new TreeFolder() { Id = 0, Name = _project.Name, Path = _project.Name, TreeListId = 0, ParentTreeListId = -1 };
            _Add(root);
            _AddSubFolders(root);
        }

        public int ProjectId { get; private set; }

        /// <summary>
        /// All folders of the project, the root (id 0) first, each parent before its children.
        /// </summary>
        public List<TreeFolder> ProjectTree { get; private set; }

        /// <summary>
        /// The folder; null if the project has no folder with the id.
        /// </summary>
        public TreeFolder GetFolderById(int _folderId)
        {
            TreeFolder folder;
            return _FoldersById.TryGetValue(_folderId, out folder) ? folder : null;
        }

        /// <summary>
        /// The folder itself and all folders below it.
        /// </summary>
        public IEnumerable<int> GetSubFolderIds(int _folderId)
        {
            if (_folderId == 0)
            {
                return _FoldersById.Keys.ToList();
            }
            return _Tree.GetSubFoldersDeep(_folderId).Select(f => f.Id).ToList();
        }

        private void _Add(TreeFolder _folder)
        {
            _FoldersById[_folder.Id] = _folder;
            ProjectTree.Add(_folder);
        }

        private void _AddSubFolders(TreeFolder _parent)
        {
            foreach (ProjectFolder folder in _Tree.GetSubFolders(_parent.Id))
            {
                if (_FoldersById.ContainsKey(folder.Id))
                {
                    continue;
                }
                TreeFolder treeFolder = new TreeFolder()
                {
                    Id = folder.Id,
                    Name = folder.Name,
                    Path = _parent.Path + "/" + folder.Name,
                    TreeListId = folder.Id,
                    ParentTreeListId = _parent.TreeListId
                };
                _Add(treeFolder);
                _AddSubFolders(treeFolder);
            }
        }
    }
}
