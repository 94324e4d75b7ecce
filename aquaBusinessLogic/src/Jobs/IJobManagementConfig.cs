/*
 * Exposes the TimeSpan intervals for general, customer, license and license-file maintenance.
 */
using System;

namespace aqua.BusinessLogic.Jobs
{
	public interface IJobManagementConfig
	{
		TimeSpan MaintenanceInterval { get; }
		TimeSpan CustomerMaintenanceInterval { get; }
		TimeSpan LicenseMaintenanceInterval { get; }
		TimeSpan LicenseFileMaintenanceInterval { get; }
	}
}
