using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Dto.ProjectPlan.Synchronization;

namespace aqua.Dto.ProjectPlan
{
    [Serializable]
    public class ProjectPlanActivity : aquaElement
    {
        public virtual int Id { get; set; }
        public virtual int Version { get; set; }
        public virtual ProjectPlan ProjectPlan { get; set; }
        public virtual string Name { get; set; }
        /// <summary>Position in the plan.</summary>
        public virtual int Sorting { get; set; }
        /// <summary>Hierarchy level: an activity is a child of the nearest preceding activity with a smaller indentation.</summary>
        public virtual int Indentation { get; set; }
        public virtual IList<ProjectPlanActivityPredecessor> Predecessors { get; set; } = new List<ProjectPlanActivityPredecessor>();
        /// <summary>The item the activity is linked to, if any.</summary>
        public virtual aquaThinBaseObject BaseObject { get; set; }
        public virtual ProjectPlanActivitySynchronizationInfo SynchronizationInfo { get; set; }
        /// <summary>The user responsible for the activity.</summary>
        public virtual User Resource { get; set; }
        public virtual DateTime? Start { get; set; }
        public virtual DateTime? End { get; set; }
        public virtual DateTime? ActualStart { get; set; }
        public virtual DateTime? ActualEnd { get; set; }
        /// <summary>Reported progress in percent.</summary>
        public virtual decimal? ActualProgress { get; set; }
        public virtual decimal? WorkPerformed { get; set; }
        public virtual string ReportedWorkItems { get; set; }
        public virtual string Notes { get; set; }
        public virtual StageGateRole StageGateRole { get; set; }
        public virtual IList<ProjectPlanActivityGateCheck> GateChecks { get; set; } = new List<ProjectPlanActivityGateCheck>();

        /// <summary>An unsaved copy (Id 0, Version 0) with its own predecessor and gate check lists.</summary>
        public virtual ProjectPlanActivity GetTransientCopy()
        {
            var copy = (ProjectPlanActivity)MemberwiseClone();
            copy.Id = 0;
            copy.Version = 0;
            copy.Predecessors = Predecessors?.Select(p => new ProjectPlanActivityPredecessor { PredecessorIndex = p.PredecessorIndex }).ToList();
            copy.GateChecks = GateChecks?.Select(g => new ProjectPlanActivityGateCheck { Comment = g.Comment, Passed = g.Passed, CheckedBy = g.CheckedBy, CheckDate = g.CheckDate }).ToList();
            copy.SynchronizationInfo = SynchronizationInfo?.GetCopy();
            return copy;
        }

        /// <summary>Unsaved copies of the activities, belonging to the given plan.</summary>
        public static IList<ProjectPlanActivity> CloneActivities(IList<ProjectPlanActivity> _activities, ProjectPlan _projectPlan)
        {
            var result = new List<ProjectPlanActivity>();
            foreach (var activity in _activities)
            {
                var copy = activity.GetTransientCopy();
                copy.ProjectPlan = _projectPlan;
                result.Add(copy);
            }
            return result;
        }
    }
}
