using System;
using System.Collections.Generic;

namespace aqua.Dto.History.Elements
{
    /// <summary>
    /// The changes of one element within an item (a step, a job, an activity), grouped under the
    /// element's description.
    /// </summary>
    [Serializable]
    public class HistoryInnerElement : HistoryEntryElement
    {
        public HistoryInnerElement()
        {
        }

        public HistoryInnerElement(HistoryInnerElementType _type, string _name, string _identifier)
        {
            Type = _type;
            Name = _name;
            Identifier = _identifier;
        }

        public virtual HistoryInnerElementType Type { get; set; }

        /// <summary>
        /// Description of the element as shown.
        /// </summary>
        public virtual string Name { get; set; }

        /// <summary>
        /// What identifies the element between the versions compared.
        /// </summary>
        public virtual string Identifier { get; set; }

        public virtual List<HistoryEntryElement> ChangedElements { get; set; } = new List<HistoryEntryElement>();
    }
}
