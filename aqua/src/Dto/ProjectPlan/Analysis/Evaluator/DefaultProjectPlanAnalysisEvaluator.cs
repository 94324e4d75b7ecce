/*
 * Rates a plan analysis as a traffic light from its overdue and late-start counts.
 */
using System;
using aqua.Dto.ProjectPlan.Analysis.Collector;

namespace aqua.Dto.ProjectPlan.Analysis.Evaluator
{
    [Serializable]
    public class DefaultProjectPlanAnalysisEvaluator : IProjectPlanAnalysisEvaluator
    {
        /// <summary>Red with overdue activities, yellow with late starts, green otherwise.</summary>
        public ProjectPlanAnalysisEvaluated EvaluateProjectPlanAnalysis(ProjectPlanAnalysis _analysis)
        {
            // Overdue takes precedence: 2 overdue and 5 late starts rate Red, while 0 overdue and
            // 1 late start rate Yellow.
            var rating = _analysis.OverdueActivityCount > 0
                ? ProjectPlanAnalysisEvaluated.Rating.Red
                : (_analysis.LateStartActivityCount > 0 ? ProjectPlanAnalysisEvaluated.Rating.Yellow : ProjectPlanAnalysisEvaluated.Rating.Green);
            return new ProjectPlanAnalysisEvaluated { Analysis = _analysis, Result = rating };
        }
    }
}
