/*
 * Lock record for a project plan, keyed by ProjectPlanId. The overridden Id is an alias for that
 * field, which lets the shared lock code and UniqueId treat this lock like the others.
 * ProjectPlanLockLazyLoadProxy adds only the NHibernate proxy interfaces and a settable lazy
 * initializer.
 */
using System;
using aqua.Dto;
using aqua.LazyLoadSupport;
using NHibernate.Proxy;

namespace aqua.BusinessLogic.ServerSide.Objects
{
    [Serializable]
    public class ProjectPlanLock : AbstractLock
    {
        private Int32 _ProjectPlanId;

        /// <summary>
        /// The plan id is passed third, between the session key and the start time, and is kept
        /// here because the base constructor takes no id.
        /// </summary>
        public ProjectPlanLock(
            User _owner,
            String _sessionKey,
            Int32 _projectPlanId,
            DateTime _start,
            DateTime _touchTime)
            : base(
            _owner,
            _sessionKey,
            _start,
            _touchTime)
        {
            _ProjectPlanId = _projectPlanId;
        }

        public ProjectPlanLock()
        {
        }

        public virtual Int32 ProjectPlanId
        {
            get { return _ProjectPlanId; }
            set { _ProjectPlanId = value; }
        }

        public override Int32 Id
        {
            get { return ProjectPlanId; }
            set { ProjectPlanId = value; }
        }
    }

    [Serializable]
    public class ProjectPlanLockLazyLoadProxy : ProjectPlanLock, ILazyLoadProxy, INHibernateProxy
    {
        public ILazyInitializer HibernateLazyInitializer
        {
            get;
            set;
        }

        public ProjectPlanLockLazyLoadProxy()
        {
        }
    }

}
