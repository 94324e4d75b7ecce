/*
 * Builds the job scheduling intervals from app settings, each read as whole seconds.
 * MaintenanceInterval defaults to 60 seconds. The customer, license and license-file intervals
 * each fall back to the resolved MaintenanceInterval when their own key is missing or not an
 * integer.
 */
using System;
using System.Collections.Specialized;

namespace aqua.BusinessLogic.Jobs
{
	public class JobManagementConfig : IJobManagementConfig
	{
		private const string _maintenanceIntervalKey = "JobManagement__MaintenanceIntervalSeconds";
		private const string _customerMaintenanceIntervalKey = "JobManagement__CustomerMaintenanceIntervalSeconds";
		private const string _licenseMaintenanceIntervalKey = "JobManagement__LicenseMaintenanceIntervalSeconds";
		private const string _licenseFileMaintenanceIntervalKey = "JobManagement__LicenseFileMaintenanceIntervalSeconds";
		private static readonly TimeSpan _defaultMaintenanceInterval = TimeSpan.FromSeconds(60);

		public TimeSpan MaintenanceInterval { get; private set; }
		public TimeSpan CustomerMaintenanceInterval { get; private set; }
		public TimeSpan LicenseMaintenanceInterval { get; private set; }
		public TimeSpan LicenseFileMaintenanceInterval { get; private set; }

		public static JobManagementConfig ConfigureFromAppSettings(NameValueCollection appSettings)
		{
			var config = new JobManagementConfig();
			config.MaintenanceInterval = GetValueOrDefault(appSettings, _maintenanceIntervalKey, _defaultMaintenanceInterval);
			// MaintenanceInterval must be set first, because it serves as the default for this
			// interval and the two that follow.
			config.CustomerMaintenanceInterval = GetValueOrDefault(appSettings, _customerMaintenanceIntervalKey, config.MaintenanceInterval);
			config.LicenseMaintenanceInterval = GetValueOrDefault(appSettings, _licenseMaintenanceIntervalKey, config.MaintenanceInterval);
			config.LicenseFileMaintenanceInterval = GetValueOrDefault(appSettings, _licenseFileMaintenanceIntervalKey, config.MaintenanceInterval);

			return config;
		}

		private static TimeSpan GetValueOrDefault(NameValueCollection appSettings, string key, TimeSpan defaultValue)
		{
			int intervalSeconds;
			// TryParse fails on a missing key (null) and on non-integer text. For example, "30"
			// gives 30 seconds, while "abc" gives the default. A negative number parses and is
			// returned unchanged.
			if (int.TryParse(appSettings[key], out intervalSeconds))
			{
				return TimeSpan.FromSeconds(intervalSeconds);
			}

			return defaultValue;
		}
	}
}
