using System;

namespace aqua.Dto.History
{
    /// <summary>
    /// A property changed its value. Values are the displayed texts; the original values are the
    /// raw ones (e.g. ids) where they differ.
    /// </summary>
    [Serializable]
    public class HistoryPropertyChanged : HistoryEntryElement
    {
        /// <summary>
        /// Name under which the change is shown (property name, with a prefix for inner elements).
        /// </summary>
        public virtual string AttributeName { get; set; }

        public virtual string PropertyName { get; set; }

        public virtual string ValueBefore { get; set; }

        public virtual string ValueAfter { get; set; }

        public virtual string OriginalValueBefore { get; set; }

        public virtual string OriginalValueAfter { get; set; }

        /// <summary>
        /// True if the values are rich texts.
        /// </summary>
        public virtual bool? IsRtf { get; set; }
    }
}
