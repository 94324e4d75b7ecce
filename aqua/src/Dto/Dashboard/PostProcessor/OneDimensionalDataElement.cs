/*
 * One chart group: a group-by value and the number of items that have it. The post processors use
 * a null Value for items whose list value was empty.
 */
using System;

namespace aqua.Dto.Dashboard.PostProcessor
{
    [Serializable]
    public class OneDimensionalDataElement
    {
        public OneDimensionalDataElement() { }

        /// <summary>Built by the HQL "select new OneDimensionalDataElement(value, count(*))".</summary>
        public OneDimensionalDataElement(object _value, long _count)
        {
            Value = _value;
            Count = _count;
        }

        public virtual object Value { get; set; }
        public virtual long Count { get; set; }
    }
}
