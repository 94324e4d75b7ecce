using System.Collections.Generic;

namespace aqua.Services.FolderTree
{
    /// <summary>
    /// Queries on the folder tree of a project.
    /// </summary>
    public interface IFolderTreeService : IService
    {
        /// <summary>
        /// Ids of all folders above the folder (its parent, the parent's parent, ... up to the root).
        /// </summary>
        IList<int> GetParentFolderIds(int _projectId, int _folderId);

        /// <summary>
        /// The folder's path below the project as one string ("/Folder/Sub folder").
        /// </summary>
        string GetFolderPathFlatten(int _projectId, int _folderId);
    }
}
