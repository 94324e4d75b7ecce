using System;

namespace aqua.Dto.Reports.Store
{
    [Serializable]
    public class ReportTJERelatedDefect
    {
        /// <summary>A defect related to a test job execution, with the step it was raised at.</summary>
        public virtual Defect Defect { get; set; }
        /// <summary>Index of the test step execution, null if the defect belongs to the whole execution.</summary>
        public virtual int? TestStepExecutionIndex { get; set; }
    }
}
