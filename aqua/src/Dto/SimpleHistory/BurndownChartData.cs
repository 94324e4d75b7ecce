using System;
using System.Collections.Generic;
using aqua.DashboardNG.Widget.Data;

namespace aqua.Dto.SimpleHistory
{
    [Serializable]
    public class BurndownChartData : BaseWidgetData
    {
        public BurndownChartData() { }

        /// <summary>The days of the sprint, the index of today, the ideal line and the real remaining points per day.</summary>
        public BurndownChartData(IList<DateTime> _days, int _todayIndex, List<BurndownChartValue> _timeline, List<BurndownChartValue> _effective)
        {
            Days = _days;
            TodayIndex = _todayIndex;
            Timeline = _timeline;
            Effective = _effective;
        }

        public virtual int WidgetId { get; set; }
        public virtual IList<DateTime> Days { get; set; }
        public virtual int TodayIndex { get; set; }
        public virtual List<BurndownChartValue> Timeline { get; set; }
        public virtual List<BurndownChartValue> Effective { get; set; }
    }
}
