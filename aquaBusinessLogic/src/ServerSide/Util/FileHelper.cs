/*
 * Works out the server's local base directory once, in the static constructor, and exposes paths
 * under it for licenses, logs, updates and the two plugin kinds. The license, log and update
 * directories are created if they are missing; the plugin directories are only named. Any first
 * use of FileHelper therefore reads appSettings and may create directories.
 * SetupDynamicLog4NetConfiguration then loads log4net from aquaLog.config in that base directory.
 */
using System;
using System.IO;
using System.Configuration;


using log4net;
using log4net.Config;

namespace aqua.BusinessLogic.ServerSide.Util {
	public class FileHelper {
		public static string LocalServerDir {
			get {
				return _AquaLocalBaseDir;
			}
		}

		public const string LICENSES_SUBDIR = "Licenses";
		public const string REPORTPLUGINS_SUBDIR = "ReportPlugins";
		public const string CUSTOMIZAITONPLUGINS_SUBDIR = "CustomizationPlugins";
		public const string LOGS_SUBDIR = "logs";
		public const string UPDATE_SUBDIR = "Updates";

		private static Random _Rand = new Random();
		private static string _AquaLocalBaseDir;
		private static string _LicenseDir;
		private static string _LogDir;
		private static string _UpdateDir;
		private static string _ReportPluginsDir;
		private static string _CustomizationPluginsDir;

		static FileHelper() {
			InitializeServerDirectories();
		}

		private static void InitializeServerDirectories() {
			//environment variable is not reliable for x86 to x64 switches...better get rid of xml files
			_AquaLocalBaseDir = ConfigurationManager.AppSettings["LocalServerBaseDir"];

			if (_AquaLocalBaseDir != null) {
				// For example, "D:\aqua" and ServerIdentity "srv1" give "D:\aqua\srv1\". A missing
				// ServerIdentity concatenates as empty, giving "D:\aqua\\". The subdirectory paths
				// below add one more separator on top of this.
				_AquaLocalBaseDir += Path.DirectorySeparatorChar + ConfigurationManager.AppSettings["ServerIdentity"] + Path.DirectorySeparatorChar;
			} else {
				//fallback to the directory of the running executable
				_AquaLocalBaseDir = System.IO.Path.GetDirectoryName(
					System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
			}

			_LicenseDir = _AquaLocalBaseDir + Path.DirectorySeparatorChar + LICENSES_SUBDIR;

			// Create License dir if it doesn't exist.
			if (!Directory.Exists(_LicenseDir)) {
				Directory.CreateDirectory(_LicenseDir);
			}

			_LogDir = _AquaLocalBaseDir + Path.DirectorySeparatorChar + LOGS_SUBDIR;
			// Create log dir if it doesn't exist.
			if (!Directory.Exists(_LogDir)) {
				Directory.CreateDirectory(_LogDir);
			}

			_UpdateDir = _AquaLocalBaseDir + Path.DirectorySeparatorChar + UPDATE_SUBDIR;
			// Create update dir if it doesn't exist.
			if (!Directory.Exists(_UpdateDir)) {
				Directory.CreateDirectory(_UpdateDir);
			}

			// The two plugin paths are only built here; no directory is created for them.
			_ReportPluginsDir = _AquaLocalBaseDir + Path.DirectorySeparatorChar + REPORTPLUGINS_SUBDIR;
			_CustomizationPluginsDir = _AquaLocalBaseDir + Path.DirectorySeparatorChar + CUSTOMIZAITONPLUGINS_SUBDIR;
		}

		public static string LicenseDir {
			get { return _LicenseDir; }
		}

		public static string LogDir {
			get { return _LogDir; }
		}

		public static string UpdateDir {
			get { return _UpdateDir; }
		}

		public static string ReportPluginsDir {
			get { return _ReportPluginsDir; }
		}

		public static string CustomizationPluginsDir {
			get { return _CustomizationPluginsDir; }
		}

		public static void SetupDynamicLog4NetConfiguration() {
			// The variable is set for this process only, and before the config file is read.
			System.Environment.SetEnvironmentVariable("AQUA_BASE_DIR", _AquaLocalBaseDir, System.EnvironmentVariableTarget.Process);

			string configPath = _AquaLocalBaseDir + Path.DirectorySeparatorChar + "aquaLog.config";
			string strInfo = string.Format("Configuring log4net with configuration file: {0}.", configPath);
			System.Diagnostics.Debug.WriteLine(strInfo);

			try {
				XmlConfigurator.Configure(new FileInfo(configPath));
			}
			catch (Exception ex) {
				string exception = string.Format("Exception occurred when trying to set up log4net logging: {0}", ex.ToString());
				System.Diagnostics.Debug.WriteLine(exception);
			}
		}
	}
}
