using System;
using System.Collections.Generic;
using aqua.Dto.TestDataMapping;

namespace aqua.Dto.TestData
{
    /// <summary>
    /// Ids and versions of the test data of a test case, to tell whether a client's copy is current.
    /// </summary>
    [Serializable]
    public class TestDataSetVersion
    {
        public virtual IList<TestDataVersion> Elements { get; set; } = new List<TestDataVersion>();
    }
}
