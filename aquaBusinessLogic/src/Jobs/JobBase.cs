using System;
using System.Threading.Tasks;
using Quartz;

namespace aqua.BusinessLogic.Jobs
{
	/// <summary>
	/// Runs ExecuteInternal on the thread pool and handles the re-trigger and exception wrapping
	/// for all jobs.
	/// </summary>
	internal abstract class JobBase : IJob
	{
		public async Task Execute(IJobExecutionContext context)
		{
			try
			{
				var success = await Task.Run(() => ExecuteInternal(context));
				if (!success)
				{
					// False means work remains, so the job fires again at once instead of waiting
					// for its interval.
					await context.Scheduler.TriggerJob(context.JobDetail.Key);
				}

			}
			catch (Exception ex) when (!(ex is JobExecutionException))
			{
				// Other exceptions are wrapped so Quartz receives a JobExecutionException.
				// Exceptions already of that type pass through as they are.
				throw new JobExecutionException(ex);
			}
		}

		/// <summary>
		/// Override to implement the job execution.
		/// </summary>
		/// <param name="context"></param>
		/// <returns>
		/// Return false if there are still messages to be processed, true otherwise.
		/// </returns>
		protected abstract bool ExecuteInternal(IJobExecutionContext context);
	}
}
