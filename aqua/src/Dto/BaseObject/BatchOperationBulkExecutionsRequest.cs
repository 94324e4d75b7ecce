using System;
using System.Collections.Generic;
using aqua.Dto.Attachments;
using aqua.Dto.Label;
using aqua.Dto.TestScenarios;

namespace aqua.Dto.BaseObject
{
    [Serializable]
    public class BatchOperationBulkExecutionsRequest
    {
        /// <summary>Executes the given test cases in bulk: one finalized or open execution per test case.</summary>
        public virtual int ProjectId { get; set; }
        public virtual int FolderId { get; set; }
        public virtual IList<int> TestCaseIds { get; set; }
        /// <summary>Test case id -> guid of the test data value set to execute with.</summary>
        public virtual IDictionary<int, string> ValueSetGuids { get; set; }
        public virtual List<LabelInfo> Labels { get; set; }
        public virtual string Version { get; set; }
        public virtual IEnumerable<ScreenShotInfo> ScreenShots { get; set; }
        public virtual string ActualResult { get; set; }
        public virtual TestStepExecutionStatus Status { get; set; }
        public virtual bool Finalize { get; set; }
    }
}
