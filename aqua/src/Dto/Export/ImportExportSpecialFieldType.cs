using System;
using aqua.Dto.Reports;
using aqua.Dto.TestCases;
using aqua.Dto.TestScenarios;

namespace aqua.Dto.Export
{
    [Serializable]
    public enum ImportExportSpecialFieldType
    {
        /// <summary>Special and sub item parts of an import/export sheet; the sub item names appear in the names of exported rich text files.</summary>
        TestStep,
        Enclosure,
        TestJob,
        Attachments,
        Dependencies,
        RequirementTreeView,
    }

    /// <summary>
    /// Helpers on <see cref="ImportExportSpecialFieldType"/>.
    /// </summary>
    public static class ImportExportSpecialFieldTypeExtensions
    {
        /// <summary>
        /// The report item class of the sub items a special field lists (test steps, enclosures, test jobs).
        /// </summary>
        /// <exception cref="ArgumentException">for a special field without sub items</exception>
        public static Type GetSubItemType(this ImportExportSpecialFieldType _fieldType)
        {
            switch (_fieldType)
            {
                case ImportExportSpecialFieldType.TestStep:
                    return typeof(TestStepReportItem);
                case ImportExportSpecialFieldType.Enclosure:
                    return typeof(EnclosureReportItem);
                case ImportExportSpecialFieldType.TestJob:
                    return typeof(TestJobReportItem);
                default:
                    throw new ArgumentException("No sub items for special field " + _fieldType, nameof(_fieldType));
            }
        }
    }
}
