using System;

namespace aqua.SignalR.BackEnd
{
    /// <summary>
    /// Tells the clients of a customer that an edit lock was taken, extended or released.
    /// </summary>
    [Serializable]
    public class LockStateChangedSignalREvent
    {
        public enum LockStateChangeType
        {
            LOCK_ADDED,
            LOCK_EXTENDED,
            LOCK_REMOVED
        }

        public int CustomerId { get; set; }

        public LockStateChangeType ChangeType { get; set; }

        /// <summary>
        /// Id of the locked object.
        /// </summary>
        public int ObjectId { get; set; }

        /// <summary>
        /// Type name of the lock (which kind of object is locked).
        /// </summary>
        public string LockType { get; set; }

        public DateTime LockDate { get; set; }

        public int LockOwnerId { get; set; }

        public string LockOwnerFullName { get; set; }

        public string LockOwnerEmail { get; set; }
    }
}
