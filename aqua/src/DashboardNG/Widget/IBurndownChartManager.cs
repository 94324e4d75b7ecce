using System;
using System.Collections.Generic;
using aqua.Dto.Agile;
using aqua.Dto.SimpleHistory;

namespace aqua.DashboardNG.Widget
{
    /// <summary>
    /// Computes the burndown chart of a sprint.
    /// </summary>
    public interface IBurndownChartManager
    {
        /// <summary>
        /// The chart as of <paramref name="pointInTime"/>; null if the sprint has no valid period. With
        /// <paramref name="fixedSimpleHistoryItems"/> those history items are used instead of loading them.
        /// </summary>
        BurndownChartData GetBurnDownChartData(Sprint sprint, DateTime pointInTime, IList<ItemSimpleHistory> fixedSimpleHistoryItems);
    }
}
