using System;
using System.Collections.Generic;

namespace aqua.Dto.Reports
{
    /// <summary>
    /// What a report covers: the project(s) and folder, and per item type the options of its part of the
    /// report (null leaves the item type out).
    /// </summary>
    [Serializable]
    public class ReportOptions
    {
        public virtual int ProjectId { get; set; }

        /// <summary>
        /// Further projects a multi-project report covers besides <see cref="ProjectId"/>; null or empty for a
        /// report of one project.
        /// </summary>
        public virtual IList<int> ProjectIds { get; set; }

        /// <summary>
        /// The folder the report starts at; 0 is the root folder.
        /// </summary>
        public virtual int FolderId { get; set; }

        /// <summary>
        /// Whether the items of the subfolders are included.
        /// </summary>
        public virtual bool Recursive { get; set; }

        public virtual bool IncludeArchived { get; set; }

        public virtual RequirementReportOptions RequirementOptions { get; set; }
        public virtual DefectReportOptions DefectOptions { get; set; }
        public virtual TestCaseReportOptions TestCaseOptions { get; set; }
        public virtual TestScenarioReportOptions TestScenarioOptions { get; set; }

        /// <summary>
        /// Unique code of the server-side report plugin to run over the report; null for none.
        /// </summary>
        public virtual string PluginCode { get; set; }

        /// <summary>
        /// The projects of the report: <see cref="ProjectId"/> first, then the further projects, each once.
        /// </summary>
        public virtual IList<int> GetInvolvedProjects()
        {
            var result = new List<int> { ProjectId };
            if (ProjectIds != null)
            {
                foreach (int projectId in ProjectIds)
                {
                    if (!result.Contains(projectId))
                        result.Add(projectId);
                }
            }
            return result;
        }

        /// <summary>
        /// The item types whose options are set, in the order requirement, test case, defect, test scenario.
        /// </summary>
        public virtual IList<ObjectType> GetRequestedObjectTypes()
        {
            var result = new List<ObjectType>();
            if (RequirementOptions != null) result.Add(ObjectType.Requirement);
            if (TestCaseOptions != null) result.Add(ObjectType.TestCase);
            if (DefectOptions != null) result.Add(ObjectType.Defect);
            if (TestScenarioOptions != null) result.Add(ObjectType.TestScenario);
            return result;
        }
    }
}
