/*
 * One gate check of an activity: whether it passed, with a comment, the checking user and an
 * optional date.
 */
using System;

namespace aqua.Dto.ProjectPlan
{
    [Serializable]
    public class ProjectPlanActivityGateCheck : aquaElement
    {
        public virtual int Id { get; set; }
        public virtual string Comment { get; set; }
        public virtual bool Passed { get; set; }
        public virtual User CheckedBy { get; set; }
        public virtual DateTime? CheckDate { get; set; }
    }
}
