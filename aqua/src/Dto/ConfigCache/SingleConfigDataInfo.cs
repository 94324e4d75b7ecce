using System;

namespace aqua.Dto.ConfigCache
{
    /// <summary>
    /// A configuration value to store under a data path (long text).
    /// </summary>
    [Serializable]
    public class SingleConfigDataInfo
    {
        public virtual string DataPath { get; set; }

        public virtual int? ProjectId { get; set; }

        public virtual int? UserId { get; set; }

        public virtual int? RefId { get; set; }

        public virtual string Label { get; set; }

        /// <summary>
        /// The value.
        /// </summary>
        public virtual string ExternalData { get; set; }
    }
}
