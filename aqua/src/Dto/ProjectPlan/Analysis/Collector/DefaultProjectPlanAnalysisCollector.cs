/*
 * Turns a plan and its activities into one ProjectPlanAnalysis snapshot taken at the given moment,
 * counting finished, overdue and late-start activities and averaging the reported progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Dto.Tree;

namespace aqua.Dto.ProjectPlan.Analysis.Collector
{
    [Serializable]
    public class DefaultProjectPlanAnalysisCollector : IProjectPlanAnalysisCollector
    {
        /// <summary>
        /// Counts the activities of the plan: finished (actual end set or 100 %), overdue (planned end
        /// before now, not finished) and late (planned start before now, not started).
        /// </summary>
        public ProjectPlanAnalysis CollectProjectPlanAnalysis(ProjectPlanWithActivities _projectPlan, DateTime _now)
        {
            // A null activity list counts as empty, so all counts and the average are 0.
            var activities = _projectPlan.ProjectPlanActivities ?? new List<ProjectPlanActivity>();
            // Missing progress counts as 0; an activity with progress 100 but no ActualEnd still
            // counts as finished.
            Func<ProjectPlanActivity, bool> finished = a => a.ActualEnd.HasValue || (a.ActualProgress ?? 0) >= 100;
            // _projectPlan and its ProjectPlan must be non-null; only a missing Project is
            // tolerated, giving ProjectId 0. The counts can overlap: an unfinished activity with a
            // past Start and End and no ActualStart is both overdue and late. Null progress pulls
            // the average down, so 100, null and 50 average to 50.
            return new ProjectPlanAnalysis
            {
                ProjectPlanId = _projectPlan.ProjectPlan.Id,
                ProjectPlanName = _projectPlan.ProjectPlan.Name,
                ProjectId = _projectPlan.ProjectPlan.Project != null ? _projectPlan.ProjectPlan.Project.Id : 0,
                AnalysisDate = _now,
                ActivityCount = activities.Count,
                FinishedActivityCount = activities.Count(finished),
                OverdueActivityCount = activities.Count(a => !finished(a) && a.End.HasValue && a.End.Value < _now),
                LateStartActivityCount = activities.Count(a => !a.ActualStart.HasValue && a.Start.HasValue && a.Start.Value < _now),
                AverageProgress = activities.Count == 0 ? 0 : activities.Average(a => a.ActualProgress ?? 0),
            };
        }
    }
}
