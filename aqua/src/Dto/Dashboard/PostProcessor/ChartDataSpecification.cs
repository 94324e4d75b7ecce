/*
 * Inputs for computing one chart's counts: the item type and the filter expression. For both the
 * x-axis and the group-by side it also holds the property, a scale name and a flag for separating
 * multi-list values. Dimensions is 1 or 2.
 */
using System;

namespace aqua.Dto.Dashboard.PostProcessor
{
    [Serializable]
    public class ChartDataSpecification
    {
        /// <summary>1 = count by group-by property only, 2 = count by x-axis and group-by property.</summary>
        public virtual int Dimensions { get; set; }
        public virtual ObjectType ObjectType { get; set; }
        public virtual string XAxisProperty { get; set; }
        public virtual string XAxisScale { get; set; }
        public virtual bool XAxisSeparateMultiList { get; set; }
        public virtual string GroupByProperty { get; set; }
        public virtual string GroupByScale { get; set; }
        public virtual bool GroupBySeparateMultiList { get; set; }
        public virtual string FilterExpression { get; set; }
    }
}
