/*
 * Locks project plans. A conflict becomes a ProjectPlanLockedException carrying the lock's id and
 * the owning user, if there is one, and a plan in the recycle bin cannot be locked. Both hooks are
 * called from GenericLockingManager.
 */
using aqua.DataAccess;
using aqua.Dto;
using log4net;
using NHibernate.Criterion;
using System;
using aqua.BusinessLogic.ServerSide.Objects;
using aqua.Dto.ProjectPlan;
using aqua.Exceptions;
using ProjectPlanLockedException = aqua.Exceptions.ProjectPlanLockedException;

namespace aqua.BusinessLogic.ServerSide
{
    internal class ProjectPlanLockingManager : GenericLockingManager<ProjectPlanLock>
    {
        private static readonly ILog _Log = LogManager.GetLogger(typeof(ProjectPlanLockingManager));

        protected override Exception PrepareLockedException(string _message, AbstractLock _lock)
        {
            // The owner id is read before the session is cleared; a lock without an owner gives an
            // exception with a null user.
            int? _userId = null;
            if (_lock.Owner != null)
                _userId = _lock.Owner.Id;

            // Clear evicts every loaded entity and drops unflushed changes in the current session
            // before the user is loaded.
            NHibernateHelper.GetCurrentSession().Clear();

            User _user = null;
            if (_userId != null)
                _user = UserDataManager.GetUserInfo(_userId.Value, true);

            return new ProjectPlanLockedException(_message, _lock.Id, _user);
        }

        protected override void HandleStartEditModeOnDeletedObject(int _id)
        {
            // Matches only a plan with this id that is in the recycle bin; an unknown id, or a
            // plan not in the bin, returns null and locking goes ahead.
            var _isDeleted = NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(ProjectPlan))
                            .Add(Restrictions.And(Restrictions.Eq("Id", _id), Restrictions.Eq("InRecycleBin", true)))
                            .UniqueResult<ProjectPlan>();

            if (_isDeleted != null)
            {
                throw new ObjectDeletedException("Project plan is deleted and can not be locked.");
            }

        }
    }
}
