using System;

namespace aqua.Dto.Bookmark
{
    /// <summary>
    /// The most licenses of a profile used at the same time.
    /// </summary>
    [Serializable]
    public class LicenseMaxUsage
    {
        public virtual bool Floating { get; set; }

        public virtual int MaximumCount { get; set; }

        public virtual string LicenseProfileCode { get; set; }
    }
}
