/*
 * Runs the server's background jobs on System.Threading timers. StartMaintennance reads periods
 * and chunk sizes from appSettings, falling back to defaults, and starts one timer per job;
 * StopMaintenance disposes the timers, waits for running jobs to finish and then stops the sync
 * modules. Each callback guards itself with its own volatile busy flag, so a tick that arrives
 * while the previous run of the same job is still going returns at once instead of overlapping.
 * Most jobs run once per customer database through MultiCustomerDatabaseIterator, and each
 * callback logs exceptions from its job instead of letting them reach the timer thread.
 */
using System;
using log4net;
using System.Configuration;
using System.Threading;
using System.Collections.Generic;

using aqua.BusinessLogic.ServerSide.Notification;
using aqua.DataAccess.Util;

namespace aqua.BusinessLogic.ServerSide {
	public class MaintennanceWorker {
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(MaintennanceWorker));
		
		#region gui support
		private static log4net.ILog _Log = log4net.LogManager.GetLogger(typeof(MaintennanceWorker));

		#endregion

		private static System.Threading.Timer _Timer;
		/// <summary>
		/// Busy flag for PeriodicalMaintennance. It is set on entry and cleared in the callback's
		/// finally, and StopMaintenance polls it; volatile makes each write visible to the other
		/// threads.
		/// </summary>
		private static volatile bool _StillWorking;

		private static System.Threading.Timer _NotificationTimer;
		private static volatile bool _NotificationStillWorking;

		private static System.Threading.Timer _CopyWorkerTimer;
		private static volatile bool _CopyWorkerStillWorking;

		private static System.Threading.Timer _InteractiveJobsCopyWorkerTimer;
		private static volatile bool _InteractiveJobsCopyWorkerStillWorking;

		private static System.Threading.Timer _SyncManagerWorkerTimer;
		private static volatile bool _SyncManagerWorkerStillWorking;

		private static System.Threading.Timer _DBCleanupWorkerTimer;
		private static volatile bool _DBCleanupWorkerStillWorking;

		/// <summary>
		/// Periods are in milliseconds and go straight to the Timer constructor as both due time
		/// and period.
		/// </summary>
		private static int _MaintennancePeriod;
		private static int _NotificationPeriod;
		private static int _CopyWorkerPeriod;
		/// <summary>
		/// Both chunk sizes are passed to ServerCopyJobManager.ExecuteCopyJobs by both copy
		/// workers.
		/// </summary>
		private static int _CopyWorkerChunk;
		private static int _InteractiveJobsCopyWorkerPeriod;
		private static int _InteractiveJobsCopyWorkerChunk;
		private static int _SyncManagerWorkerPeriod;
		private static int _DBCleanupWorkerPeriod;

		private static EmailNotifier _EmailNotifier;

		public static void StartMaintennance() {
			string maintennancePeriodString = ConfigurationManager.AppSettings["MaintenancePeriod"];
			// A missing key or a non-integer value falls back to the default. TryParse leaves 0 in
			// the field on failure, and the fallback then overwrites it. A parsed value is used as
			// is, so "0" or a negative number reaches the Timer constructor unchanged.
			if ((maintennancePeriodString == null) || (!Int32.TryParse(maintennancePeriodString, out _MaintennancePeriod))) {
				_MaintennancePeriod = 60000; //1 minute
			}

			string notificationPeriodString = ConfigurationManager.AppSettings["NotificationPeriod"];
			if ((notificationPeriodString == null) || (!Int32.TryParse(notificationPeriodString, out _NotificationPeriod))) {
				_NotificationPeriod = 3000; //3 seconds
			}

			string copyWorkerPeriodString = ConfigurationManager.AppSettings["CopyWorkerPeriod"];
			if ((copyWorkerPeriodString == null) || (!Int32.TryParse(copyWorkerPeriodString, out _CopyWorkerPeriod))) {
				_CopyWorkerPeriod = 120000; //2 minutes
			}

			string copyWorkerChunkString = ConfigurationManager.AppSettings["CopyWorkerChunkSize"];
			if ((copyWorkerChunkString == null) || (!Int32.TryParse(copyWorkerChunkString, out _CopyWorkerChunk))) {
				_CopyWorkerChunk = 500;
			}

			string interactiveJobsCopyWorkerPeriodString = ConfigurationManager.AppSettings["InteractiveJobsCopyWorkerPeriod"];
			if ((interactiveJobsCopyWorkerPeriodString == null) || (!Int32.TryParse(interactiveJobsCopyWorkerPeriodString, out _InteractiveJobsCopyWorkerPeriod))) {
				_InteractiveJobsCopyWorkerPeriod = 5000; //5 seconds
			}

			string interactiveJobsCopyWorkerChunkString = ConfigurationManager.AppSettings["InteractiveJobsCopyWorkerChunkSize"];
			if ((interactiveJobsCopyWorkerChunkString == null) || (!Int32.TryParse(interactiveJobsCopyWorkerChunkString, out _InteractiveJobsCopyWorkerChunk))) {
				_InteractiveJobsCopyWorkerChunk = 20;
			}

			string syncManagerWorkerPeriodString = ConfigurationManager.AppSettings["SyncMaintenancePeriod"];
			if ((syncManagerWorkerPeriodString == null) || (!Int32.TryParse(syncManagerWorkerPeriodString, out _SyncManagerWorkerPeriod))) {
				_SyncManagerWorkerPeriod = 60000; //1 minute
			}


			//Start maintenance
			TimerCallback tcb = new TimerCallback(PeriodicalMaintennance);
			// With the default of 60000, the timer first fires after about 60 s and then every 60
			// s.
			_Timer = new System.Threading.Timer(tcb, null, _MaintennancePeriod, _MaintennancePeriod);
			_StillWorking = false;
			// This direct call runs one pass synchronously on the caller's thread, so
			// StartMaintennance returns only after it. The flag is cleared first because a true
			// flag would make this call skip its work.
			PeriodicalMaintennance(null);

			//Start notification
			if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["NotificationEmailSmtpHost"])) {
				// Settings that are absent go in as null values and are handed to
				// EmailNotifier.Configure as they are.
				Dictionary<String, String> config = new Dictionary<String, String>();
				config.Add("email_smtphost", ConfigurationManager.AppSettings["NotificationEmailSmtpHost"]);
				config.Add("email_smtpport", ConfigurationManager.AppSettings["NotificationEmailSmtpPort"]);
				config.Add("email_smtpusername", ConfigurationManager.AppSettings["NotificationEmailSmtpUserName"]);
				config.Add("email_smtppassword", ConfigurationManager.AppSettings["NotificationEmailSmtpPassword"]);
				config.Add("email_smtpenablessl", ConfigurationManager.AppSettings["NotificationEmailSmtpEnableSSL"]);
				config.Add("email_smtpretries", ConfigurationManager.AppSettings["NotificationEmailSmtpRetries"]);
				config.Add("email_fromaddress", ConfigurationManager.AppSettings["NotificationEmailFrom"]);
				config.Add("email_timeout", ConfigurationManager.AppSettings["NotificationEmailTimeout"]);
				if (ConfigurationManager.AppSettings["NotificationEmailSmtpHost"]!= null) {
					_EmailNotifier = new EmailNotifier();
					_EmailNotifier.Configure(config);
				}
				TimerCallback notificationTcb = new TimerCallback(PeriodicalNotification);
				_NotificationTimer = new System.Threading.Timer(notificationTcb, null, _NotificationPeriod, _NotificationPeriod);
				_NotificationStillWorking = false;
			} else {
				_Log.Warn("No notification SMTP server provided, will not send notification emails");
				_NotificationStillWorking = false;
			}

			//Start Database Cleanup Worker
			if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["DBCleanupWorkerModules"])) {
				string dbCleanupWorkerPeriodString = ConfigurationManager.AppSettings["DBCleanupWorkerPeriod"];
				if ((dbCleanupWorkerPeriodString == null) || (!Int32.TryParse(dbCleanupWorkerPeriodString, out _DBCleanupWorkerPeriod))) {
					_DBCleanupWorkerPeriod = 120000; //2 minutes
				}

				//Setup database cleanup manager.
				ServerDatabaseCleanupManager.SetupDatabaseCleanupManager();

				TimerCallback dbCleanupWorkerTcb = new TimerCallback(DBCleanupWorker);
				_DBCleanupWorkerTimer = new System.Threading.Timer(dbCleanupWorkerTcb, null, 0, _DBCleanupWorkerPeriod);
				_DBCleanupWorkerStillWorking = false;
			}

			//Start CopyJobManager
			TimerCallback copyWorkerTcb = new TimerCallback(CopyWorker);
			// Both copy timers first fire after one full period: 120000 ms and 5000 ms by default.
			_CopyWorkerTimer = new System.Threading.Timer(copyWorkerTcb, null, _CopyWorkerPeriod, _CopyWorkerPeriod);
			_CopyWorkerStillWorking = false;

			//Start CopyJobManager for interactive jobs
			TimerCallback interactiveJobsCopyWorkerTcb = new TimerCallback(InteractiveJobsCopyWorker);
			_InteractiveJobsCopyWorkerTimer = new System.Threading.Timer(interactiveJobsCopyWorkerTcb, null, _InteractiveJobsCopyWorkerPeriod, _InteractiveJobsCopyWorkerPeriod);
			_InteractiveJobsCopyWorkerStillWorking = false;

			//Start SyncManager
			TimerCallback syncManagerWorkerTcb = new TimerCallback(SyncManagerWorker);
			// A due time of 0 starts sync maintenance at once on a pool thread, alongside the rest
			// of this method.
			_SyncManagerWorkerTimer = new System.Threading.Timer(syncManagerWorkerTcb, null, 0, _SyncManagerWorkerPeriod);
			_CopyWorkerStillWorking = false;
		}
		/// <summary>
		/// Disposing a Timer stops further ticks but does not wait for a callback that is already
		/// running. This method therefore waits on the busy flags before stopping the sync modules,
		/// so StopSyncWorkers does not overlap a SyncManagerWorker pass.
		/// </summary>
		public static void StopMaintenance() {
			log.Info("- Stopping maintenance threads");
            aqua.Utils.DisposeUtil.SafeDispose(_Timer);
            aqua.Utils.DisposeUtil.SafeDispose(_NotificationTimer);
            aqua.Utils.DisposeUtil.SafeDispose(_CopyWorkerTimer);
            aqua.Utils.DisposeUtil.SafeDispose(_SyncManagerWorkerTimer);
            aqua.Utils.DisposeUtil.SafeDispose(_InteractiveJobsCopyWorkerTimer);
            aqua.Utils.DisposeUtil.SafeDispose(_DBCleanupWorkerTimer);
			// The loop polls every 100 ms until no job reports itself busy. Flags of timers that
			// were never created keep their default of false, so they never hold the loop.
			while (_StillWorking || _NotificationStillWorking || _CopyWorkerStillWorking || _SyncManagerWorkerStillWorking || _InteractiveJobsCopyWorkerStillWorking || _DBCleanupWorkerStillWorking) {
				Thread.Sleep(100);
			}

			StopSyncWorkers();

			log.Info("- Maintenance threads stopped");
		}

		private static void PeriodicalMaintennance(object obj) {
			// The collection runs on every tick, including a tick that is skipped because the
			// previous pass is still busy.
			GC.Collect();
			GC.WaitForPendingFinalizers();

			if (!_StillWorking) {
				_StillWorking = true;
				try {
					try {
						// All three locking managers get the same reference time: 10 minutes
						// before now.
						DateTime refDate = DateTime.Now.Subtract(new TimeSpan(0, 10, 0));
						// The steps run in this order inside one try. An exception from any step
						// skips the remaining steps for this pass, and the next tick starts again
						// from MaintainLicenses.
						ServerMaintenanceManager.MaintainLicenses();
						new BaseObjectLockingManager().MaintainSessionLocks(refDate);
						new ProjectPlanLockingManager().MaintainSessionLocks(refDate);
						new ReportDefinitionLockingManager().MaintainSessionLocks(refDate);
						ServerMaintenanceManager.EncryptUserPasswords();
						ServerExternalProjectManager.MaintenanceExternalProjectConnectors();
						ServerMaintenanceManager.MaintainUpdatePackages();
						ServerMaintenanceManager.MaintainServerReportPlugins();
						ServerMaintenanceManager.MaintainCustomizationPlugins();
						ServerUserManager.RemoveOutdatedSessions();
						aqua.DataAccess.Caching.AgentStatusManager.Instance.DumpStatusToLog();
						SingleSignOnContextCache.Instance.DoMaintenance();
					}
					catch (Exception ex) {
						log.Error("Exception during maintenance!");
						log.Error(ex.Message, ex);
					}
				}
				finally {
					_StillWorking = false;
				}
			}
		}

		private static void PeriodicalNotification(object obj) {
			if (!_NotificationStillWorking) {
				_NotificationStillWorking = true;
				try {
					try {
						// Sending is skipped when no notifier was built.
						if (_EmailNotifier != null) {
							ServerMaintenanceManager.SendWaitingNotifications(_EmailNotifier);
						}
					} catch (Exception ex) {
						log.Error("Exception during NotificationSending!");
						log.Error(ex.Message, ex);
					}
				}
				finally {
					_NotificationStillWorking = false;
				}
			}
		}

		private static void CopyWorker(object obj) {
			if (!_CopyWorkerStillWorking) {
				_CopyWorkerStillWorking = true;
				try {
					try {
						// The catch sits outside the iterator, so an exception in one customer
						// database also ends the pass for the databases not yet visited.
						MultiCustomerDatabaseIterator.ExecuteForAllCustomerDatabases(false, delegate {
							// The last argument is false here; InteractiveJobsCopyWorker makes the
							// same call with true.
							ServerCopyJobManager.ExecuteCopyJobs(_CopyWorkerChunk, _InteractiveJobsCopyWorkerChunk, false);
						});
					}
					catch (Exception ex) {
						log.Error("Exception during execution of CopyWorker!");
						log.Error(ex.Message, ex);
					}
				}
				finally {
					_CopyWorkerStillWorking = false;
				}
			}
		}

		private static void InteractiveJobsCopyWorker(object obj) {
			if (!_InteractiveJobsCopyWorkerStillWorking) {
				_InteractiveJobsCopyWorkerStillWorking = true;
				try {
					try {
						// This worker has the same structure as CopyWorker, but runs on its own
						// timer and flag and passes true as the last argument.
						MultiCustomerDatabaseIterator.ExecuteForAllCustomerDatabases(false, delegate {
							ServerCopyJobManager.ExecuteCopyJobs(_CopyWorkerChunk, _InteractiveJobsCopyWorkerChunk, true);
						});
					}
					catch (Exception ex) {
						log.Error("Exception during execution of InteractiveJobsCopyWorker!");
						log.Error(ex.Message, ex);
					}
				}
				finally {
					_InteractiveJobsCopyWorkerStillWorking = false;
				}
			}
		}

		/// <summary>
		/// The busy flag is cleared only after the pass over all customer databases has ended.
		/// </summary>
		private static void SyncManagerWorker(object obj) {
			if (!_SyncManagerWorkerStillWorking) {
				_SyncManagerWorkerStillWorking = true;
				try {
					// The catch inside the delegate logs a failure in one database and lets the
					// iterator move on to the next one. The outer catch handles errors from the
					// iterator itself.
					MultiCustomerDatabaseIterator.ExecuteForAllCustomerDatabases(false, delegate {
						try {
							ServerSyncManager.Instance.MaintainSyncModules();
						}
						catch (Exception ex) {
							log.Error("Exception during Sync Management!");
							log.Error(ex.Message, ex);
						}
					});
				}
				catch (Exception ex) {
					log.Error("Exception during Sync Management!");
					log.Error(ex.Message, ex);
				}
				finally {
					_SyncManagerWorkerStillWorking = false;
				}
			}
		}

		/// <summary>
		/// As in SyncManagerWorker, the flag is reset after the whole pass over all customer
		/// databases.
		/// </summary>
		private static void DBCleanupWorker(object obj) {
			if (!_DBCleanupWorkerStillWorking) {
				_DBCleanupWorkerStillWorking = true;
				try {
					// Per-database errors are caught inside the delegate, so a cleanup failure in
					// one database does not stop the others.
					MultiCustomerDatabaseIterator.ExecuteForAllCustomerDatabases(false, delegate {
						try {
							ServerDatabaseCleanupManager.PerformDatabaseCleanup();
						}
						catch (Exception ex) {
							log.Error("Exception during Database cleanup!");
							log.Error(ex.Message, ex);
						}
					});
				}
				catch (Exception ex) {
					log.Error("Exception during Database cleanup!");
					log.Error(ex.Message, ex);
				}
				finally {
					_DBCleanupWorkerStillWorking = false;
				}
			}
		}

		/// <summary>
		/// Stops the synchronization workers for all customers.
		/// </summary>
		private static void StopSyncWorkers()
		{
			log.Info("Stopping sync modules.");

			// The iterator visits every customer database; a failure in one is logged and the rest
			// are still stopped. The finally clears the sync busy flag after each database.
			MultiCustomerDatabaseIterator.ExecuteForAllCustomerDatabases(false, delegate
			{
				try
				{
					ServerSyncManager.Instance.StopAllSyncs();
				}
				catch (Exception ex)
				{
					log.Error("Exception during Stopping of sync modules!");
					log.Error(ex.Message, ex);
				}
				finally
				{
					_SyncManagerWorkerStillWorking = false;
				}
			});
		}
	}
}
