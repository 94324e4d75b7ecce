/*
 * Keeps per-object edit locks of type T in the database. Each lock row carries the locked object's
 * id, an optional owning user, a session key, and start and touch times. StartEditMode creates or
 * renews a lock, CheckEditMode refreshes its touch time and FinishEditMode deletes it; the latter
 * two first confirm through CheckLock that a lock exists and belongs to the caller. Inserts,
 * updates and deletes are mirrored into ServerLockingPollingCache. Session-wide methods touch,
 * delete, re-key or expire all locks of one session, and subclasses supply the exception thrown on
 * a conflict and a deletion check run before locking.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using aqua.BusinessLogic.ServerSide.Objects;
using aqua.DataAccess;
using aqua.DataAccess.NHibernateSupport;
using aqua.DI;
using aqua.Dto;
using aqua.Exceptions;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using NHibernate;
using NHibernate.Criterion;
using ISession = NHibernate.ISession;

namespace aqua.BusinessLogic.ServerSide
{
    public abstract class GenericLockingManager<T> : IGenericLockingManager<T> where T : AbstractLock, new()
    {
        private static readonly ILog _Log = LogManager.GetLogger(typeof(GenericLockingManager<T>));

        /// <summary>
        /// Used only by GetExistingLock; the other methods reach the session through the static
        /// NHibernateHelper.
        /// </summary>
        private readonly INHibernateHelper _nHibernateHelper;
        /// <summary>
        /// Supplies the read-write scope that MaintainSessionLocks opens and commits itself, so
        /// expiry runs in its own transaction rather than the caller's current session.
        /// </summary>
        private readonly ISessionScopeProvider _sessionScopeProvider;

        // hook method for inheriting (opposite class) clases to create their own exception classes (eg ObjectLockedException) with required information
        protected abstract Exception PrepareLockedException(string _message, AbstractLock _lock);

        // hook method for inheriting (opposite class) class that has to delete objects
        protected abstract void HandleStartEditModeOnDeletedObject(int _id);

        /// <summary>
        /// Both dependencies are resolved from ServiceLocator, so the service provider must be
        /// built before any locking manager is constructed; GetRequiredService throws if either is
        /// not registered.
        /// </summary>
        protected GenericLockingManager()
        {
            _nHibernateHelper = ServiceLocator.ServiceProvider.GetRequiredService<INHibernateHelper>();
            _sessionScopeProvider = ServiceLocator.ServiceProvider.GetRequiredService<ISessionScopeProvider>();
        }

        #region public methods
        /// <summary>
        /// Fails if the object is locked by another user, or, when no users are involved, by
        /// another session; a lock already held by the same user is renewed instead of failing.
        /// </summary>
        public void StartEditMode(int _id, string _sessionKey, int? _userId)
        {
            _Log.Debug("Starting edit mode for object of type " + typeof(T).Name + " with id " + _id.ToString());

            // then allow editing
            StartEditModeInternal(_id, _sessionKey, _userId, false);
        }

        /// <summary>
        /// With the flag set, StartEditModeInternal throws for any existing lock, even one held by
        /// the caller, so this succeeds only when no lock row exists yet.
        /// </summary>
        internal void StartEditModeConsiderOwnLocks(int _id, string _sessionKey, int? _userId)
        {
            _Log.Debug("Starting edit mode (considering own locks) for object of type " + typeof(T).Name + " with id " + _id.ToString());

            // then allow editing (no matter who has locked before)
            StartEditModeInternal(_id, _sessionKey, _userId, true);
        }

        // same as above, but don't obtain the lock afterwards (use to check service locks before locking locks)
        internal void IsObjectEditModeFree(int _id)
        {
            _Log.Debug("Checking edit mode for object of type " + typeof(T).Name + " with id " + _id.ToString());

            // ask for an existing lock and throw if it exists
            T _existingLock = GetExistingLock(_id);
            // A lock whose Id is 0 is not counted, so only a loaded lock with a real id makes this
            // throw.
            if (_existingLock != null && _existingLock.Id != 0)
                throw PrepareLockedException("object " + _id.ToString() + " is already locked", _existingLock);
        }

        internal bool IsObjectInEditMode(int _id)
        {
            _Log.Debug("Checking edit mode for object of type " + typeof(T).Name + " with id " + _id.ToString());

            // ask for an existing lock
            T _existingLock = GetExistingLock(_id);
            return _existingLock != null && _existingLock.Id != 0;
        }

        /// <summary>
        /// Acts as a keep-alive. CheckLock throws if the lock is gone or owned by someone else;
        /// otherwise TouchTime is set to now so that MaintainSessionLocks, which drops locks
        /// untouched for ten minutes, keeps it.
        /// </summary>
        public void CheckEditMode(int _id, string _sessionKey, int? _userId)
        {
            _Log.Debug("Checking edit mode for object of type " + typeof(T).Name + " with id " + _id.ToString());

            var _session = NHibernateHelper.GetCurrentSession();
            var _existingLock = CheckLock(_session, _id, _sessionKey, _userId);

            _existingLock.TouchTime = DateTime.Now;

            // Merge copies the refreshed time onto the session's persistent instance, and the
            // change is written when the surrounding session flushes.
            _session.Merge(_existingLock);

            ServerLockingPollingCache.Instance.AddUpdateLock<T>(_existingLock);
        }

        /// <summary>
        /// Unlike IsObjectEditModeFree, this throws for any existing lock, including the caller's
        /// own, and only the message differs: "another user" when DifferentLockUser is true,
        /// "current user" otherwise.
        /// </summary>
        internal void CheckEditModeFree(int _id, string _sessionKey, int? _userId)
        {
            _Log.Debug("Checking edit mode for object of type " + typeof(T).Name + " with id " + _id.ToString());

            var _existingLock = GetExistingLock(_id);
            if (_existingLock != null)
            {
                if (DifferentLockUser(_existingLock, _userId, _sessionKey))
                {
                    throw PrepareLockedException("Object is locked by another user.", _existingLock);
                }
                else
                {
                    throw PrepareLockedException("Object is already locked by the current user.", _existingLock);
                }

            }
        }

        /// <summary>
        /// CheckLock throws ObjectLockExpiredException when no lock exists (for example after
        /// expiry) and the subclass exception when someone else owns it; only the caller's own lock
        /// is deleted and dropped from the polling cache.
        /// </summary>
        public void FinishEditMode(int _id, string _sessionKey, int? _userId)
        {
            _Log.Debug("Finishing edit mode for object of type " + typeof(T).Name + " with id " + _id.ToString());

            var _session = NHibernateHelper.GetCurrentSession();
            var _existingLock = CheckLock(_session, _id, _sessionKey, _userId);

            _session.Delete(_existingLock);

            ServerLockingPollingCache.Instance.RemoveLock<T>(_existingLock);
        }

        // cancel edit mode for admin override only!!
        internal void CancelEditMode(int _id, string _sessionKey, int? _userId)
        {
            _Log.Debug("Cancelling edit mode for object of type " + typeof(T).Name + " with id " + _id.ToString());

            ISession _session = NHibernateHelper.GetCurrentSession();
            var _existingLock = _session.Get<T>(_id);
            // Only the session key is compared, not the user; a missing lock or a lock with
            // another key is left alone without an exception.
            if (_existingLock != null && _existingLock.SessionKey.Equals(_sessionKey))
            {
                _session.Delete(_existingLock);
                ServerLockingPollingCache.Instance.RemoveLock<T>(_existingLock);
            }
        }

        /// <summary>
        /// The lock row uses the locked object's id as its key, so Get by that id returns the
        /// object's lock, or null if there is none.
        /// </summary>
        internal T GetExistingLock(int _id)
        {
            var _session = _nHibernateHelper.GetCurrentSession();
            var _existingLock = _session.Get<T>(_id);
            return _existingLock;
        }

        /// <summary>
        /// Loads every lock of type T without any filter.
        /// </summary>
        internal IList<T> GetExistingLocks()
        {
            var _session = NHibernateHelper.GetCurrentSession();
            var _results = _session
                .CreateCriteria<T>()
                .List<T>();

            return _results;
        }

        /// <summary>
        /// Renews all locks of one session at once so none of them expires in MaintainSessionLocks;
        /// an unknown key matches no rows and changes nothing.
        /// </summary>
        internal void UpdateSessionLocks(string _sessionKey)
        {
            var _session = NHibernateHelper.GetCurrentSession();
            var _sessionLocks = _session.CreateCriteria(typeof(T))
                .Add(Restrictions.Eq("SessionKey", _sessionKey))
                .List<T>();

            foreach (var _lock in _sessionLocks)
            {
                _lock.TouchTime = DateTime.Now;
                _session.SaveOrUpdate(_lock);
                ServerLockingPollingCache.Instance.AddUpdateLock<T>(_lock);
            }
        }

        /// <summary>
        /// Deletes every lock of the session through the caller's current session, without
        /// committing here; SecurityManager calls this when a session is logged out or removed.
        /// </summary>
        internal void RemoveSessionLocks(string _sessionKey)
        {
            var _session = NHibernateHelper.GetCurrentSession();
            var _sessionLocks = _session.CreateCriteria(typeof(T))
                .Add(Restrictions.Eq("SessionKey", _sessionKey))
                .List<T>();

            foreach (var _lock in _sessionLocks)
            {
                _session.Delete(_lock);
                ServerLockingPollingCache.Instance.RemoveLock<T>(_lock);
            }
        }

        /// <summary>
        /// Example: the cutoff is now minus ten minutes, so a lock touched eleven minutes ago is
        /// deleted and one touched nine minutes ago stays.
        /// </summary>
        internal void MaintainSessionLocks()
        {
            // remove locks that have not been touched for ten minutes
            using (var _Scope = _sessionScopeProvider.CreateReadWriteSessionScope())
            {
                var _staleTime = DateTime.Now.Subtract(new TimeSpan(0, 10, 0));
                var _staleLocks = _Scope.Session.CreateCriteria(typeof(T))
                    .Add(Restrictions.Lt("TouchTime", _staleTime))
                    .List<T>();

                foreach (var _lock in _staleLocks)
                {
                    _Scope.Session.Delete(_lock);
                    ServerLockingPollingCache.Instance.RemoveLock<T>(_lock);
                }

                _Scope.Commit();
            }
        }

        /// <summary>
        /// Moves all locks from the old session key to the new one, so they can then be checked,
        /// renewed and released under the new key; the scope is committed once after every lock is
        /// updated.
        /// </summary>
        internal void ReattachSessionLocks(string _oldSessionKey, string _newSessionKey)
        {
            // maintain session locks affects all session locks and should happen within a transaction.
            using (var _Scope = new ReadWriteSessionScope())
            {
                // update lock session key to current session
                var _sessionLocks = _Scope.Session.CreateCriteria(typeof(T))
                    .Add(Restrictions.Eq("SessionKey", _oldSessionKey))
                    .List<T>();

                foreach (var _lock in _sessionLocks)
                {
                    _lock.SessionKey = _newSessionKey;
                    _Scope.Session.SaveOrUpdate(_lock);
                    ServerLockingPollingCache.Instance.AddUpdateLock<T>(_lock);
                }

                _Scope.Commit();
            }
        }

        #endregion

        ///////////////////////////////////////////
        // Internal
        ///////////////////////////////////////////

        private void StartEditModeInternal(int _id, string _sessionKey, int? _userId, bool _considerOwnLocks)
        {
            // Runs before any lock lookup, so a subclass can refuse to lock a deleted object by
            // throwing, and nothing is written in that case.
            HandleStartEditModeOnDeletedObject(_id);

            ISession _session = NHibernateHelper.GetCurrentSession();
            T _existingLock = _session.Get<T>(_id);

            // Example: a lock owned by user 5 and a caller who is user 7 throws; user 5 calling
            // from a new session falls through, and the lock is re-keyed to that session unless
            // considerOwnLocks is set.
            if (_existingLock != null)
            {
                // lock user has changed --> throw exception
                if (DifferentLockUser(_existingLock, _userId, _sessionKey) || _considerOwnLocks)
                {
                    throw PrepareLockedException("Object is already locked", _existingLock);
                }

                // lock manager has to know also about new or reattached sessions
                if (!_existingLock.SessionKey.Equals(_sessionKey))
                {
                    _existingLock.SessionKey = _sessionKey;
                }

                // no need to create the lock again, we can only update it
                _existingLock.StartTime = _existingLock.TouchTime = DateTime.Now;
                // Both times are reset, so a renewed lock looks freshly started to the ten-minute
                // expiry.
                _session.Merge(_existingLock);

                ServerLockingPollingCache.Instance.AddUpdateLock<T>(_existingLock);
            }
            else
            {
                // No lock yet, so a new row is built with Id set to the object's id, which lets
                // later Get<T>(id) calls find it. Owner stays null when no user id is given, and
                // DifferentLockUser then decides by session key alone.
                T _newLock = new T();
                if (_userId != null)
                {
                    User _user = UserDataManager.GetUserInfo((int)_userId, false);
                    _newLock.Owner = _user;
                }
                _newLock.SessionKey = _sessionKey;
                _newLock.StartTime = DateTime.Now;
                _newLock.TouchTime = DateTime.Now;
                _newLock.Id = _id;

                _session.Merge(_newLock);

                ServerLockingPollingCache.Instance.AddUpdateLock<T>(_newLock);
            }
        }

        /// <summary>
        /// Shared by CheckEditMode and FinishEditMode. It returns the caller's own lock, throws the
        /// subclass exception for a foreign lock and throws ObjectLockExpiredException when there
        /// is none. The session argument is not used, because the lookup goes through
        /// GetExistingLock.
        /// </summary>
        private T CheckLock(ISession _session, int _id, string _sessionKey, int? _userId)
        {
            T _existingLock = GetExistingLock(_id);

            if (_existingLock != null)
            {
                // different user --> throw exception
                if (DifferentLockUser(_existingLock, _userId, _sessionKey))
                    throw PrepareLockedException("Object is locked by another user.", _existingLock);
                else
                    return _existingLock;
            }
            throw new ObjectLockExpiredException("Object was not locked");
        }

        /// <summary>
        /// When there is no owner and no user, the session key alone decides. When both are
        /// present, equal user ids mean the same user whatever the session. Any other mix, such as
        /// an owned lock and a null user id, counts as a different user. Example: owner null, user
        /// null, keys "a" and "b" gives true; owner 5, user 5 gives false.
        /// </summary>
        private static bool DifferentLockUser(T _existingLock, int? _userId, string _sessionKey)
        {
            // if lock has different user then throw exception 
            // this happens if someone has tried to obtain a lock that is locked
            if (_existingLock.Owner == null && _userId == null)
                return _existingLock.SessionKey != _sessionKey;

            if (!(_existingLock.Owner == null) && !(_userId == null) && _existingLock.Owner.Id == (int)_userId)
                return false;

            return true;
        }
    }
}
