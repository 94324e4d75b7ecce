using System;
using aqua.Dto.Dashboard.PostProcessor;
using aqua.Fields;

namespace aqua.DashboardNG.Widget
{
    /// <summary>
    /// A chart widget: the items are counted by one or two fields, which the widget names by their titles.
    /// </summary>
    [Serializable]
    public class ChartWidgetDataSpecification : BaseWidgetDataSpecification
    {
        /// <summary>
        /// 1: counted by <see cref="GroupByFieldTitle"/>; 2: also by <see cref="XAxisFieldTitle"/>.
        /// </summary>
        public int Dimensions { get; set; }

        public string GroupByFieldTitle { get; set; }

        public string GroupByScale { get; set; }

        public bool GroupBySeparateMultiList { get; set; }

        public string XAxisFieldTitle { get; set; }

        public string XAxisScale { get; set; }

        public bool XAxisSeparateMultiList { get; set; }

        public string FilterExpression { get; set; }

        /// <summary>
        /// The chart specification with the fields named by their base object properties in the project's template
        /// (a title the template does not know stays as it is).
        /// </summary>
        public ChartDataSpecification ToChartDataSpecification(ReferenceFieldSet _fieldSet)
        {
            return new ChartDataSpecification
            {
                Dimensions = Dimensions,
                ObjectType = ItemTypeAsObjectType,
                GroupByProperty = ToPropertyName(_fieldSet, GroupByFieldTitle),
                GroupByScale = GroupByScale,
                GroupBySeparateMultiList = GroupBySeparateMultiList,
                XAxisProperty = ToPropertyName(_fieldSet, XAxisFieldTitle),
                XAxisScale = XAxisScale,
                XAxisSeparateMultiList = XAxisSeparateMultiList,
                FilterExpression = FilterExpression
            };
        }

        private string ToPropertyName(ReferenceFieldSet _fieldSet, string _title)
        {
            if (string.IsNullOrEmpty(_title))
                return null;
            AbstractField field = _fieldSet.GetFieldForTitle(ItemTypeAsObjectType, _title);
            return field?.BaseObjectFieldMapping?.Name ?? _title;
        }
    }
}
