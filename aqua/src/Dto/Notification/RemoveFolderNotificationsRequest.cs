using System;

namespace aqua.Dto.Notification
{
    /// <summary>
    /// A request to remove the notification rules of a folder (optionally of its subfolders).
    /// </summary>
    [Serializable]
    public class RemoveFolderNotificationsRequest
    {
        public virtual FolderNotificationScope Scope { get; set; }

        public virtual bool IncludeSubfolders { get; set; }
    }
}
