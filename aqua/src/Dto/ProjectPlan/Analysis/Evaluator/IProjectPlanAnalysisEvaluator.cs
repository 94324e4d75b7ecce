/*
 * Contract for turning a collected plan analysis into a rated ProjectPlanAnalysisEvaluated result.
 */
using System;
using aqua.Dto.ProjectPlan.Analysis.Collector;

namespace aqua.Dto.ProjectPlan.Analysis.Evaluator
{
    public interface IProjectPlanAnalysisEvaluator
    {
        ProjectPlanAnalysisEvaluated EvaluateProjectPlanAnalysis(ProjectPlanAnalysis _analysis);
    }
}
