/*
 * Sorts special import columns into three sub item groups (test step, enclosure, test job) with
 * plain switch statements. IsSubTypeField maps a SpecialFieldType onto one of the three group
 * tests. A new column kind therefore joins a group only once it is added to the matching case
 * list. Columns in no list, such as AttachedFile, Attachments, DependencyTo or
 * RequirementHierarchy, belong to no group and return false from every test.
 */
using System;
using aqua.Dto.Export;
using aqua.Dto.TestCases;
using aqua.Dto.TestScenarios;

namespace aqua.Dto.Import
{
    public static class ImportSpecialFieldItemTypeExtensions
    {
        /// <summary>Which row part (test step, enclosure, test job) a special import column belongs to.</summary>
        public static bool IsTestStepField(this ImportSpecialFieldItemType _type)
        {
            // True for the six test step column kinds, including both members for the expected
            // result and both for the step type.
            switch (_type)
            {
                case ImportSpecialFieldItemType.TestStepName:
                case ImportSpecialFieldItemType.TestStepDescription:
                case ImportSpecialFieldItemType.TestStepExpectedResult:
                case ImportSpecialFieldItemType.TestStepExpetedResult:
                case ImportSpecialFieldItemType.TestStepStepType:
                case ImportSpecialFieldItemType.TestSTepType:
                return true;
                default:
                return false;
            }
        }

        /// <summary>Whether the column belongs to the given sub item type (test step, enclosure, test job).</summary>
        public static bool IsSubTypeField(this ImportSpecialFieldItemType _type, SpecialFieldType _subType)
        {
            // The singular, plural and item forms of a sub type are treated alike. Any other
            // SpecialFieldType returns false for every column kind.
            switch (_subType)
            {
                case SpecialFieldType.TestStep:
                case SpecialFieldType.TestSteps:
                case SpecialFieldType.TestStepItem:
                // Example: TestStepName with SpecialFieldType.TestSteps reaches this case and
                // returns true; EnclosureType with the same sub type returns false.
                return _type.IsTestStepField();
                case SpecialFieldType.Enclosure:
                case SpecialFieldType.Enclosures:
                return _type.IsEnclosureField();
                case SpecialFieldType.TestJob:
                case SpecialFieldType.TestJobs:
                return _type.IsTestJobField();
                default:
                return false;
            }
        }

        public static bool IsEnclosureField(this ImportSpecialFieldItemType _type)
        {
            // Four enclosure column kinds; everything else, including AttachedFile and
            // Attachments, is false.
            switch (_type)
            {
                case ImportSpecialFieldItemType.EnclosureType:
                case ImportSpecialFieldItemType.EnclosureCreateDate:
                case ImportSpecialFieldItemType.EnclosurePlainText:
                case ImportSpecialFieldItemType.EnclosureEditor:
                return true;
                default:
                return false;
            }
        }

        public static bool IsTestJobField(this ImportSpecialFieldItemType _type)
        {
            // Both naming orders count, for example TestJobTestCaseId and TestCaseIdTestJob, or
            // TestJobTestedVersionID and TestedVersionTestJob, so either member is grouped with
            // test jobs.
            switch (_type)
            {
                case ImportSpecialFieldItemType.TestJobTestCaseId:
                case ImportSpecialFieldItemType.TestJobTestCaseVersion:
                case ImportSpecialFieldItemType.TestJobTestedVersionID:
                case ImportSpecialFieldItemType.TestJobTester:
                case ImportSpecialFieldItemType.TestCaseIdTestJob:
                case ImportSpecialFieldItemType.TestCaseTestJobVersion:
                case ImportSpecialFieldItemType.TestedVersionTestJob:
                return true;
                default:
                return false;
            }
        }
    }
}
