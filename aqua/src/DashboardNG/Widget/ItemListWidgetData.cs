/*
 * Widget data for an item list, holding one fetched page of items and the total match count.
 */
using System;
using aqua.DashboardNG.Widget.Data;
using aqua.DataFetch;

namespace aqua.DashboardNG.Widget
{
    [Serializable]
    public class ItemListWidgetData : BaseWidgetData
    {
        public BaseObjectDataFetchResult DataFetchResult { get; set; }
    }
}
