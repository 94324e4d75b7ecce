using System;
using System.Collections.Generic;
using System.Threading;
using aqua.DataAccess;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess.Util;
using aqua.Dto.DataSynchronization;
using aqua.Dto.RightsManagement;
using aqua.Exceptions;
using aqua.Utils.DataSynchronization;
using aqua.Utils.DataSynchronization.Configuration;
using log4net;
using aqua.DataAccess.Caching;

namespace aqua.BusinessLogic.DataSynchronization
{
	/// <summary>
	/// Worker that can be created and asked to start synchronization process. The worker
	/// runs in a separate thread.
	/// </summary>
	internal class SynchronizationWorker
	{
		private ISynchronizationModule _Module;
        private Thread _Thread;
        private SynchronizationModuleConfiguration _Configuration;
        private SynchronizationModuleState _State;
        private int _LocalCustomerId;

        /// <summary>
        /// Starts the synchronization process. The whole process will be executed in separate thread.
        /// </summary>
        public void Start()
		{
            // A new thread is created on each call. Calling Start twice without Stop leaves the
            // first thread running with no handle kept.
            _Thread = new Thread( Run );
            _ContinueRunning = true;
			_Thread.Start();
		}


        /// <summary>
        /// Requests the synchronization process to stop. If the synchronization process is
        /// not active, the method returns immediately. Otherwise it waits for the process
        /// to complete.
        /// </summary>
        public void Stop()
        {
            _Log.Info( "- Stopping synchronization worker" );
            _ContinueRunning = false;
            // Blocks until the current sleep ends, which can take up to SynchronizationFrequency
            // seconds.
            _Thread.Join();
            _Log.Info( "- Stopping synchronization worker" );
        }

      public bool Active
        {
            get { return _ContinueRunning; }
        }

		/// <summary>
		/// Runs the execution within the current thread.
		/// </summary>
        public void Run()
        {
            if( _State == null )
            {
                _State = new SynchronizationModuleState();
                _State.SynchronizationModuleName = _Configuration.Name;
            }
            // Start sets the flag before the worker thread begins; a direct call sets it here.
            if( Thread.CurrentThread != _Thread )
            {
                _ContinueRunning = true;
            }

            while( _ContinueRunning )
            {
                try
                {
                    // All synchronization runs against the database of the configured local
                    // customer.
                    MultiCustomerDatabaseIterator.ExecuteForGivenCustomerDatabase(
                        _LocalCustomerId,
                        delegate ()
                        {
                            Synchronize();
                        } );
                    // The same delay applies after success and after failure, so a persistent
                    // error is logged once per interval.
                    Thread.Sleep( new TimeSpan( 0, 0, _Configuration.SynchronizationFrequency ) );
                }
                catch( Exception _ex )
                {
                    _Log.Error( "Synchronization error", _ex );
                    Thread.Sleep( new TimeSpan( 0, 0, _Configuration.SynchronizationFrequency ) );
                }
            }
        }

		// ask module to create items, call push and pull methods
        public void Synchronize()
        {
            List<aqua.Dto.Notification.Notification> _errorNotifications = new List<aqua.Dto.Notification.Notification>();

            // init philosophy: throw exception when fail, return from here only when everything is ok
            try
            {
                using( new ReadOnlySessionScope() )
                {
                    // State is reloaded from the database on every cycle, so markers persisted by
                    // the previous cycle are used rather than in-memory ones.
                    _State = SynchronizationDataManager.GetModuleConfig( _Configuration.Name );
                }
                if( _State == null )
                {
                    _State = new SynchronizationModuleState();
                    _State.SynchronizationModuleName = _Configuration.Name;
                }
                using( new ReadOnlySessionScope() )
                {
                    _Module.Prepare( _errorNotifications );
                }

                // get changes and pull for remote side
                // do this before push - we might change the destiantion folder and the old folder need to be considered
                // possibly modified or moved by the item present on remote
                PullRemoteItems();
                // The remote marker advanced by the pull is saved before pushing, so a failure in
                // the push phase does not repeat the pull of the same range.
                using( ReadWriteSessionScope _scope = new ReadWriteSessionScope() )
                {
                    _scope.SaveOrUpdate( _State );
                    _scope.Commit();
                }

                // The push advances the local marker in memory only. It is persisted in the next
                // scope together with the notifications.
                PushLocalItems();

                // log errors & diagnosis
                using( ReadWriteSessionScope scope = new ReadWriteSessionScope() )
                {
                    scope.SaveOrUpdate( _State );
                    _errorNotifications.ForEach( errorNotification => scope.SaveOrUpdate( errorNotification ) );
                    scope.Commit();
                }

                // Failed items are retried only after both markers are stored. Items that failed
                // in this cycle are retried in the same run.
                ProcessFailedItems();
            }
            catch( Exception _ex )
            {
                _Log.Error( "Error during synchronization", _ex );
            }
        }

        /// <summary>
        /// Gets the synchronization module.
        /// </summary>
        /// <value>The module.</value>
        public ISynchronizationModule Module
        {
            get
            {
                return _Module;
            }
        }

        #region Private implementation and data structures


		/// <summary>
		/// Pushes local items.
		/// </summary>
		private void PushLocalItems()
		{
			// The marker from before this run is captured so that failed items record the point
			// from which they still need syncing.
			DateTime? _Marker = _State.LastSynchronizationLocalMarker;
			// find modified items in local side (if it is first run, at first take everything)
			IList<int> _LocalIds = FindChangedLocalItems();
			IList<int> _FailedSynchronizationItems = GetFailedSynchronizatonItemIds();

            foreach( int _Id in _LocalIds )
            {
                // if this item has previously failed synchronize it, synchronize it
                // after all other items only
                if( !_FailedSynchronizationItems.Contains( _Id ) )
                {

                    // if requested (by customized item transfer method), ensure the object is locked
                    // this will throw exception if the object cannot be locked
                    try
                    {
                        using( ReadWriteSessionScope _scope = new ReadWriteSessionScope() )
                        {
                            // The lock is committed in its own transaction so that a failing push
                            // rolls back only the push, not the lock.
                            _Module.AcquireItemLock( _Id );
                            _scope.Commit();
                        }
                        using( ReadWriteSessionScope _scope = new ReadWriteSessionScope() )
                        {
                            _Module.PushLocalItem( _Id, _Marker );
                            _scope.Commit();
                        }
                    }
                    catch( ObjectLockedException )
                    {
                        _Log.Warn( "Pushing local item " + _Id + " failed. Object was locked, so will retry" );
                        SaveForLaterSynchronization( _Id.ToString(), FailedSynchronizationDirection.Push, true, _Marker );
                    }
                    catch( Exception _ex )
                    {
                        _FailedSynchronizationsLog.Info( "Pushing local item " + _Id + " failed. Will write it to table of items waiting", _ex );
                        _Log.Warn( "Pushing local item " + _Id + " failed. Will write it to table of items waiting", _ex );
                        // if synchronization failed, note it for late synchronization
                        SaveForLaterSynchronization( _Id.ToString(), FailedSynchronizationDirection.Push, false, _Marker );
                    }

                    // unlock the object
                    try
                    {
                        // Release runs on every path, including after a failed or locked push.
                        // Errors are ignored so the loop continues.
                        using( ReadWriteSessionScope _scope = new ReadWriteSessionScope() )
                        {
                            _Module.ReleaseItemLock( _Id );
                            _scope.Commit();
                        }
                    }
                    catch( Exception )
                    {
                    }
                }
            }
		}


		/// <summary>
		/// Pulls remote items.
		/// </summary>
		private void PullRemoteItems()
		{
            // In this phase, it is necessary to break storing the changes into transactions 
			// since we need to break it up - if a change fails for one object, it should be reported and
			// the processing shouldn't stop.
            // We need to get changed items within the read-only transaction since we need to
            // iterate later, but we cannot read the results of previous transaction within
            // the same session - hence the two steps:  read query, read iterate.

            IList<IRemoteItemId> _RemoteIds;
            // The module advances the marker through ref. It is stored back even if some of the
            // returned items then fail.
            DateTime? _Marker = _State.LastSynchronizationRemoteMarker;
            using( new ReadOnlySessionScope() )
            {
                _RemoteIds = _Module.FindChangedRemoteItems( ref _Marker );
            }
            _State.LastSynchronizationRemoteMarker = _Marker;
			foreach( IRemoteItemId _Id in _RemoteIds )
            {

                try
                {
                    // One transaction per item, so one failing item does not roll back the others.
                    using( ReadWriteSessionScope _scope = new ReadWriteSessionScope() )
                    {
                        _Module.PullRemoteItem( _Id.GetId() );
                        _scope.Commit();
					}
				}
                catch( ObjectLockedException )
                {
                    _Log.Warn( "Pulling remote item " + _Id.GetId() + " failed. Object was locked, so will retry" );
                    SaveForLaterSynchronization( _Id.GetId(), FailedSynchronizationDirection.Pull, true, _Marker );
                }
				catch( Exception _ex )
				{
					_FailedSynchronizationsLog.Info( "Pulling remote item " + _Id.GetId() + " failed. Will write it to table of items waiting.", _ex );
					_Log.Warn( "Pulling remote item " + _Id.GetId() + " failed. Will write it to table of items waiting.", _ex );
					// if synchronization failed, note it for late synchronization
					SaveForLaterSynchronization( _Id.GetId(), FailedSynchronizationDirection.Pull, false, _Marker );
				}
			}
        }

        /// <summary>
        /// Finds the changed local items.
        /// </summary>
        /// <returns></returns>
        private IList<int> FindChangedLocalItems()
        {
            using( new ReadOnlySessionScope() )
            {
                // The time is taken before the query, so changes made while the query runs fall at
                // or after the new marker and are picked up next cycle.
                DateTime _Now = DateTime.Now;
                IList<int> _ChangedBaseObjects;
				if(_State.LastSynchronizationLocalMarker != null) {
					_ChangedBaseObjects = BaseObjectDataManager.GetChangedBaseObjectIds(_State.LastSynchronizationLocalMarker.Value, _Module.LocalProjectId, _Module.LocalFolderId, _Configuration.LocalObjectType);
				}
				else {
					// For those cases, we go back reasonably long info to the past so it is
					// unlikely we will miss anything.
					_ChangedBaseObjects = BaseObjectDataManager.GetChangedBaseObjectIds(new DateTime(1900, 1, 1), _Module.LocalProjectId, _Module.LocalFolderId, _Configuration.LocalObjectType);
				}
				_State.LastSynchronizationLocalMarker = _Now;
                return _ChangedBaseObjects;
            }
		}

		/// <summary>
		/// Gets the Bug ids from previously failed synchronizations; those will be synchronized
		/// in a second step.
		/// </summary>
		/// <returns></returns>
		private IList<int> GetFailedSynchronizatonItemIds()
		{
			// Only push items still marked for retry are excluded from the regular push.
			// Non-numeric ids are skipped.
			using( new ReadOnlySessionScope() )
			{
				IList<string> _FailedSynchronizationIds;
				// get ids of BaseObjects that failed synchronization BEFORE and will be retried; these
				// need to be synchronized again
				_FailedSynchronizationIds = SynchronizationDataManager.GetFailedSynchronizatonBaseObjectIds(
					true, FailedSynchronizationDirection.Push );

				List<int> _Ids = new List<int>( _FailedSynchronizationIds.Count );
				foreach( string _Str in _FailedSynchronizationIds )
				{
					// parse integer value, we know the keys are int
					int _Id;
					if( Int32.TryParse( _Str, out _Id ) )
					{
						_Ids.Add( _Id );
					}
				}
				return _Ids;
			}
		}


		/// <summary>
		/// Processes the items that previously failed at synchronization.
		/// These items occur when synchronization (for example from aqua to remote,
		/// so push)
		/// </summary>
		private void ProcessFailedItems()
		{
			// find all items scheduled for late synchronization and process them
			// within the synchronization session

			IList<FailedSynchronizationItem> _FailedSynchronizatonItems;
			using( new ReadOnlySessionScope() )
			{
				// This loads every failed item for the module, including ones with Retry already
				// false.
				_FailedSynchronizatonItems = SynchronizationDataManager.GetFailedSynchronizationItems( _Configuration.Name );
			}
			foreach( FailedSynchronizationItem _Item in _FailedSynchronizatonItems )
			{
				try
				{
                    // depends on direction, we need to syncrhonize it in the right way
                    if( _Item.Direction == FailedSynchronizationDirection.Pull )
                    {
                        using( ReadWriteSessionScope _scope = new ReadWriteSessionScope() )
                        {
                            _Module.PullRemoteItem( _Item.ObjectId );
							// The item record is deleted in the same transaction as the sync, so
							// it stays queued if the sync fails.
							_scope.Session.Delete( _Item );
							_scope.Commit();
                        }
                    }
                    else
                    {
                        using( ReadWriteSessionScope _scope = new ReadWriteSessionScope() )
                        {
                            // Push items store their id as a string and it must parse as an int. A
                            // parse failure falls into the generic handler and disables retry.
                            _Module.AcquireItemLock( Int32.Parse( _Item.ObjectId ) );
                            _scope.Commit();
                        }
                        try
                        {
                            using( ReadWriteSessionScope _scope = new ReadWriteSessionScope() )
                            {
                                _Module.PushLocalItem( Int32.Parse( _Item.ObjectId ), _Item.SynchronizationMarker );
                                _scope.Session.Delete( _Item );
                                _scope.Commit();
                            }
                        }
                        finally
                        {
                            try
                            {
                                using( ReadWriteSessionScope _scope = new ReadWriteSessionScope() )
                                {
                                    _Module.ReleaseItemLock( Int32.Parse( _Item.ObjectId ) );
                                    _scope.Commit();
                                }
                            }
                            catch( Exception )
                            {
                            }
                        }
                    }
				}
                catch( ObjectLockedException )
                {
                    // A locked object keeps its record and Retry flag, so it is attempted again
                    // next cycle.
                    _Log.Warn( "Pulling remote item " + _Item.ObjectId + " failed. Object was locked, so will retry next time" );
                }
				catch( Exception _ex )
				{
					// if error again while synchronizing, mark it as not active so we don't attempt synchronize
					// it later.
					// Any change to the ActiveSynchronizationItem must be done in separate session since the
					// session we are in may fail at any moment.
					// So we'll start new session, refetch the item and update it, so no implicit updates are caused
					// by item changed in this process (which would not get serialized).
                    _Log.Warn( "Cannot synchronize remote item " + _Item.ObjectId + ". Disabling retry", _ex );

					// A second failure of any other kind turns retry off. This is written in a
					// fresh session because the failed one may be unusable.
					using( ReadWriteSessionScope _scope = new ReadWriteSessionScope() )
					{
						_Item.Retry = false;
						_scope.SaveOrUpdate( _Item );
						_scope.Commit();
					}
				}
			}
		}

		/// <summary>
		/// Stores item for later synchronization in failed items set.
		/// </summary>
		/// <param name="_Id">Id of the object.</param>
		/// <param name="_Direction"></param>
		/// <param name="_Retry"></param>
		/// <param name="_SynchMarker">Time marker to use later on.</param>
		private void SaveForLaterSynchronization( string _Id, FailedSynchronizationDirection _Direction, bool _Retry, DateTime? _SynchMarker )
		{
			using( ReadWriteSessionScope _scope = new ReadWriteSessionScope() )
			{
                IList<FailedSynchronizationItem> _FailedItems = SynchronizationDataManager.GetActiveFailedSynchronizationItemsForObject(
                    _Configuration.Name, _Id, _Direction );
				FailedSynchronizationItem _Item;
				// This updates an existing active record for the same object and direction, so
				// repeated failures do not add rows.
				if( _FailedItems != null && _FailedItems.Count > 0 )
				{
					// there might be cases when we have multiple failed records for the same object - mark
                    // them all as retries as it is too complex (and risky) to keep track of the smallest synchronization
                    // marker so we are not details.
                    _Item = _FailedItems[ 0 ];
                    // find the item with the smallest marker in case we have a set of items; the marker should be 
                    // synchronized as the earliest because we don't know the changes because the marker,
                    // so we'd better synchronize everything
                    // Note: item without marker is technically impossible - it would seem we need to synchronize
                    // everything; anyway, it's a technically impossible scenario, we don't need to face it this way
                    foreach( FailedSynchronizationItem item in _FailedItems )
                    {
                        // A null marker already means "sync everything", so no other marker can be
                        // earlier.
                        if( _Item.SynchronizationMarker == null )
                        {
                            // try to speed up - we need to synchronize all, there is no point in iterating for any other
                            // timing marker
                            break;
                        }
                        if( item.SynchronizationMarker == null || item.SynchronizationMarker < _Item.SynchronizationMarker )
                        {
                            _Item = item;
                        }
                    }
                    _Item.Retry = _Retry;
                    if( _Item.SynchronizationMarker != null )
                    {
                        // The stored marker only ever moves earlier. Null replaces any date. For
                        // example, stored 10:00 and new 09:00 gives 09:00.
                        if( _SynchMarker == null || _SynchMarker < _Item.SynchronizationMarker )
                        {
                            _Item.SynchronizationMarker = _SynchMarker;
                        }
                    }
                    _scope.SaveOrUpdate( _Item );
                }
                else
				{
                    _Item = new FailedSynchronizationItem();
                    _Item.ObjectId = _Id;
                    _Item.Direction = _Direction;
                    _Item.Retry = _Retry;
                    _Item.SynchronizationModuleName = _Configuration.Name;
                    _Item.SynchronizationMarker = _SynchMarker;
                    _scope.SaveOrUpdate( _Item );
				}
                _scope.Commit();
			}
		}
        #endregion

        public bool Init( SynchronizationModuleConfiguration _config )
        {
            _ContinueRunning = false;
            _Configuration = _config;

            // Init fails without a thread if the customer name is unknown.
            Customer _localCustomer = CustomerCache.Singleton.GetCustomerByName( _config.LocalCustomer );
            if( _localCustomer == null )
            {
                _Log.Error( "Specified local customer " + _Configuration.LocalCustomer + " does not exist." );
                return false;
            }
            _LocalCustomerId = _localCustomer.Id;

            // try instantinating the module
            Type _ModuleType = Type.GetType( _config.Module );
            if( _ModuleType == null )
            {
                _Log.Error( "Cannot find module " + _config.Module + " for data synchronization. Please ensure the DLL is provided." );
                return false;
            }
            _Module = ( ISynchronizationModule ) _ModuleType.GetConstructor( new Type[ 0 ] ).Invoke( new object[ 0 ] );
            return MultiCustomerDatabaseIterator.ExecuteForGivenCustomerDatabase(
                _LocalCustomerId,
                delegate ()
                {
                    List<aqua.Dto.Notification.Notification> _errorNotifications = new List<aqua.Dto.Notification.Notification>();

                    using( new ReadOnlySessionScope() )
                    {
                        if( _Module.Init( _config, _errorNotifications ) == false )
                        {
                            return false;
                        }
                    }

                    // Called outside any session scope, after Init succeeded.
                    _Module.InitWithoutSession();

                    // Init errors are saved only when Init returns true. On false they are
                    // discarded.
                    BusinessLogic.ServerSide.ServerNotificationManager.SaveNotificationsNoSession( _errorNotifications );

                    return true;
                } );
        }

        private volatile bool _ContinueRunning = false;
        private static ILog _Log = LogManager.GetLogger( typeof( SynchronizationWorker ) );
        private static ILog _FailedSynchronizationsLog = LogManager.GetLogger("FailedSynchronizations");
    }
}
