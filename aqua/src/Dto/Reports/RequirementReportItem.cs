using System;
using System.Collections.Generic;
using aqua.Dto.Requirements;

namespace aqua.Dto.Reports
{
    /// <summary>
    /// A requirement in a report.
    /// </summary>
    [Serializable]
    public class RequirementReportItem : BaseObjectReportItem
    {
        public RequirementReportItem()
        {
        }

        public RequirementReportItem(Requirement _requirement, ReportOptions _options)
        {
            Requirement = _requirement;
        }

        /// <summary>
        /// One item per requirement, in the order given.
        /// </summary>
        public static List<RequirementReportItem> CreateList(IEnumerable<Requirement> _requirements, ReportOptions _options)
        {
            var result = new List<RequirementReportItem>();
            foreach (Requirement requirement in _requirements)
            {
                result.Add(new RequirementReportItem(requirement, _options));
            }
            return result;
        }

        public virtual Requirement Requirement { get; set; }

        public override aquaBaseObject GetBaseObject()
        {
            return Requirement;
        }

        /// <summary>
        /// Covered when the requirement has test coverage (test cases or scenarios depending on it).
        /// </summary>
        public virtual RequirementCoverage CoverageValue
        {
            get { return Requirement.HasTestCoverage ? RequirementCoverage.Covered : RequirementCoverage.NotCovered; }
        }

        public virtual string Coverage
        {
            get
            {
                var resolver = GetResolver();
                return resolver != null ? resolver.GetRequirementCoverageName(CoverageValue) : CoverageValue.ToString();
            }
        }

        public virtual string HierarchyStatus
        {
            get
            {
                var resolver = GetResolver();
                return resolver != null ? resolver.GetHierarchyStatusName(Requirement.HierarchyStatus) : Requirement.HierarchyStatus.ToString();
            }
        }

        /// <summary>
        /// Id of the parent requirement; 0 for a top-level requirement.
        /// </summary>
        public virtual int ParentId
        {
            get { return Requirement.Parent != null ? Requirement.Parent.Id : 0; }
        }
    }
}
