/*
 * Contract for building a plan analysis at the moment passed in as _now.
 */
using System;

namespace aqua.Dto.ProjectPlan.Analysis.Collector
{
    public interface IProjectPlanAnalysisCollector
    {
        ProjectPlanAnalysis CollectProjectPlanAnalysis(ProjectPlanWithActivities _projectPlan, DateTime _now);
    }
}
