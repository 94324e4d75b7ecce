/*
 * Edit-lock state of one item: its id and type, whether it is locked, and the locking user's id,
 * full name and lock date.
 */
using System;

namespace aqua.Dto.FolderCaching
{
    [Serializable]
    public class BaseObjectLockingStatus
    {
        public BaseObjectLockingStatus() { }

        /// <summary>
        /// Copies only id and type; the lock fields stay at false, 0, null and DateTime.MinValue
        /// until they are set.
        /// </summary>
        public BaseObjectLockingStatus(aquaThinBaseObject _baseObject)
        {
            Id = _baseObject.Id;
            ObjectType = _baseObject.ObjectType;
        }

        public virtual int Id { get; set; }
        public virtual ObjectType ObjectType { get; set; }
        public virtual bool LockedForEdit { get; set; }
        public virtual int LockingUserId { get; set; }
        public virtual string LockingUserFullName { get; set; }
        public virtual DateTime LockingDate { get; set; }
    }
}
