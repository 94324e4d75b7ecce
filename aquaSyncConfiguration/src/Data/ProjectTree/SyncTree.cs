using System.Collections.Generic;
using aqua.Dto.RightsManagement;
using aqua.Dto.Tree;

namespace aquaSyncConfiguration.Data.ProjectTree
{
    /// <summary>
    /// The folder trees of the projects the user may configure, built after each refresh of the
    /// project list.
    /// </summary>
    public class SyncTree
    {
        private static readonly SyncTree _Instance = new SyncTree();

        private readonly object _Lock = new object();
        private Dictionary<int, ProjectTreeWrapper> _TreesByProjectId = new Dictionary<int, ProjectTreeWrapper>();
        private UserRightsInCustomer _UserRights;

        private SyncTree()
        {
        }

        public static SyncTree GetInstance()
        {
            return _Instance;
        }

        /// <summary>
        /// Replaces all trees with those of the given projects.
        /// </summary>
        public void Initialize(IList<Project> _projects, UserRightsInCustomer _userRights)
        {
            Dictionary<int, ProjectTreeWrapper> trees = new Dictionary<int, ProjectTreeWrapper>();
            foreach (Project project in _projects)
            {
                trees[project.Id] = new ProjectTreeWrapper(project);
            }
            lock (_Lock)
            {
                _TreesByProjectId = trees;
                _UserRights = _userRights;
            }
        }

        /// <summary>
        /// The folder (0: the project root); null if the project or the folder is unknown.
        /// </summary>
        public TreeFolder GetFolderById(int _projectId, int _folderId)
        {
            ProjectTreeWrapper tree = GetProjectTreeWrapperId(_projectId);
            return tree == null ? null : tree.GetFolderById(_folderId);
        }

        /// <summary>
        /// The tree of the project; null if the project is unknown.
        /// </summary>
        public ProjectTreeWrapper GetProjectTreeWrapperId(int _projectId)
        {
            lock (_Lock)
            {
                ProjectTreeWrapper tree;
                return _TreesByProjectId.TryGetValue(_projectId, out tree) ? tree : null;
            }
        }
    }
}
