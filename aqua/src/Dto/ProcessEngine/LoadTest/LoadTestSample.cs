/*
 * A plain serializable record of one load test result row, linked to its process element execution
 * only through an integer id rather than a reference.
 */
using System;
using aqua.Dto.Label;

namespace aqua.Dto.ProcessEngine.LoadTest
{
    [Serializable]
    public class LoadTestSample
    {
        /// <summary>Aggregated measurements of one sampler over one aggregation period.</summary>
        public virtual int Id { get; set; }
        public virtual int ProcessElementExecutionId { get; set; }
        public virtual string Label { get; set; }
        public virtual DateTime TimeStamp { get; set; }
        public virtual int Count { get; set; }
    }
}
