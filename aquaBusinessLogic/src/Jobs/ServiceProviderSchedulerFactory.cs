/*
 * Wraps another Quartz scheduler factory and assigns the stored job factory to the schedulers it
 * returns. Each getter first awaits the inner factory, then sets JobFactory on the result before
 * handing it back, so callers receive schedulers that are already set up.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Quartz;
using Quartz.Spi;

namespace aqua.BusinessLogic.Jobs
{
	/// <summary>
	/// Hands out the schedulers of the wrapped factory with the given job factory set, so every
	/// job is built by the service container.
	/// </summary>
	internal class ServiceProviderSchedulerFactory : ISchedulerFactory
	{
		private readonly ISchedulerFactory _inner;
		private readonly IJobFactory _jobFactory;

		public ServiceProviderSchedulerFactory(ISchedulerFactory inner, IJobFactory jobFactory)
		{
			_inner = inner;
			_jobFactory = jobFactory;
		}

		public async Task<IReadOnlyList<IScheduler>> GetAllSchedulers(CancellationToken cancellationToken = default)
		{
			var schedulers = await _inner.GetAllSchedulers(cancellationToken).ConfigureAwait(false);
			foreach (var scheduler in schedulers)
			{
				// JobFactory is assigned again on every call, so a scheduler fetched repeatedly
				// keeps this job factory.
				scheduler.JobFactory = _jobFactory;
			}
			return schedulers;
		}

		public async Task<IScheduler> GetScheduler(CancellationToken cancellationToken = default)
		{
			var scheduler = await _inner.GetScheduler(cancellationToken).ConfigureAwait(false);
			scheduler.JobFactory = _jobFactory;
			return scheduler;
		}

		public async Task<IScheduler> GetScheduler(string schedName, CancellationToken cancellationToken = default)
		{
			var scheduler = await _inner.GetScheduler(schedName, cancellationToken).ConfigureAwait(false);
			// A null result for an unknown name passes through unchanged instead of being
			// dereferenced.
			if (scheduler != null)
			{
				scheduler.JobFactory = _jobFactory;
			}
			return scheduler;
		}
	}
}
