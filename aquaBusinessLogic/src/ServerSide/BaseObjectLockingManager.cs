using System;
using System.Collections.Generic;
using aqua.BusinessLogic.ServerSide.Objects;
using aqua.DataAccess;
using aqua.Dto;
using aqua.Dto.RightsManagement;
using aqua.Exceptions;
using log4net;
using NHibernate.Criterion;

namespace aqua.BusinessLogic.ServerSide
{
    /// <summary>
    /// Edit locks on project items (requirements, defects, test cases, test scenarios, scripts, ...).
    /// One ObjectLock row per locked item, keyed by the item id.
    /// </summary>
    public class BaseObjectLockingManager : GenericLockingManager<ObjectLock>
    {
        private static readonly ILog _Log = LogManager.GetLogger(typeof(BaseObjectLockingManager));

        protected override Exception PrepareLockedException(string _message, AbstractLock _lock)
        {
            // An ownerless lock gives an exception without user info.
            int? _userId = null;
            if (_lock.Owner != null)
                _userId = _lock.Owner.Id;

            // The owner is read from the database, not from entities the session still tracks.
            NHibernateHelper.GetCurrentSession().Clear();

            User _user = null;
            if (_userId != null)
                _user = UserDataManager.GetUserInfo(_userId.Value, true);

            return new ObjectLockedException(_message, _lock.Id, _user);
        }

        /// <summary>
        /// Throws BatchOperationException listing every item of the list that is locked, each with
        /// the user holding the lock. Items without a lock pass.
        /// </summary>
        internal void AreObjectEditModeFreeWithUsers(List<int> _objectIds)
        {
            var lockedObjects = new List<ObjectUserHolder>();
            foreach (int id in _objectIds)
            {
                ObjectLock existingLock = GetExistingLock(id);
                if (existingLock != null && existingLock.Id != 0)
                {
                    aquaThinBaseObject item = NHibernateHelper.GetCurrentSession().Get<aquaThinBaseObject>(id);
                    lockedObjects.Add(new ObjectUserHolder(item, existingLock.Owner));
                }
            }
            if (lockedObjects.Count > 0)
            {
                throw new BatchOperationException("Objects are locked", lockedObjects);
            }
        }

        /// <summary>
        /// An item in the recycle bin cannot be locked. An id with no item, or an item outside the
        /// bin, passes.
        /// </summary>
        protected override void HandleStartEditModeOnDeletedObject(int _id)
        {
            var _deleted = NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(aquaThinBaseObject))
                            .Add(Restrictions.And(Restrictions.Eq("Id", _id), Restrictions.Eq("InRecycleBin", true)))
                            .SetProjection(Projections.RowCount())
                            .UniqueResult<int>();

            if (_deleted > 0)
            {
                _Log.Debug("Refused edit mode for item " + _id + " in the recycle bin");
                throw new ObjectDeletedException("Item is deleted and can not be locked.");
            }
        }
    }
}
