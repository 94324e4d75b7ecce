using System;

namespace aqua.Dto.ConfigCache
{
    /// <summary>
    /// One entry of a group of configuration values the web client stores under one data path.
    /// </summary>
    [Serializable]
    public class WebConfigDataEntryInfo
    {
        public virtual int? RefId { get; set; }

        public virtual string Label { get; set; }

        public virtual string Content { get; set; }
    }
}
