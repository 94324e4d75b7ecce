/*
 * Holds the individual jobs that MaintennanceWorker's timers call: converting clear-text
 * passwords, checking licenses, sending queued notifications, reloading plugins and importing
 * update packages. The data jobs run once per customer database through
 * MultiCustomerDatabaseIterator. Each runs in a ReadWriteSessionScope that is committed once,
 * after every row of that database has been handled. The update-package job works on files instead
 * and uses a lock file per package to mark it as in progress.
 */
using System;
using System.Linq;
using log4net;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Threading;

using aqua.Dto;
using aqua.DataAccess;
using aqua.DataAccess.NHibernateSupport;
using aqua.BusinessLogic.ServerSide.Objects.Security;
using aqua.BusinessLogic.ServerSide.Util;
using aqua.BusinessLogic.ServerSide.Objects.Configuration.Update;
using aqua.BusinessLogic.ServerSide.Notification;
using aqua.Configuration.Update;
using aqua.DataAccess.Util;

namespace aqua.BusinessLogic.ServerSide {
	/// <summary>
	/// The ServerMaintenaneManager provides functionality to the MaintenanceWorker. 
	/// The MaintenanceWorker is responsible for periodically performing a set of tasks. 
	/// </summary>
	public class ServerMaintenanceManager {
		private static readonly ILog _Log;

		static ServerMaintenanceManager() {
			_Log = LogManager.GetLogger(typeof(ServerMaintenanceManager));
		}

		/// <summary>
		/// Encrypt passwords in db, which are still marked as ClearText.
		/// </summary>
		internal static void EncryptUserPasswords() {
			MultiCustomerDatabaseIterator.ExecuteForAllCustomerDatabases(true, delegate {
				using (ReadWriteSessionScope scope = new ReadWriteSessionScope()) {
					IList<UserPassword> clearTextPasswords = UserDataManager.GetClearTextPasswords();
					foreach (UserPassword password in clearTextPasswords) {
						string s1 = password.Password;
						UnicodeEncoding um = new UnicodeEncoding();
						byte[] ba = um.GetBytes(s1);//unicode is needed for DB
						// The UTF-16 bytes are copied to offset 10 of a buffer that is 10 bytes
						// longer, so the first 10 bytes stay zero. For example, "ab" gives 4 bytes
						// and a 14-byte buffer.
						byte[] ba1 = new byte[ba.Length + 10];
						ba.CopyTo(ba1, 10);
						password.Password = aquaCrypto.getDbCredentialFormat(ba1, password.Id);
						// Clearing the flag keeps the row from being returned by
						// GetClearTextPasswords on the next pass.
						password.ClearTextPassword = false;
						scope.SaveOrUpdate(password);
					}
					scope.Commit();
				}
			});
		}

		internal static void MaintainLicenses() {
			ServerLicenseManager.CheckLicences(false);
		}

		internal static void SendWaitingNotifications(INotifier emailNotifier) {
			// One connection serves all customer databases. It is opened before the iteration and
			// closed after it.
			emailNotifier.Connect();

			MultiCustomerDatabaseIterator.ExecuteForAllCustomerDatabases(false, delegate {
				using (ReadWriteSessionScope scope = new ReadWriteSessionScope()) {
					IList<aqua.Dto.Notification.Notification> notifications = NotificationDataManager.GetWaitingNotifications();
					foreach (aqua.Dto.Notification.Notification notification in notifications) {
						if (emailNotifier.Notify(notification)) {
							scope.Session.Delete(notification);
						} else {
							notification.RetryCount++;
							// The delay grows tenfold with each failure: RetryCount 1 moves
							// ValidFrom 10 s ahead, 2 moves it 100 s ahead and 3 moves it 1000 s
							// ahead.
							notification.ValidFrom = DateTime.Now.AddSeconds(Math.Pow(10, notification.RetryCount));
							string message = string.Format("Processing of notification {0} failed (number of attempts: {1}). Next planned retry: {2}", notification.Id, notification.RetryCount, notification.ValidFrom);
							_Log.Warn(message);
							scope.SaveOrUpdate(notification);
						}
					}
					// Deletes and retry updates for this database are written together by this
					// single commit.
					scope.Commit();
				}
			});

			emailNotifier.CloseConnection();
		}

		internal static void MaintainServerReportPlugins() {
			ServerReportManager.LoadServerSideReportPlugins();
		}

		internal static void MaintainCustomizationPlugins() {
			ServerProjectTemplateManager.LoadCustomizationPlugins();
		}

		internal static void MaintainUpdatePackages() {
			string[] packages = Directory.GetFiles(FileHelper.UpdateDir, "*.up");
			foreach (string package in packages) {
				try {
					// An existing lock file makes this pass skip the package. Otherwise the lock
					// is created and its stream is closed at once, so only the marker file
					// remains.
					if (!File.Exists(package + ".lock")) {
						File.Create(package + ".lock").Close();
						bool retVal = false;
						ProjectConfigElementFile configFile = null;
						try {
							UpdatePackageFile updatePackage = UpdatePackageFile.ReadXml(package);

							if (updatePackage is ProjectConfigElementFile) {
								configFile = (ProjectConfigElementFile)updatePackage;
								retVal = ServerConfigManager.ImportProjectConfigElement(configFile);
							}
						}
						finally {
							// Success archives the package as <timestamp>.<name>.pup and deletes
							// the original and its lock; anything else, including a
							// non-ProjectConfigElementFile package or an exception, renames it to
							// .fup and deletes its lock file.
							if (retVal && configFile != null) {
								int dotFilenameIndex = package.LastIndexOf('.');
								int slashIndex = package.LastIndexOf(Path.DirectorySeparatorChar) + 1;
								string fileName = package.Substring(slashIndex, (dotFilenameIndex - slashIndex));
								string filePath = package.Substring(0, slashIndex);
								string newPackage = null;
								// The timestamp has one-second resolution. When the archive name
								// already exists, the loop waits a second and builds a new name.
								while (newPackage == null || File.Exists(newPackage)) {
									if (newPackage != null)
										Thread.Sleep(1000);
									newPackage = filePath + string.Format("{0:yyyyMMddHHmmss}.", System.DateTime.Now) + fileName + ".pup";
								}
								_Log.Info("Processed update from file" + package);
								configFile.WriteXml(newPackage);
								File.Delete(package);
								File.Delete(package + ".lock");
							} else {
								// For example, Updates\abc.up is renamed to Updates\abc.fup. If
								// the move throws, the outer catch logs the error and the lock
								// file remains, so later passes skip the package.
								String failPackage = package.Substring(0, package.LastIndexOf('.')) + ".fup";
								_Log.Error("Failed update from file" + package);
								File.Move(package, failPackage);
								File.Delete(package + ".lock");
							}
						}
					}
				}
				catch (Exception ex) {
					// Errors are caught per package, so one failing package does not stop the loop
					// over the others.
					_Log.Error("Error processing " + package, ex);
				}
			}
		}
	}
}
