using System;
using System.Collections.Generic;
using aqua.Dto.TestData;

namespace aqua.Dto.TestCases
{
    /// <summary>
    /// The columns of a test case a test scenario needs for its jobs, with the value sets of the
    /// test case's test data.
    /// </summary>
    [Serializable]
    public class TestCaseStub
    {
        public TestCaseStub()
        {
        }

        public TestCaseStub(TestCase _testCase, IList<TestDataValueSet> _valueSets)
        {
            Id = _testCase.Id;
            Name = _testCase.Name;
            ProjectId = _testCase.ProjectId;
            ProjectFolderId = _testCase.ProjectFolderId;
            Version = _testCase.Version;
            OperationNumber = _testCase.OperationNumber;
            InRecycleBin = _testCase.InRecycleBin;
            Archived = _testCase.Archived;
            SupportsAutomaticExecution = _testCase.SupportsAutomaticExecution;
            RequiredAgents = _testCase.RequiredAgents;
            ValueSets = _valueSets;
        }

        public virtual int Id { get; set; }

        public virtual string Name { get; set; }

        public virtual int ProjectId { get; set; }

        public virtual int ProjectFolderId { get; set; }

        public virtual int Version { get; set; }

        public virtual int OperationNumber { get; set; }

        public virtual bool InRecycleBin { get; set; }

        public virtual bool Archived { get; set; }

        public virtual AutomaticExecutionSupport SupportsAutomaticExecution { get; set; }

        /// <summary>
        /// Comma-separated agent job types the test case needs.
        /// </summary>
        public virtual string RequiredAgents { get; set; }

        public virtual IList<TestDataValueSet> ValueSets { get; set; }
    }
}
