/*
 * One info center entry: content, priority, language, optional project and screenshots.
 * GetTransientCopy produces a copy that can be saved as a new entry.
 */
using System;
using System.Collections.Generic;
using aqua.Dto.Attachments;

namespace aqua.Dto.InfoCenter
{
    [Serializable]
    public class InfoCenterItem
    {
        public virtual int Id { get; set; }
        public virtual int Version { get; set; }
        public virtual int? ProjectId { get; set; }
        public virtual string LangId { get; set; }
        public virtual int Priority { get; set; }
        public virtual string HashCode { get; set; }
        public virtual string Content { get; set; }
        public virtual IList<ScreenShotInfo> ScreenShots { get; set; }

        /// <summary>An unsaved copy (Id 0, Version 0) with its own screenshot list.</summary>
        public virtual InfoCenterItem GetTransientCopy()
        {
            // MemberwiseClone copies fields shallowly, so strings and the ScreenShotInfo objects
            // are shared with this item.
            var copy = (InfoCenterItem)MemberwiseClone();
            copy.Id = 0;
            copy.Version = 0;
            // A new list lets the copy add or remove screenshots without touching this item's
            // list, though the elements inside are the same instances; a null list stays null.
            copy.ScreenShots = ScreenShots == null ? null : new List<ScreenShotInfo>(ScreenShots);
            return copy;
        }
    }
}
