/*
 * Result of one import: the error report plus the ids of the imported requirements, defects, test
 * cases and test scenarios. Each member starts as an empty object, so callers can add to it or
 * read it without null checks.
 */
using System;
using System.Collections.Generic;

namespace aqua.Dto.Import
{
    [Serializable]
    public class ImportReturnObject
    {
        public virtual ImportErrorReport ErrorReport { get; set; } = new ImportErrorReport();
        public virtual List<int> ImportedRequirementIds { get; set; } = new List<int>();
        public virtual List<int> ImportedDefectIds { get; set; } = new List<int>();
        public virtual List<int> ImportedTestCaseIds { get; set; } = new List<int>();
        public virtual List<int> ImportTestScenarioIds { get; set; } = new List<int>();
    }
}
