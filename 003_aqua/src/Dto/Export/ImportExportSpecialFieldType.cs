using System;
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
}
