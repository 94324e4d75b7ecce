using aqua.Dto.Tree;

namespace aqua.BusinessLogic.ServerSide.LongRunningTask
{
    /// <summary>
    /// Folders that must not be deleted while a long-running task works in them.
    /// </summary>
    public interface ILongRunningTaskDeleteFolderBlocker
    {
        bool IsFolderBlocked(ProjectFolder projectFolder, out string longRunningTaskGuid);

        void AddFolder(ProjectFolder projectFolder, string longRunningTaskGuid);

        void AddFolder(int projectId, int folderId, string longRunningTaskGuid);

        void RemoveFolder(string longRunningTaskGuid);
    }
}
