using aqua.BusinessLogic.Jobs;
using aqua.BusinessLogic.Lifecycle;
using aqua.BusinessLogic.ServerSide;
using aqua.BusinessLogic.ServerSide.LongRunningTask;
using aqua.BusinessLogic.ServerSide.LongRunningTask.Import;
using aqua.BusinessLogic.StartUp;
using aqua.DataAccess.Reports;
using Microsoft.Extensions.DependencyInjection;

namespace aqua.BusinessLogic
{
    /// <summary>
    /// The registrations of the services whose classes still wait for shared types (kept out of
    /// the build until they compile; AddBusinessLogic then calls this part).
    /// </summary>
    public static partial class BusinessLogicServiceExtensions
    {
        static partial void AddPendingServices(IServiceCollection services)
        {
            services.AddSingleton<IServerCopyJobManager, ServerCopyJobManager>();
        }
    }
}
