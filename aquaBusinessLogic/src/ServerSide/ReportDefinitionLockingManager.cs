/*
 * Locks report definitions. A conflict becomes an ObjectLockedException with the lock id and the
 * owner's user info, and no deletion check runs before locking.
 */
using aqua.DataAccess;
using aqua.Dto;
using log4net;
using System;
using aqua.BusinessLogic.ServerSide.Objects;
using aqua.Exceptions;

namespace aqua.BusinessLogic.ServerSide
{
    internal class ReportDefinitionLockingManager : GenericLockingManager<ReportDefinitionLock>
    {
        private static readonly ILog _Log = LogManager.GetLogger(typeof(ReportDefinitionLockingManager));

        protected override Exception PrepareLockedException(string _message, AbstractLock _lock)
        {
            int userid = _lock.Owner.Id; // has to be there!
            // Clears the current session, evicting entities and dropping unflushed changes, after
            // the owner id has been read.
            NHibernateHelper.GetCurrentSession().Clear();

            User _user = UserDataManager.GetUserInfo(userid, true);

            return new ObjectLockedException(_message, _lock.Id, _user);
        }

        protected override void HandleStartEditModeOnDeletedObject(int _id)
        {
        }
    }
}
