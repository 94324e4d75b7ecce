/*
 * Pairs an analysis with its rating; the enum runs Green, Yellow, Red, the order in which the
 * evaluator escalates.
 */
using System;
using aqua.Dto.ProjectPlan.Analysis.Collector;

namespace aqua.Dto.ProjectPlan.Analysis.Evaluator
{
    [Serializable]
    public class ProjectPlanAnalysisEvaluated
    {
        /// <summary>An analysis with its traffic-light rating.</summary>
        public enum Rating
        {
            Green,
            Yellow,
            Red,
        }

        public virtual ProjectPlanAnalysis Analysis { get; set; }
        public virtual Rating Result { get; set; }
    }
}
