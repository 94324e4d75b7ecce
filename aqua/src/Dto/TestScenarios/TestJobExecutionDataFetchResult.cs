using System;
using System.Collections.Generic;

namespace aqua.Dto.TestScenarios
{
    /// <summary>
    /// One page of test job executions and, per run, the statistics of its executions.
    /// </summary>
    [Serializable]
    public class TestJobExecutionDataFetchResult
    {
        public TestJobExecutionDataFetchResult()
        {
        }

        public TestJobExecutionDataFetchResult(int? _firstResult, int? _maxResults, int _count, IList<TestJobExecutionHeader> _items)
        {
            FirstResult = _firstResult;
            MaxResults = _maxResults;
            Count = _count;
            Items = _items;
        }

        public virtual int? FirstResult { get; set; }

        public virtual int? MaxResults { get; set; }

        /// <summary>
        /// Number of executions of all pages.
        /// </summary>
        public virtual int Count { get; set; }

        public virtual IList<TestJobExecutionHeader> Items { get; set; }

        /// <summary>
        /// Statistics per run id.
        /// </summary>
        public virtual IDictionary<int, TestScenarioExecutionStatistics> Statistics { get; set; }
    }
}
