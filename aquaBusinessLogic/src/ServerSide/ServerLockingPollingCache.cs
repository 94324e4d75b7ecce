/*
 * Keeps an in-memory dictionary of current locks, keyed by each lock's UniqueId, and announces
 * lock changes over SignalR. The shared instance comes from a DbSpecificSingleton factory.
 * AddUpdateLock and RemoveLock do not touch the dictionary themselves. They register after-commit
 * commands with the NHibernate helper, and those commands apply the change and publish the event
 * only once the transaction commits. Every rollback instead rebuilds the whole dictionary from the
 * four locking managers, and all access to the dictionary is serialized on _Semaphore.
 */
using System.Collections.Generic;
using System.Linq;
using aqua.BusinessLogic.ServerSide.Objects;
using aqua.DataAccess.NHibernateSupport.CommitCommands;
using aqua.DI;
using aqua.DataAccess;
using aqua.DataAccess.Databases;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess.Util;
using aqua.Services.DistributedCache;
using aqua.SignalR.BackEnd;

using Microsoft.Extensions.DependencyInjection;

namespace aqua.BusinessLogic.ServerSide {
	public class ServerLockingPollingCache : IServerLockingPollingCache {
		public static ServerLockingPollingCache Instance {
			get {
				return _DbSpecificSingleton.Instance;
			}
		}

		private object _Semaphore = new object();
		private static DbSpecificSingleton<ServerLockingPollingCache> _DbSpecificSingleton =
			new DbSpecificSingleton<ServerLockingPollingCache>(
				() => new ServerLockingPollingCache()
			);
		private IDictionary<string, AbstractLock> _Locks = new Dictionary<string, AbstractLock>();

		/// <summary>
		/// Builds a throwaway T with only Id set so the lock type itself computes the UniqueId key.
		/// It returns null when no entry exists, or when the stored lock is not a T.
		/// </summary>
		public T CheckExistingLock<T>(int _id)
			where T : AbstractLock, new() {
			string __uniqueId;
			lock (_Semaphore) {
				T __tempLock = new T();
				__tempLock.Id = _id;
				__uniqueId = __tempLock.UniqueId;
				if (!_Locks.ContainsKey(__uniqueId)) return null;
				return _Locks[__uniqueId] as T;
			}
		}

		/// <summary>
		/// Defers the cache change to the after-commit command, so a lock is never cached before
		/// its transaction commits. A rollback command is registered as well, so a failed
		/// transaction reloads the cache from the stored locks.
		/// </summary>
		public void AddUpdateLock<T>(AbstractLock _lock)
			where T : AbstractLock, new() {
			var __nHibernateHelper = ServiceLocator.ServiceProvider.GetRequiredService<INHibernateHelper>();
			__nHibernateHelper.RegisterAfterCommitCommand(
				new SeverLockingPollingCacheLockAddedUpdatedAfterCommitCommand(_lock)
			);
			__nHibernateHelper.RegisterAfterRollbackCommand(new SeverLockingPollingCacheAfterRollbackCommand());
		}

		/// <summary>
		/// Works like AddUpdateLock: removal happens only after commit, and a rollback triggers a
		/// full reload.
		/// </summary>
		public void RemoveLock<T>(AbstractLock _lock)
			where T : AbstractLock, new() {
			var __nHibernateHelper = ServiceLocator.ServiceProvider.GetRequiredService<INHibernateHelper>();
			__nHibernateHelper.RegisterAfterCommitCommand(
				new SeverLockingPollingCacheLockRemovedAfterCommitCommand(_lock)
			);
			__nHibernateHelper.RegisterAfterRollbackCommand(new SeverLockingPollingCacheAfterRollbackCommand());
		}

		/// <summary>
		/// An existing key turns the event into LOCK_EXTENDED, and the old entry is removed first
		/// because Dictionary.Add throws on a duplicate key. The event is published after the lock
		/// on _Semaphore is released, so the SignalR call does not run under that lock.
		/// </summary>
		private void CommitAddUpdateLockToCache(AbstractLock _lock) {
			var __abstractLockStateChangeType = LockStateChangedSignalREvent.LockStateChangeType.LOCK_ADDED;
			lock (_Semaphore) {
				if (_Locks.ContainsKey(_lock.UniqueId)) {
					__abstractLockStateChangeType = LockStateChangedSignalREvent.LockStateChangeType.LOCK_EXTENDED;
					_Locks.Remove(_lock.UniqueId);
				}
				_Locks.Add(_lock.UniqueId, _lock);
			}
			OnLockStateChanged(__abstractLockStateChangeType, _lock);
		}

		/// <summary>
		/// A missing key is tolerated, and LOCK_REMOVED is published whether or not the entry was
		/// present.
		/// </summary>
		private void CommitRemoveLockFromCache(AbstractLock _lock) {
			lock (_Semaphore) {
				if (_Locks.ContainsKey(_lock.UniqueId)) {
					_Locks.Remove(_lock.UniqueId);
				}
			}
			OnLockStateChanged(LockStateChangedSignalREvent.LockStateChangeType.LOCK_REMOVED, _lock);
		}

		public void Initialize() {
			lock (_Semaphore) {
				ResetCache();
			}
		}

		/// <summary>
		/// Changes to ProjectPlanLock are never published. Other changes become one event with the
		/// customer id from the call context, the owner's id, name and email, the runtime type
		/// name, the start time and the object id.
		/// </summary>
		public void OnLockStateChanged(LockStateChangedSignalREvent.LockStateChangeType changeType, AbstractLock abstractLock) {
			if (abstractLock is ProjectPlanLock) return;

			var __customerDatabaseManager = ServiceLocator.ServiceProvider.GetRequiredService<ICustomerDatabaseManager>();
			var __locksStateChangedSignalREvent = new LockStateChangedSignalREvent {
				CustomerId = __customerDatabaseManager.CustomerIdInCallContext,
				ChangeType = changeType,
				LockOwnerId = abstractLock.Owner.Id,
				LockOwnerFullName = abstractLock.Owner.FullName,
				LockOwnerEmail = abstractLock.Owner.Email,
				LockType = abstractLock.GetType().ToString(),
				LockDate = abstractLock.StartTime,
				ObjectId = abstractLock.Id
			};
			ServiceLocator.ServiceProvider.GetRequiredService<ISignalRService>()
				.PublishLockStateChangedSignalREvent(__locksStateChangedSignalREvent);
		}

		/// <summary>
		/// Replaces the dictionary and then refills it from every manager. Because it uses Add, two
		/// stored locks with the same UniqueId would throw here. Taking _Semaphore again when
		/// Initialize already holds it works because C# monitors are re-entrant.
		/// </summary>
		private void ResetCache() {
			lock (_Semaphore) {
				_Locks = new Dictionary<string, AbstractLock>();
				new BaseObjectLockingManager().GetExistingLocks().ToList().ForEach(
					l => _Locks.Add(l.UniqueId, l)
				);
				new ProjectPlanLockingManager().GetExistingLocks().ToList().ForEach(
					l => _Locks.Add(l.UniqueId, l)
				);
				new ReportDefinitionLockingManager().GetExistingLocks().ToList().ForEach(
					l => _Locks.Add(l.UniqueId, l)
				);
				new TestJobExecutionLockingManager().GetExistingLocks().ToList().ForEach(
					l => _Locks.Add(l.UniqueId, l)
				);
			}
		}

		/// <summary>
		/// Runs after commit and adds or replaces the lock in the shared instance. Overrides is
		/// true only for another add command with the same UniqueId.
		/// </summary>
		private sealed class SeverLockingPollingCacheLockAddedUpdatedAfterCommitCommand
			: IAfterCommitCommand {
			private readonly AbstractLock _abstractLock;
			private const int _priority = 0;

			public SeverLockingPollingCacheLockAddedUpdatedAfterCommitCommand(AbstractLock abstractLock) {
				_abstractLock = abstractLock;
			}

			public int Priority {
				get { return _priority; }
			}

			public string Dump() {
				return "SeverLockingPollingCacheAfterRollbackCommand lockUniqueId = " + _abstractLock.UniqueId;
			}

			public void Execute() {
				ServerLockingPollingCache.Instance.CommitAddUpdateLockToCache(_abstractLock);
			}

			public bool Overrides(IAfterTransactionCommand other) {
				var __otherSeverLockingPollingCache = other as SeverLockingPollingCacheLockAddedUpdatedAfterCommitCommand;
				return __otherSeverLockingPollingCache != null && _abstractLock.UniqueId == __otherSeverLockingPollingCache._abstractLock.UniqueId;
			}
		}

		/// <summary>
		/// Same shape as the add command, but it removes the lock after commit. Overrides matches
		/// only remove commands with the same UniqueId.
		/// </summary>
		private sealed class SeverLockingPollingCacheLockRemovedAfterCommitCommand
			: IAfterCommitCommand {
			private readonly AbstractLock _abstractLock;
			private const int _priority = 0;

			public SeverLockingPollingCacheLockRemovedAfterCommitCommand(AbstractLock abstractLock) {
				_abstractLock = abstractLock;
			}

			public int Priority {
				get { return _priority; }
			}

			public string Dump() {
				return "SeverLockingPollingCacheAfterRollbackCommand lockUniqueId = " + _abstractLock.UniqueId;
			}

			public void Execute() {
				ServerLockingPollingCache.Instance.CommitRemoveLockFromCache(_abstractLock);
			}

			public bool Overrides(IAfterTransactionCommand other) {
				var __otherSeverLockingPollingCache = other as SeverLockingPollingCacheLockRemovedAfterCommitCommand;
				return __otherSeverLockingPollingCache != null && _abstractLock.UniqueId == __otherSeverLockingPollingCache._abstractLock.UniqueId;
			}
		}

		/// <summary>
		/// Holds no state, so any two of these commands are equivalent and Overrides matches every
		/// other instance. Execute reloads the cache inside a read-only session scope.
		/// </summary>
		private sealed class SeverLockingPollingCacheAfterRollbackCommand : IAfterRollbackCommand {
			private const int _priority = 0;

			public int Priority {
				get { return _priority; }
			}

			public string Dump() {
				return "SeverLockingPollingCacheAfterRollbackCommand";
			}

			public void Execute() {
				using(ServiceLocator.ServiceProvider.GetRequiredService<ISessionScopeProvider>().CreateReadOnlySessionScope()) {
					ServerLockingPollingCache.Instance.ResetCache();
				}
			}

			public bool Overrides(IAfterTransactionCommand other) {
				return (other is SeverLockingPollingCacheAfterRollbackCommand);
			}
		}
	}
}
