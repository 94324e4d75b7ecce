/*
 * Server poll answer saying whether an item is locked for editing and, when the details are given,
 * when the lock started, was last touched and who owns it.
 */
using System;
using aqua.Dto.Polling;

namespace aqua.Dto.Documents
{
    [Serializable]
    public class BaseObjectEditLockPollResponse : ServerPollResponse
    {
        /// <summary>
        /// Leaves TimeStamp and all lock details at their defaults.
        /// </summary>
        public BaseObjectEditLockPollResponse() { }

        public BaseObjectEditLockPollResponse(string _guid, int _baseObjectId, bool _locked)
        {
            Guid = _guid;
            BaseObjectId = _baseObjectId;
            Locked = _locked;
            // Local server time at construction, not UTC.
            TimeStamp = DateTime.Now;
        }

        /// <summary>
        /// Runs the three-argument constructor first, so Guid, BaseObjectId, Locked and TimeStamp
        /// are set before the lock details.
        /// </summary>
        public BaseObjectEditLockPollResponse(string _guid, int _baseObjectId, bool _locked, DateTime _lockStart, DateTime _lockTouched, User _lockOwner)
            : this(_guid, _baseObjectId, _locked)
        {
            LockStart = _lockStart;
            LockTouched = _lockTouched;
            LockOwner = _lockOwner;
        }

        public virtual int BaseObjectId { get; set; }
        public virtual bool Locked { get; set; }
        public virtual DateTime LockStart { get; set; }
        public virtual DateTime LockTouched { get; set; }
        public virtual User LockOwner { get; set; }
    }
}
