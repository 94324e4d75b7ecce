/*
 * Keeps the parts and the creator behind protected setters, so outside code changes them only
 * through the Set methods; nothing here checks that a part matches the options.
 */
using System;

namespace aqua.Dto.Reports
{
    /// <summary>
    /// A generated report: the options it was made with, one part per requested item type (null for the others),
    /// and who made it when.
    /// </summary>
    [Serializable]
    public class Report
    {
        public virtual ReportOptions Options { get; set; }

        public virtual RequirementReport RequirementReport { get; protected set; }
        public virtual DefectReport DefectReport { get; protected set; }
        public virtual TestCaseReport TestCaseReport { get; protected set; }
        public virtual TestScenarioReport TestScenarioReport { get; protected set; }

        public virtual User CreatedBy { get; protected set; }

        /// <summary>
        /// Local time (not UTC) taken when the object is created, so it marks construction, not any
        /// later Set call.
        /// </summary>
        public virtual DateTime CreationDate { get; protected set; } = DateTime.Now;

        /// <summary>
        /// Each Set method replaces its part outright, and passing null removes it.
        /// </summary>
        public virtual void SetRequirementReport(RequirementReport _report)
        {
            RequirementReport = _report;
        }

        public virtual void SetDefectReport(DefectReport _report)
        {
            DefectReport = _report;
        }

        public virtual void SetTestCaseReport(TestCaseReport _report)
        {
            TestCaseReport = _report;
        }

        public virtual void SetTestScenarioReport(TestScenarioReport _report)
        {
            TestScenarioReport = _report;
        }

        public virtual void SetCreatedBy(User _user)
        {
            CreatedBy = _user;
        }
    }
}
