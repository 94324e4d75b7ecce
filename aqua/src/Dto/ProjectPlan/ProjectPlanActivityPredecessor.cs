using System;

namespace aqua.Dto.ProjectPlan
{
    [Serializable]
    public class ProjectPlanActivityPredecessor
    {
        /// <summary>Index (in the plan) of the activity that must be finished first.</summary>
        public virtual int Id { get; set; }
        public virtual int PredecessorIndex { get; set; }
    }
}
