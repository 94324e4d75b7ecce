/*
 * Pairs a project plan with a user, the element type of the batch exception's locked-plan list.
 */
using System;

namespace aqua.Dto.ProjectPlan.Analysis.Evaluator
{
    [Serializable]
    public class ProjectPlanWithUser
    {
        public ProjectPlanWithUser() { }

        public ProjectPlanWithUser(ProjectPlan _plan, User _user)
        {
            Plan = _plan;
            User = _user;
        }

        public virtual ProjectPlan Plan { get; set; }
        public virtual User User { get; set; }
    }
}
