using System;
using System.Collections.Generic;

namespace aqua.Dto.Attachments
{
    /// <summary>
    /// An image embedded in a rich text, without its content.
    /// </summary>
    [Serializable]
    public class ScreenShotInfo
    {
        public virtual int Id { get; set; }

        public virtual string FileName { get; set; }

        public virtual string FileExtension { get; set; }

        /// <summary>
        /// Checksum of the image content; equal images share one stored screenshot.
        /// </summary>
        public virtual string CheckSum { get; set; }

        public virtual bool IsCompressed { get; set; }

        /// <summary>
        /// Ids of the items whose texts show the image.
        /// </summary>
        public virtual IList<int> BaseObjects { get; set; } = new List<int>();
    }
}
