/*
 * Lock record for a report definition, keyed by ReportDefinitionId. The overridden Id reads and
 * writes that field, so both names always hold the same value. ReportDefinitionLockLazyLoadProxy
 * only adds the NHibernate proxy interfaces and a settable lazy initializer on top of the lock
 * class.
 */
using System;
using aqua.Dto;
using aqua.LazyLoadSupport;
using NHibernate.Proxy;

namespace aqua.BusinessLogic.ServerSide.Objects
{
    [Serializable]
    public class ReportDefinitionLock : AbstractLock
    {
        private Int32 _ReportDefinitionId;

        public ReportDefinitionLock(
            User _owner,
            String _sessionKey,
            Int32 _reportDefinitionId,
            DateTime _start,
            DateTime _touchTime)
            : base(
            _owner,
            _sessionKey,
            _start,
            _touchTime)
        {
            _ReportDefinitionId = _reportDefinitionId;
        }

        /// <summary>
        /// Leaves every field at its default until the properties are assigned.
        /// </summary>
        public ReportDefinitionLock()
        {
        }

        public virtual Int32 ReportDefinitionId
        {
            get { return _ReportDefinitionId; }
            set { _ReportDefinitionId = value; }
        }

        public override Int32 Id
        {
            get { return ReportDefinitionId; }
            set { ReportDefinitionId = value; }
        }
    }

    [Serializable]
    public class ReportDefinitionLockLazyLoadProxy : ReportDefinitionLock, ILazyLoadProxy, INHibernateProxy
    {
        public ILazyInitializer HibernateLazyInitializer
        {
            get;
            set;
        }

        public ReportDefinitionLockLazyLoadProxy()
        {
        }
    }
}
