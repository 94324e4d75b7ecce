using System;
using aqua.Dto.TestScenarios;

namespace aqua.Dto.Import
{
    [Serializable]
    public class TestJobHolder
    {
        /// <summary>A test job read from an import row, with the test case it refers to.</summary>
        public virtual TestJob TestJob { get; set; }
        public virtual string TestCaseId { get; set; }
        public virtual int Row { get; set; }
    }
}
