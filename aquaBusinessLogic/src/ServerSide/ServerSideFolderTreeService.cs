using System.Collections.Generic;
using System.Linq;
using System.Text;
using aqua.Cache.Folders;
using aqua.DataAccess.Caching;
using aqua.Dto.Tree;
using aqua.Services.FolderTree;

namespace aqua.BusinessLogic.ServerSide
{
    /// <summary>
    /// Folder tree queries on the server, answered from the cached project trees of the current
    /// customer.
    /// </summary>
    public class ServerSideFolderTreeService : IFolderTreeService
    {
        /// <summary>
        /// The folder's parents from the nearest up to the top level, then the project root (0);
        /// empty for the project root itself.
        /// </summary>
        public IList<int> GetParentFolderIds(int _projectId, int _folderId)
        {
            if (_folderId == 0)
            {
                return new List<int>();
            }
            CachedProjectTree tree = ProjectTreeCache.Instance.GetCachedProjectTree(_projectId);
            return tree != null ? tree.GetParentFolders(_folderId).Concat(new[] { 0 }).ToList() : new List<int>();
        }

        /// <summary>
        /// "/Top/Sub/Folder" for a folder, "" for the project root (0) or a folder not in the tree.
        /// </summary>
        public string GetFolderPathFlatten(int _projectId, int _folderId)
        {
            if (_folderId == 0)
            {
                return string.Empty;
            }
            CachedProjectTree tree = ProjectTreeCache.Instance.GetCachedProjectTree(_projectId);
            ProjectFolder folder = tree != null ? tree.GetFolderById(_folderId) : null;
            if (folder == null)
            {
                return string.Empty;
            }
            var path = new StringBuilder();
            foreach (ProjectFolder parent in tree.GetFoldersPath(_folderId).Concat(new[] { folder }))
            {
                path.Append('/').Append(parent.Name);
            }
            return path.ToString();
        }
    }
}
