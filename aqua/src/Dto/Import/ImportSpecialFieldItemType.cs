/*
 * Tags the import columns that feed test steps, enclosures, test jobs, attachments, dependencies
 * or the hierarchy rather than a plain property; ImportSpecialFieldItemTypeExtensions sorts some
 * of them into sub item groups.
 */
using System;

namespace aqua.Dto.Import
{
    /// <summary>
    /// TestStepExpetedResult and TestSTepType are values of their own next to
    /// TestStepExpectedResult and TestStepStepType, and the extension methods accept both members
    /// of each pair.
    /// </summary>
    [Serializable]
    public enum ImportSpecialFieldItemType
    {
        AttachedFile,
        Attachments,
        DependencyTo,
        Dependendy,
        EnclosureCreateDate,
        EnclosureEditor,
        EnclosurePlainText,
        EnclosureType,
        ParentImportKey,
        RequirementHierarchy,
        TestCaseIdTestJob,
        TestCaseTestJobVersion,
        TestJobTestCaseId,
        TestJobTestCaseVersion,
        TestJobTestedVersionID,
        TestJobTester,
        TestSTepType,
        TestStepDescription,
        TestStepExpectedResult,
        TestStepExpetedResult,
        TestStepName,
        TestStepStepType,
        TestedVersionTestJob,
    }
}
