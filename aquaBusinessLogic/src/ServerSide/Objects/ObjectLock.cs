/*
 * Lock record for a generic object, keyed by ObjectId. The overridden Id reads and writes that
 * same field, so setting one changes the other. ObjectLockLazyLoadProxy adds only the NHibernate
 * proxy interfaces and a settable lazy initializer, and can stand wherever an ObjectLock is
 * expected.
 */
using System;
using aqua.Dto;
using aqua.LazyLoadSupport;
using NHibernate.Proxy;

namespace aqua.BusinessLogic.ServerSide.Objects
{
    [Serializable]
    public class ObjectLock : AbstractLock
    {
        private Int32 _ObjectId;

        public ObjectLock(
            User owner,
            String sessionKey,
            Int32 objectId,
            DateTime start,
            DateTime touchTime)
            : base(
            owner,
            sessionKey,
            start,
            touchTime)
        {
            _ObjectId = objectId;
        }

        /// <summary>
        /// Leaves owner and session key null and both times at DateTime.MinValue until the
        /// properties are set.
        /// </summary>
        public ObjectLock()
        {
        }

        public virtual Int32 ObjectId
        {
            get { return _ObjectId; }
            set { _ObjectId = value; }
        }

        /// <summary>
        /// Id is what AbstractLock.UniqueId appends after the type name.
        /// </summary>
        public override Int32 Id
        {
            get { return ObjectId; }
            set { ObjectId = value; }
        }
    }

    [Serializable]
    public class ObjectLockLazyLoadProxy : ObjectLock, ILazyLoadProxy, INHibernateProxy
    {
        public ILazyInitializer HibernateLazyInitializer
        {
            get;
            set;
        }

        public ObjectLockLazyLoadProxy()
        {
        }
    }
}
