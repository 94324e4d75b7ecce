/*
 * Lock record for a test job execution, keyed by TestJobExecutionId. The overridden Id reads and
 * writes that field, so both names always hold the same value. TestJobExecutionLockLazyLoadProxy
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
    public class TestJobExecutionLock : AbstractLock
    {
        private Int32 _TestJobExecutionId;

        public TestJobExecutionLock(
            User _owner,
            String _sessionKey,
            Int32 _testJobExecutionId,
            DateTime _start,
            DateTime _touchTime)
            : base(
            _owner,
            _sessionKey,
            _start,
            _touchTime)
        {
            _TestJobExecutionId = _testJobExecutionId;
        }

        /// <summary>
        /// Leaves every field at its default until the properties are assigned.
        /// </summary>
        public TestJobExecutionLock()
        {
        }

        public virtual Int32 TestJobExecutionId
        {
            get { return _TestJobExecutionId; }
            set { _TestJobExecutionId = value; }
        }

        public override Int32 Id
        {
            get { return TestJobExecutionId; }
            set { TestJobExecutionId = value; }
        }
    }

    [Serializable]
    public class TestJobExecutionLockLazyLoadProxy : TestJobExecutionLock, ILazyLoadProxy, INHibernateProxy
    {
        public ILazyInitializer HibernateLazyInitializer
        {
            get;
            set;
        }

        public TestJobExecutionLockLazyLoadProxy()
        {
        }
    }
}
