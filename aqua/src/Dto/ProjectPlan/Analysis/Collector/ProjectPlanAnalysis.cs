using System;

namespace aqua.Dto.ProjectPlan.Analysis.Collector
{
    [Serializable]
    public class ProjectPlanAnalysis
    {
        /// <summary>Key figures of a project plan at one moment.</summary>
        public virtual int ProjectPlanId { get; set; }
        public virtual string ProjectPlanName { get; set; }
        public virtual int ProjectId { get; set; }
        public virtual DateTime AnalysisDate { get; set; }
        public virtual int ActivityCount { get; set; }
        public virtual int FinishedActivityCount { get; set; }
        /// <summary>Activities past their planned end and not finished.</summary>
        public virtual int OverdueActivityCount { get; set; }
        /// <summary>Activities past their planned start and not started.</summary>
        public virtual int LateStartActivityCount { get; set; }
        /// <summary>Average reported progress (percent) over all activities.</summary>
        public virtual decimal AverageProgress { get; set; }
    }
}
