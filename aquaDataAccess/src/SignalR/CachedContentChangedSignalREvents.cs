using System;
using System.Collections.Generic;

namespace aqua.DataAccess.SignalR
{
    /// <summary>
    /// Base of the events that tell clients of a customer that cached content has changed; the
    /// type name tells the client which cache to refresh.
    /// </summary>
    [Serializable]
    public abstract class CachedContentChangedSignalREvent
    {
        protected CachedContentChangedSignalREvent(int customerId)
        {
            CustomerId = customerId;
        }

        public int CustomerId { get; set; }

        public string EventType
        {
            get { return GetType().Name; }
        }
    }

    /// <summary>Shared configuration data was added, changed or deleted.</summary>
    [Serializable]
    public class CachedContentChangedConfigDataSignalREvent : CachedContentChangedSignalREvent
    {
        public CachedContentChangedConfigDataSignalREvent(int customerId) : base(customerId)
        {
        }

        public IList<int> Added { get; set; }

        public IList<int> Modified { get; set; }

        public IList<int> Deleted { get; set; }
    }

    /// <summary>The options of projects changed.</summary>
    [Serializable]
    public class CachedContentChangedProjectOptionsSignalREvent : CachedContentChangedSignalREvent
    {
        public CachedContentChangedProjectOptionsSignalREvent(int customerId) : base(customerId)
        {
        }

        /// <summary>Projects whose options changed (the options hold their project id as int?).</summary>
        public IList<int?> ModifiedProjects { get; set; }
    }

    /// <summary>The users assigned to projects changed.</summary>
    [Serializable]
    public class CachedContentChangedProjectUsersSignalREvent : CachedContentChangedSignalREvent
    {
        public CachedContentChangedProjectUsersSignalREvent(int customerId) : base(customerId)
        {
        }

        public IList<int> ModifiedProjects { get; set; }
    }

    /// <summary>The roles of the customer changed.</summary>
    [Serializable]
    public class CachedContentChangedRoleSignalREvent : CachedContentChangedSignalREvent
    {
        public CachedContentChangedRoleSignalREvent(int customerId) : base(customerId)
        {
        }
    }

    /// <summary>Sprints changed.</summary>
    [Serializable]
    public class CachedContentChangedSprintSignalREvent : CachedContentChangedSignalREvent
    {
        public CachedContentChangedSprintSignalREvent(int customerId) : base(customerId)
        {
        }

        public IList<int> SprintIds { get; set; }
    }

    /// <summary>Users were changed, renamed or deleted.</summary>
    [Serializable]
    public class CachedContentChangedUserSignalREvent : CachedContentChangedSignalREvent
    {
        public CachedContentChangedUserSignalREvent(int customerId) : base(customerId)
        {
        }

        public IList<int> ModifiedUsers { get; set; }

        public IList<int> RenamedUsers { get; set; }

        public IList<int> DeletedUsers { get; set; }
    }

    /// <summary>The workflows of project templates changed.</summary>
    [Serializable]
    public class CachedContentChangedWorkflowSignalREvent : CachedContentChangedSignalREvent
    {
        public CachedContentChangedWorkflowSignalREvent(int customerId) : base(customerId)
        {
        }

        public IList<int> ProjectTemplateIds { get; set; }
    }
}
