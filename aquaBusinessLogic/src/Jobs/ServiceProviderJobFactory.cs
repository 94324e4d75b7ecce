using System;
using Microsoft.Extensions.DependencyInjection;
using Quartz;
using Quartz.Spi;

namespace aqua.BusinessLogic.Jobs
{
	/// <summary>
	/// Creates each job instance through the service container, so jobs get their dependencies
	/// by constructor injection. A job that is IDisposable is disposed when Quartz returns it.
	/// </summary>
	internal class ServiceProviderJobFactory : IJobFactory
	{
		private readonly IServiceProvider _serviceProvider;

		public ServiceProviderJobFactory(IServiceProvider serviceProvider)
		{
			_serviceProvider = serviceProvider;
		}

		public IJob NewJob(TriggerFiredBundle bundle, IScheduler scheduler)
		{
			return (IJob)_serviceProvider.GetRequiredService(bundle.JobDetail.JobType);
		}

		public void ReturnJob(IJob job)
		{
			(job as IDisposable)?.Dispose();
		}
	}
}
