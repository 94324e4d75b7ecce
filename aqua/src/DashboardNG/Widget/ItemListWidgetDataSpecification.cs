using System;
using System.Collections.Generic;

namespace aqua.DashboardNG.Widget
{
    /// <summary>
    /// A widget with a list of items: filter, sort order (by field titles), page and the culture of the texts.
    /// </summary>
    [Serializable]
    public class ItemListWidgetDataSpecification : BaseWidgetDataSpecification
    {
        public string FilterExpression { get; set; }

        public List<ItemListWidgetSortColumn> SortColumns { get; set; } = new List<ItemListWidgetSortColumn>();

        public int? FirstResults { get; set; }

        public int? MaxResults { get; set; }

        /// <summary>
        /// Culture name (e.g. "en-GB") for the texts of the list.
        /// </summary>
        public string Culture { get; set; }
    }

    /// <summary>
    /// One sort level of an item list widget.
    /// </summary>
    [Serializable]
    public class ItemListWidgetSortColumn
    {
        public string FieldTitle { get; set; }

        public bool Ascending { get; set; }
    }
}
