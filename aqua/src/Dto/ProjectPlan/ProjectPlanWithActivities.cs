/*
 * Bundles a plan with its activity list, the input the analysis collector reads; the list may be
 * null, and the collector then treats it as empty.
 */
using System;
using System.Collections.Generic;

namespace aqua.Dto.ProjectPlan
{
    [Serializable]
    public class ProjectPlanWithActivities
    {
        public ProjectPlanWithActivities() { }

        public ProjectPlanWithActivities(ProjectPlan _projectPlan, IList<ProjectPlanActivity> _projectPlanActivities)
        {
            ProjectPlan = _projectPlan;
            ProjectPlanActivities = _projectPlanActivities;
        }

        public virtual ProjectPlan ProjectPlan { get; set; }
        public virtual IList<ProjectPlanActivity> ProjectPlanActivities { get; set; }
    }
}
