using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Dto.Tree;

namespace aqua.Dto.ProjectPlan
{
    [Serializable]
    public class ProjectPlan : aquaElement
    {
        /// <summary>A project plan: a list of activities with indentation as hierarchy.</summary>
        public virtual int Id { get; set; }
        public virtual int Version { get; set; }
        public virtual string Name { get; set; }
        public virtual string Description { get; set; }
        public virtual Project Project { get; set; }
        public virtual int ProjectFolderId { get; set; }
        public virtual ProjectPlanStatus Status { get; set; }
        public virtual User Owner { get; set; }
        public virtual DateTime DateCreated { get; set; }
        public virtual DateTime LastModified { get; set; }
        public virtual bool InRecycleBin { get; set; }

        public virtual string FormattedId
        {
            get { return aquaThinBaseObject.FormatId(Id, ObjectType.ProjectPlan); }
        }

        public virtual string FullName
        {
            get { return aquaThinBaseObject.GetFullName(Id, ObjectType.ProjectPlan, Name); }
        }

        /// <summary>An unsaved copy (Id 0, Version 0).</summary>
        public virtual ProjectPlan GetTransientCopy()
        {
            var copy = (ProjectPlan)MemberwiseClone();
            copy.Id = 0;
            copy.Version = 0;
            return copy;
        }

        /// <summary>A copy of the plan (same Id and Version), e.g. to keep the state before a change.</summary>
        public virtual T Clone<T>() where T : ProjectPlan
        {
            return (T)MemberwiseClone();
        }

        /// <summary>True if the activity following the given one (in list order) is indented deeper, i.e. is its child.</summary>
        public static bool HasActivityChildren(IList<ProjectPlanActivity> _activities, ProjectPlanActivity _activity)
        {
            int index = _activities.IndexOf(_activity);
            return index >= 0 && index + 1 < _activities.Count && _activities[index + 1].Indentation > _activity.Indentation;
        }
    }
}
