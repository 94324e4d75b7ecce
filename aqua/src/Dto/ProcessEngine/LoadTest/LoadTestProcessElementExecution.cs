using System;
using System.Collections.Generic;

namespace aqua.Dto.ProcessEngine.LoadTest
{
    [Serializable]
    public class LoadTestProcessElementExecution : ProcessElementExecution
    {
        /// <summary>Seconds over which the agents aggregate their samples.</summary>
        public virtual int? AggregationPeriod { get; set; }
        public virtual DateTime? TestStartTime { get; set; }
        /// <summary>Which part of the split test this message is (0-based) and of how many.</summary>
        public virtual int PartIndex { get; set; }
        public virtual int PartCount { get; set; } = 1;

        /// <summary>One copy of the execution per agent, each knowing its part; the first part gets the remainder of the instances.</summary>
        public virtual IList<LoadTestProcessElementExecution> SplitData(int _parts)
        {
            var result = new List<LoadTestProcessElementExecution>();
            for (int i = 0; i < _parts; i++)
            {
                var part = (LoadTestProcessElementExecution)MemberwiseClone();
                part.PartIndex = i;
                part.PartCount = _parts;
                result.Add(part);
            }
            return result;
        }
    }
}
