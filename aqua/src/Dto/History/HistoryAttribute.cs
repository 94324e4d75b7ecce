using System;

namespace aqua.Dto.History
{
    /// <summary>
    /// Tells the history calculation how to compare and show a property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class HistoryAttribute : Attribute
    {
        public virtual HistoryPropertyType PropertyType { get; set; }

        /// <summary>
        /// Record the before and after values of a text, not just that it changed.
        /// </summary>
        public virtual bool IncludeDiff { get; set; }

        public virtual bool IsCustom { get; set; }

        public virtual bool IsRtf { get; set; }

        /// <summary>
        /// The property is a list of <see cref="aqua.Dto.History.Elements.IHistorySimpleListElement"/>s.
        /// </summary>
        public virtual bool IsSimpleList { get; set; }

        /// <summary>
        /// Name of the property holding the id of the script the property belongs to.
        /// </summary>
        public virtual string CorrelatedScriptId { get; set; }

        /// <summary>
        /// Format of the value when shown.
        /// </summary>
        public virtual string StringFormat { get; set; }
    }
}
