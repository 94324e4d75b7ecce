/*
 * Names the kinds of problems an import can report; ImportErrorReport.AddNewErrorToReport stores
 * one of these per error.
 */
using System;

namespace aqua.Dto.Import
{
    /// <summary>
    /// Members get implicit numbers counting from 0 in declaration order. Adding a member anywhere
    /// but the end renumbers every later one, so a stored numeric value would then map to a
    /// different member. The names are used as they stand: renaming one changes what ToString or
    /// name-based serialization produces.
    /// </summary>
    [Serializable]
    public enum ImportErrorType
    {
        ArchivedFileIsNotAnArchive,
        CellWithSpecifiedValueIsNotFound,
        CorruptedExcelFile,
        Defect_ImportFieldListEmpty,
        Defects_Enclosure_Missing,
        Enclosure_IgnoreField_DateWrongFormat,
        Enclosure_IgnoreField_EnclosureTypeWrong,
        ExcelFileNotFoundInAnArchive,
        ImportWholeObjecttype_NotallowedInFolder,
        IncorrectEnumType,
        IncorrectStringValue,
        MoreThenOneUserWithName,
        NoDateTimeValue,
        NoDecimalValue,
        NoDefectSelected,
        NoIdColumnExist,
        NoIdEnclosureColExist,
        NoIdTestJobColExist,
        NoPreDefValuesFound,
        NoRequirementSelected,
        NoTestCaseSelected,
        NoTestScenarioSelected,
        ProperTestCaseNotImported,
        Property_IGNORED_UNKNOWN_TYPE,
        Property_IGNORED_WRONG_TYPE,
        Property_IGNORED_WRONG_TYPE_DATE,
        Property_IGNORED_WRONG_TYPE_WRONG_SPELLING,
        Relation_TestCaseNotFound,
        Requirement_ImportFieldListEmpty,
        TestCase_ImportFieldListEmpty,
        TestCase_TestSteps_Missing,
        TestScenario_ImportFieldListEmpty,
        TestScenario_TestJobs_Missing,
        UnhandlebleTypologyException,
        UserErrorMassage,
        UserHasNoRightToImport,
        User_IGNORE_FOUND_MORE_THAN_ONE_WITH_SAME_NAME,
        WorksheetIsEmpty,
        WorksheetNotFound,
    }
}
