using System;
using System.Globalization;

namespace aqua.Dto.Relations.Variants
{
    /// <summary>
    /// A link between an execution (source) and a defect (target), with the index of the step
    /// the defect was found in.
    /// </summary>
    [Serializable]
    public class RelationDefectTJE
    {
        public RelationDefectTJE()
        {
        }

        public RelationDefectTJE(Relation _relation)
        {
            TestJobExecutionId = int.Parse(_relation.SourceId, CultureInfo.InvariantCulture);
            DefectId = int.Parse(_relation.TargetId, CultureInfo.InvariantCulture);
            int stepIndex;
            if (int.TryParse(_relation.SourceExtraInfo, NumberStyles.Integer, CultureInfo.InvariantCulture, out stepIndex))
            {
                TestStepExecutionIndex = stepIndex;
            }
        }

        public virtual int TestJobExecutionId { get; set; }

        public virtual int DefectId { get; set; }

        /// <summary>
        /// Index of the step of the execution; null if the defect belongs to the whole execution.
        /// </summary>
        public virtual int? TestStepExecutionIndex { get; set; }
    }
}
