using System.Collections.Generic;
using System.Linq;
using aqua.Dto;

namespace aquaSyncConfiguration.Data.ProjectTree
{
    /// <summary>
    /// The folders of one project that other syncs already cover, per aqua object type. A sync
    /// covers its folder and every folder below it.
    /// </summary>
    public class SyncsInProject
    {
        private readonly Dictionary<ObjectType, HashSet<int>> _FolderIdsByType = new Dictionary<ObjectType, HashSet<int>>();

        public SyncsInProject(int _projectId)
        {
            ProjectId = _projectId;
        }

        public int ProjectId { get; private set; }

        public void AddSyncFolders(ObjectType _objectType, IEnumerable<int> _folderIds)
        {
            HashSet<int> folderIds;
            if (!_FolderIdsByType.TryGetValue(_objectType, out folderIds))
            {
                folderIds = new HashSet<int>();
                _FolderIdsByType[_objectType] = folderIds;
            }
            folderIds.UnionWith(_folderIds);
        }

        /// <summary>
        /// True if a sync of the object type covers the folder.
        /// </summary>
        public bool ExistsSyncForFolder(ObjectType _objectType, int _folderId)
        {
            HashSet<int> folderIds;
            return _FolderIdsByType.TryGetValue(_objectType, out folderIds) && folderIds.Contains(_folderId);
        }

        /// <summary>
        /// True if a sync of the object type covers any of the folders.
        /// </summary>
        public bool ExistsSyncInSubfolder(ObjectType _objectType, IEnumerable<int> _folderIds)
        {
            HashSet<int> folderIds;
            return _FolderIdsByType.TryGetValue(_objectType, out folderIds) && _folderIds.Any(folderIds.Contains);
        }
    }

}
