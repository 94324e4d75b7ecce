using System;
using DevExpress.Data.Filtering;

namespace aqua.Dto.Reports.Store
{
    /// <summary>
    /// What a report includes for one item type. The Related... options, when set, make the report hold a
    /// nested report of the related items of that type; null means only the number of related items is given.
    /// </summary>
    [Serializable]
    public abstract class BaseObjectReportOptions
    {
        public virtual bool IncludeDescription { get; set; }
        public virtual bool IncludePictures { get; set; }
        public virtual bool ShowDetails { get; set; }
        public virtual bool IncludeHistory { get; set; }
        public virtual bool IncludeAttachments { get; set; }
        public virtual bool IncludeJiraItems { get; set; }

        public virtual RequirementReportOptions RelatedRequirements { get; set; }
        public virtual DefectReportOptions RelatedDefects { get; set; }
        public virtual TestCaseReportOptions RelatedTestCases { get; set; }
        public virtual TestScenarioReportOptions RelatedTestScenarios { get; set; }

        /// <summary>
        /// The filter of the items as text (criteria language); null or empty means no filter.
        /// </summary>
        public virtual string FilterString { get; set; }

        /// <summary>
        /// The filter parsed from <see cref="FilterString"/>; null without a filter.
        /// </summary>
        public virtual CriteriaOperator FilterCriteria
        {
            get { return string.IsNullOrEmpty(FilterString) ? null : CriteriaOperator.Parse(FilterString); }
        }
    }
}
