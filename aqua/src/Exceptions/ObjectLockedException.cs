using System;
using System.Runtime.Serialization;
using aqua.Dto;

namespace aqua.Exceptions
{
    /// <summary>
    /// The object is locked (edited) by another user.
    /// </summary>
    [Serializable]
    public class ObjectLockedException : Exception
    {
        /// <summary>
        /// Id of the locked object (the lock's id).
        /// </summary>
        public int LockedObjectId { get; private set; }

        /// <summary>
        /// The user who holds the lock (may be null).
        /// </summary>
        public User LockingUser { get; private set; }

        public ObjectLockedException(string message, int lockedObjectId, User lockingUser) : base(message)
        {
            LockedObjectId = lockedObjectId;
            LockingUser = lockingUser;
        }

        protected ObjectLockedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            LockedObjectId = info.GetInt32(nameof(LockedObjectId));
            LockingUser = (User)info.GetValue(nameof(LockingUser), typeof(User));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(LockedObjectId), LockedObjectId);
            info.AddValue(nameof(LockingUser), LockingUser, typeof(User));
        }
    }
}
