using System;
using System.Collections.Generic;
using aqua.Dto.Attachments;
using aqua.Dto.ProcessEngine;

namespace aqua.Dto.TestCases
{
    /// <summary>
    /// A step of a test case: a manual step or condition with its texts, a step with an automation
    /// building block, or the call of a nested test case.
    /// </summary>
    [Serializable]
    public class TestStep : aquaElement
    {
        public virtual int Id { get; set; }

        public virtual StepType StepType { get; set; }

        public virtual string Name { get; set; }

        public virtual string Description { get; set; }

        public virtual string DescriptionPlainText { get; set; }

        public virtual string ExpectedResults { get; set; }

        public virtual string ExpectedResultsPlainText { get; set; }

        /// <summary>
        /// Text the actual results of a new execution start with.
        /// </summary>
        public virtual string ActualResultsTemplate { get; set; }

        public virtual IList<ScreenShotInfo> ScreenShots { get; set; } = new List<ScreenShotInfo>();

        /// <summary>
        /// The automation of the step; null for a manual step.
        /// </summary>
        public virtual SimpleProcessBuildingBlock ProcessBuildingBlock { get; set; }

        public virtual int ScriptId { get; set; }

        /// <summary>
        /// The test case a step of type TEST_CASE calls.
        /// </summary>
        public virtual int? NestedTestCaseId { get; set; }

        /// <summary>
        /// Comma-separated agent job types the called test case needs.
        /// </summary>
        public virtual string RequiredAgentsNestedTestCase { get; set; }

        /// <summary>
        /// Set once the plain texts have been migrated.
        /// </summary>
        public virtual bool ReqPlainTextMigr { get; set; }

        /// <summary>
        /// An unsaved step with the same content, for a copy of its test case; the pictures stay
        /// with this step. A block of its own (not a script's) is copied as well.
        /// </summary>
        public virtual TestStep GetTransientCopy()
        {
            TestStep copy = (TestStep)MemberwiseClone();
            copy.Id = 0;
            if (ScriptId == 0)
            {
                copy.ProcessBuildingBlock = (SimpleProcessBuildingBlock)ProcessBuildingBlock?.CreateTransientCopy();
            }
            copy.ScreenShots = new List<ScreenShotInfo>();
            return copy;
        }

        /// <summary>
        /// A copy that shows that there is a step but not its content (for users who may not see
        /// the test case it comes from): same id and type, no texts, automation or pictures.
        /// </summary>
        public virtual TestStep GetLimitedyCopy()
        {
            return new TestStep
            {
                Id = Id,
                StepType = StepType,
                Name = string.Empty,
                ScreenShots = new List<ScreenShotInfo>(),
            };
        }
    }
}
