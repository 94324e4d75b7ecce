/*
 * Holds the description text and screenshots of a project or a folder, as ItemType says.
 * MakeTransient and GetTransientCopy prepare it to be saved as a new record.
 */
using System;
using System.Collections.Generic;
using aqua.Dto.Attachments;

namespace aqua.Dto.ItemDescription
{
    [Serializable]
    public class ItemDescription
    {
        public virtual int Id { get; set; }
        public virtual int Version { get; set; }
        public virtual int? ProjectId { get; set; }
        public virtual int? ProjectFolderId { get; set; }
        public virtual ItemDescriptionItemType ItemType { get; set; }
        public virtual string Content { get; set; }
        public virtual IList<ScreenShotInfo> ScreenShots { get; set; }

        /// <summary>Turns this object into an unsaved one (Id 0, Version 0).</summary>
        public virtual void MakeTransient()
        {
            Id = 0;
            Version = 0;
        }

        public virtual ItemDescription GetTransientCopy()
        {
            var copy = (ItemDescription)MemberwiseClone();
            // Copies the list so the copy's screenshot list can change independently; the
            // ScreenShotInfo objects remain shared.
            copy.ScreenShots = ScreenShots == null ? null : new List<ScreenShotInfo>(ScreenShots);
            // Runs after the clone, so Id and Version are cleared on the copy only and this object
            // keeps its identity.
            copy.MakeTransient();
            return copy;
        }
    }
}
