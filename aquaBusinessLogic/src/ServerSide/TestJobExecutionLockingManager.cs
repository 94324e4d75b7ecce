using aqua.BusinessLogic.ServerSide.Objects;
using aqua.DataAccess;
using aqua.Dto;
using aqua.Exceptions;
using log4net;
using System;

namespace aqua.BusinessLogic.ServerSide
{
	public class TestJobExecutionLockingManager : GenericLockingManager<BusinessLogic.ServerSide.Objects.TestJobExecutionLock>
	{
		private static readonly ILog _Log = LogManager.GetLogger(typeof(TestJobExecutionLockingManager));

		protected override Exception PrepareLockedException(string _message, AbstractLock _lock)
		{
			// The owner id is taken from the lock before the session is cleared.
			var ownerId = _lock.Owner.Id;

			// Without clearing the session, my test was not able to see this change by the admin tool
			NHibernateHelper.GetCurrentSession().Clear();

			// Because the session was cleared, the owner is loaded from the database rather than
			// from the session cache.
			var lockOwner = UserDataManager.GetUserInfo(ownerId, true);
			return new ObjectLockedException(_message, _lock.Id, lockOwner);
		}

		/// <summary>
		/// Starting edit mode on a deleted object does nothing here.
		/// </summary>
		protected override void HandleStartEditModeOnDeletedObject(int _id)
		{
		}
	}
}
