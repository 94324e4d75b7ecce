/*
 * Each option holds whether the report user may not, may or must use it; ShowDetails is only an
 * on/off flag. Each related item type pairs a Show option with its own allowed options, so one
 * template can set the options of related defects, requirements, test cases and test scenarios as
 * well.
 */
using System;

namespace aqua.Dto.Reports
{
    [Serializable]
    public class BaseObjectReportAllowedOptions
    {
        /// <summary>What a report template lets the user include for an item type.</summary>
        public virtual AllowedOption IncludeDescription { get; set; }
        public virtual AllowedOption IncludePictures { get; set; }
        /// <summary>
        /// A plain bool, so details cannot be made mandatory or forbidden the way the AllowedOption
        /// fields can.
        /// </summary>
        public virtual bool ShowDetails { get; set; }
        public virtual AllowedOption IncludeHistory { get; set; }
        public virtual AllowedOption IncludeAttachments { get; set; }
        public virtual AllowedOption ShowRelatedDefects { get; set; }
        /// <summary>
        /// These nested options apply to the related defects only when ShowRelatedDefects lets them
        /// be shown.
        /// </summary>
        public virtual DefectReportAllowedOptions RelatedDefects { get; set; }
        public virtual AllowedOption ShowRelatedRequirements { get; set; }
        public virtual RequirementReportAllowedOptions RelatedRequirements { get; set; }
        public virtual AllowedOption ShowRelatedTestCases { get; set; }
        public virtual TestCaseReportAllowedOptions RelatedTestCases { get; set; }
        public virtual AllowedOption ShowRelatedTestScenarios { get; set; }
        public virtual TestScenarioReportAllowedOptions RelatedTestScenarios { get; set; }
        public virtual AllowedOption IncludeJiraItems { get; set; }
        public virtual string FilterString { get; set; }
        public virtual string DisplayFilterString { get; set; }
    }
}
