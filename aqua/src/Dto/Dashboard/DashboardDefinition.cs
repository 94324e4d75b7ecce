/*
 * Keeps a dashboard's chart grid in two forms and syncs them only when read. The Charts array is
 * indexed [column, row]. The StoredCharts list instead stores each chart's cell inside the chart
 * itself. Setting either form clears the other. Reading Charts rebuilds the array from the list.
 * Reading StoredCharts rebuilds the list from the array and writes each cell back into its chart.
 * CreateDefault, the visible-count methods and GetTransientCopy all work through Charts.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace aqua.Dto.Dashboard
{
    [Serializable]
    public class DashboardDefinition
    {
        public const int DEFAULT_COLUMNS = 2;
        public const int DEFAULT_ROWS = 2;

        public virtual int Id { get; set; }
        public virtual int ProjectId { get; set; }
        public virtual int UserId { get; set; }
        /// <summary>
        /// These give the size of the array that Charts builds from the list. A stored chart whose
        /// ChartColumn or ChartRow falls outside it makes that read throw IndexOutOfRangeException.
        /// </summary>
        public virtual int ChartsColumns { get; set; }
        public virtual int ChartsRows { get; set; }
        private DashboardChartDefinition[,] _charts;
        private IList<DashboardChartDefinition> _storedCharts;

        /// <summary>Chart per [column, row]; null where the cell is empty.</summary>
        public virtual DashboardChartDefinition[,] Charts
        {
            get
            {
                // The array is built only once per list, so later reads return the same array and
                // edits made in it are kept.
                if (_charts == null && _storedCharts != null)
                {
                    _charts = new DashboardChartDefinition[ChartsColumns, ChartsRows];
                    foreach (DashboardChartDefinition chart in _storedCharts)
                    {
                        _charts[chart.ChartColumn, chart.ChartRow] = chart;
                    }
                }
                return _charts;
            }
            set { _charts = value; _storedCharts = null; }
        }

        /// <summary>The charts as stored, each with its cell; a new list once Charts no longer holds the same ones.</summary>
        protected virtual IList<DashboardChartDefinition> StoredCharts
        {
            get
            {
                if (_charts != null)
                {
                    var charts = new List<DashboardChartDefinition>();
                    for (int column = 0; column < _charts.GetLength(0); column++)
                    {
                        for (int row = 0; row < _charts.GetLength(1); row++)
                        {
                            if (_charts[column, row] != null)
                            {
                                // Writing the cell into each chart lets the list alone restore the
                                // grid. For example, the chart at [1, 0] gets ChartColumn 1 and
                                // ChartRow 0.
                                _charts[column, row].ChartColumn = column;
                                _charts[column, row].ChartRow = row;
                                charts.Add(_charts[column, row]);
                            }
                        }
                    }
                    // The old list instance is kept when it holds the same charts in the same
                    // order, so a new list appears only after the grid changed.
                    if (_storedCharts == null || !_storedCharts.SequenceEqual(charts))
                    {
                        _storedCharts = charts;
                    }
                }
                return _storedCharts;
            }
            set { _storedCharts = value; _charts = null; }
        }
        /// <summary>Computed data per [column, row], filled for the client, not stored.</summary>
        public virtual ChartData[,] ChartData { get; set; }

        /// <summary>An empty dashboard with the default grid.</summary>
        public static DashboardDefinition CreateDefault()
        {
            return new DashboardDefinition
            {
                ChartsColumns = DEFAULT_COLUMNS,
                ChartsRows = DEFAULT_ROWS,
                Charts = new DashboardChartDefinition[DEFAULT_COLUMNS, DEFAULT_ROWS]
            };
        }

        /// <summary>Number of columns up to the last one that holds a chart.</summary>
        public virtual int GetVisibleColumnCount()
        {
            int count = 0;
            // The count ends as the highest occupied column + 1. Charts only at [0,1] give 1, one
            // more at [1,0] gives 2, and an empty grid gives 0.
            if (Charts == null) return count;
            for (int column = 0; column < Charts.GetLength(0); column++)
            for (int row = 0; row < Charts.GetLength(1); row++)
            if (Charts[column, row] != null) count = column + 1;
            return count;
        }

        /// <summary>Number of rows up to the last one that holds a chart.</summary>
        public virtual int GetVisibleRowCount()
        {
            // Takes the highest occupied row + 1 over all columns. Charts at [0,1] and [1,0] give
            // 2.
            int count = 0;
            if (Charts == null) return count;
            for (int column = 0; column < Charts.GetLength(0); column++)
            for (int row = 0; row < Charts.GetLength(1); row++)
            if (Charts[column, row] != null && row + 1 > count) count = row + 1;
            return count;
        }

        /// <summary>An unsaved copy (Id 0) with unsaved copies of its charts.</summary>
        public virtual DashboardDefinition GetTransientCopy()
        {
            // MemberwiseClone shares reference fields, so the copy gets a new array below instead
            // of this dashboard's charts.
            var copy = (DashboardDefinition)MemberwiseClone();
            copy.Id = 0;
            copy.ChartData = null;
            if (Charts != null)
            {
                copy.Charts = new DashboardChartDefinition[Charts.GetLength(0), Charts.GetLength(1)];
                for (int column = 0; column < Charts.GetLength(0); column++)
                for (int row = 0; row < Charts.GetLength(1); row++)
                copy.Charts[column, row] = (DashboardChartDefinition)Charts[column, row]?.GetTransientCopy();
            }
            return copy;
        }
    }
}
