using System;

namespace aqua.Dto.SimpleHistory
{
    [Serializable]
    public class BurndownChartValue
    {
        public BurndownChartValue() { }

        public BurndownChartValue(decimal _points)
        {
            Points = _points;
        }

        public virtual decimal Points { get; set; }
        /// <summary>The value is an estimate (e.g. points of items without history).</summary>
        public virtual bool Estimated { get; set; }
    }
}
