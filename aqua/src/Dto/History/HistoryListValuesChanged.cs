using System;
using System.Collections.Generic;

namespace aqua.Dto.History
{
    /// <summary>
    /// Elements were added to or removed from a list (steps, jobs, attachments, ...).
    /// </summary>
    [Serializable]
    public class HistoryListValuesChanged : HistoryEntryElement
    {
        public HistoryListValuesChanged()
        {
        }

        public HistoryListValuesChanged(List<string> _newValues, HistoryListValuesChangedType _type, string _attributeName)
        {
            NewValues = _newValues ?? new List<string>();
            Type = _type;
            AttributeName = _attributeName;
        }

        public virtual HistoryListValuesChangedType Type { get; set; }

        /// <summary>
        /// Descriptions of the elements concerned.
        /// </summary>
        public virtual List<string> NewValues { get; set; } = new List<string>();

        public virtual string AttributeName { get; set; }
    }
}
