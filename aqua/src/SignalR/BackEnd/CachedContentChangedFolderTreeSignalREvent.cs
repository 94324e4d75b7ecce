using System;
using aqua.Cache.Folders;

namespace aqua.SignalR.BackEnd
{
    /// <summary>
    /// Tells the clients of a customer that the folder tree of a project changed, with the change to apply.
    /// </summary>
    [Serializable]
    public class CachedContentChangedFolderTreeSignalREvent
    {
        public CachedContentChangedFolderTreeSignalREvent(int customerId, int projectId, AppliedCachedProjectTreeDiffCommand appliedCommand)
        {
            CustomerId = customerId;
            ProjectId = projectId;
            AppliedCommand = appliedCommand;
        }

        public int CustomerId { get; set; }

        public int ProjectId { get; set; }

        public AppliedCachedProjectTreeDiffCommand AppliedCommand { get; set; }
    }
}
