/*
 * Rereads license files through the injected license file manager on each scheduled run, then
 * returns true, so JobBase does not trigger it again early.
 */
using aqua.BusinessLogic.ServerSide.Licensing;
using aqua.DataAccess.Caching;
using Quartz;

namespace aqua.BusinessLogic.Jobs
{
    internal class LicenseFilesMaintenanceJob : JobBase
    {
        private readonly IServerLicenseFileManager _licenseFileManager;

        public LicenseFilesMaintenanceJob(IServerLicenseFileManager licenseFileManager)
        {
            _licenseFileManager = licenseFileManager;
        }

        protected override bool ExecuteInternal(IJobExecutionContext context)
        {
            _licenseFileManager.ReadLicenses();
            return true;
        }
    }
}
