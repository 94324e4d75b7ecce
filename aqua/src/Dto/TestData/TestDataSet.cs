using System;
using System.Collections.Generic;
using System.Linq;

namespace aqua.Dto.TestData
{
    /// <summary>
    /// The test data of a test case.
    /// </summary>
    [Serializable]
    public class TestDataSet
    {
        public virtual int TestCaseId { get; set; }

        /// <summary>
        /// True if the test data are loaded without content.
        /// </summary>
        public virtual bool Lightweight { get; set; }

        public virtual List<TestDataInfo> TestDataList { get; set; } = new List<TestDataInfo>();

        /// <summary>
        /// The first test data; null if there is none.
        /// </summary>
        public virtual TestDataInfo FirstInfo
        {
            get { return TestDataList != null ? TestDataList.FirstOrDefault() : null; }
        }

        /// <summary>
        /// True if both sets hold the same test data in the same state (id, version, type,
        /// checksum, variables and value sets), in the same order.
        /// </summary>
        public virtual bool EqualsForHistory(TestDataSet _other)
        {
            List<TestDataInfo> mine = TestDataList ?? new List<TestDataInfo>();
            List<TestDataInfo> theirs = _other != null && _other.TestDataList != null ? _other.TestDataList : new List<TestDataInfo>();
            if (mine.Count != theirs.Count)
            {
                return false;
            }
            for (int i = 0; i < mine.Count; i++)
            {
                TestDataInfo a = mine[i];
                TestDataInfo b = theirs[i];
                if (a.Id != b.Id || a.Version != b.Version || a.Type != b.Type || a.DataChecksum != b.DataChecksum
                    || a.VariablesJSON != b.VariablesJSON || a.ValueSetsJSON != b.ValueSetsJSON)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
