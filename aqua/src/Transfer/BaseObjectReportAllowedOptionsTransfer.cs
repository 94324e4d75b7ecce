/*
 * Carries the report options for one kind of object in a serializable form, and copies them onto
 * the matching report option object from aqua.Dto.Reports. Each subclass creates its own target,
 * sets its extra fields and then calls Populate, which fills in the fields they all share. Related
 * defect, requirement, test case and test scenario options are nested transfers, each turned into
 * its own type by its conversion method, so the whole tree is converted in a single call.
 */
using aqua.Dto.Reports;

namespace aqua.Transfer
{
    [System.Serializable]
    public class BaseObjectReportAllowedOptionsTransfer
    {
        public AllowedOption IncludeDescription { get; set; }
        public AllowedOption IncludePictures { get; set; }
        public bool ShowDetails { get; set; }
        public AllowedOption IncludeHistory { get; set; }
        public AllowedOption IncludeAttachments { get; set; }
        public AllowedOption ShowRelatedDefects { get; set; }
        public DefectReportAllowedOptionsTransfer RelatedDefects { get; set; }
        public AllowedOption ShowRelatedRequirements { get; set; }
        public RequirementReportAllowedOptionsTransfer RelatedRequirements { get; set; }
        public AllowedOption ShowRelatedTestCases { get; set; }
        public TestCaseReportAllowedOptionsTransfer RelatedTestCases { get; set; }
        public AllowedOption ShowRelatedTestScenarios { get; set; }
        public TestScenarioReportAllowedOptionsTransfer RelatedTestScenarios { get; set; }
        public AllowedOption IncludeJiraItems { get; set; }

        public string FilterString { get; set; }

        public string DisplayFilterString { get; set; }

        /// <summary>
        /// Writes only the base properties, so fields a subclass set on the target before the call
        /// stay as they were. Subclasses must call this on a target they create, because the method
        /// is protected.
        /// </summary>
        protected void Populate(BaseObjectReportAllowedOptions target)
        {
            target.IncludeDescription = IncludeDescription;
            target.IncludePictures = IncludePictures;
            target.ShowDetails = ShowDetails;
            target.IncludeHistory = IncludeHistory;
            target.IncludeAttachments = IncludeAttachments;
            target.ShowRelatedDefects = ShowRelatedDefects;
            // A null nested transfer gives a null option object, not an empty one; the same holds
            // for the three related blocks below.
            target.RelatedDefects = RelatedDefects?.ToDefectAllowedOptions();
            target.ShowRelatedRequirements = ShowRelatedRequirements;
            target.RelatedRequirements = RelatedRequirements?.ToRequirementAllowedOptions();
            target.ShowRelatedTestCases = ShowRelatedTestCases;
            target.RelatedTestCases = RelatedTestCases?.ToTestCaseAllowedOptions();
            target.ShowRelatedTestScenarios = ShowRelatedTestScenarios;
            target.RelatedTestScenarios = RelatedTestScenarios?.ToTestScenarioAllowedOptions();
            target.IncludeJiraItems = IncludeJiraItems;
            // Both filter strings are copied as they are, with no parsing or check.
            target.FilterString = FilterString;
            target.DisplayFilterString = DisplayFilterString;
        }
    }
}
