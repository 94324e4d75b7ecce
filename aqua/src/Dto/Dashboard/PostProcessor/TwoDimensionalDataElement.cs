/*
 * One chart cell: the number of items that share an x-axis value and a group-by value. The values
 * are untyped objects. After list splitting they are strings or ints, and null where the list was
 * empty.
 */
using System;

namespace aqua.Dto.Dashboard.PostProcessor
{
    [Serializable]
    public class TwoDimensionalDataElement
    {
        public TwoDimensionalDataElement() { }

        /// <summary>Built by the HQL "select new TwoDimensionalDataElement(xAxisValue, groupByValue, count(*))".</summary>
        public TwoDimensionalDataElement(object _xAxisValue, object _groupByValue, long _count)
        {
            XAxisValue = _xAxisValue;
            GroupByValue = _groupByValue;
            Count = _count;
        }

        public virtual object XAxisValue { get; set; }
        public virtual object GroupByValue { get; set; }
        public virtual long Count { get; set; }
    }
}
