/*
 * Schedules and stops Quartz jobs. Global jobs sit in the "global" group and per-customer jobs in
 * a group named after the customer id. Each job and its trigger are named after the job type, so a
 * type exists at most once per group. Every job disallows concurrent execution and uses a trigger
 * that starts now and repeats forever. Stopping a customer deletes that customer's jobs, then
 * polls the executing jobs of its group until none remain or the retries run out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Polly;
using Quartz;

namespace aqua.BusinessLogic.Jobs
{
	public class JobManagementService : IJobManagementService
	{
		private const string _globalGroupKey = "global";
		private static readonly ILog _log = LogManager.GetLogger(typeof(JobManagementService));

		private readonly IJobManagementConfig _jobManagementConfig;
		private readonly ISchedulerFactory _schedulerFactory;

		public JobManagementService(IJobManagementConfig jobManagementConfig, ISchedulerFactory schedulerFactory)
		{
			_jobManagementConfig = jobManagementConfig;
			_schedulerFactory = schedulerFactory;
		}

		public void StartGlobalJobs()
		{
			// Blocks synchronously on the async scheduler lookup; the other public methods do the
			// same.
			var scheduler = _schedulerFactory.GetScheduler().GetAwaiter().GetResult();
			CreateGlobalMaintenanceJob<CustomizationPluginsMaintenanceJob>(scheduler, _jobManagementConfig.MaintenanceInterval);
			CreateGlobalMaintenanceJob<DumpAgentsStatusJob>(scheduler, _jobManagementConfig.MaintenanceInterval);
			// License files use their own configured interval; the other global jobs share
			// MaintenanceInterval.
			CreateGlobalMaintenanceJob<LicenseFilesMaintenanceJob>(scheduler, _jobManagementConfig.LicenseFileMaintenanceInterval);
			CreateGlobalMaintenanceJob<ReportPluginsMaintenanceJob>(scheduler, _jobManagementConfig.MaintenanceInterval);
			CreateGlobalMaintenanceJob<SingleSignOnContextCacheMaintenanceJob>(scheduler, _jobManagementConfig.MaintenanceInterval);
		}

		public void StartCustomerMaintenanceJob()
		{
			var scheduler = _schedulerFactory.GetScheduler().GetAwaiter().GetResult();
			// The customer maintenance job runs once for all customers in the global group, on its
			// own interval.
			CreateGlobalMaintenanceJob<CustomerMaintenanceJob>(scheduler, _jobManagementConfig.CustomerMaintenanceInterval);
		}

		public void StartCustomerJobs(int customerId)
		{
			var scheduler = _schedulerFactory.GetScheduler().GetAwaiter().GetResult();
			StartCustomerJobs(scheduler, customerId);
		}

		public void StopCustomerJobs(int customerId)
		{
			_log.InfoFormat("Stopping background jobs of customer {0}...", customerId);
			var scheduler = _schedulerFactory.GetScheduler().GetAwaiter().GetResult();
			// Job keys are rebuilt from the same type list and group key that CreateMaintenanceJob
			// registered, so they match the scheduled jobs.
			foreach (var jobKey in GetCustomerJobs().Select(t => new JobKey(t.Type.Name, GetGroupKey(customerId))).ToList())
			{
				scheduler.DeleteJob(jobKey).GetAwaiter().GetResult();
			}

			// Up to 150 retries two seconds apart give roughly 300 seconds of waiting after the
			// first check. Once retries are exhausted, the count from the last attempt is returned
			// rather than an exception being thrown.
			var remainingJobs = Policy
				.HandleResult<int>(jobsRunning => jobsRunning > 0)
				.WaitAndRetry(150, a => TimeSpan.FromSeconds(2), (result, t) => _log.DebugFormat("{0} background jobs of customer {1} still running...", result.Result, customerId))
				.Execute(() => GetRunningJobsOfCustomer(scheduler, customerId).Count);

			// The jobs are already deleted, so stragglers are only logged; they are not
			// rescheduled.
			if (remainingJobs > 0)
			{
				_log.ErrorFormat("Could not stop the following background jobs of customer {0} in time: \n{1}", customerId, string.Join("\n", GetRunningJobsOfCustomer(scheduler, customerId)));
				return;
			}

			_log.InfoFormat("All background jobs of customer {0} have been stopped.", customerId);
		}

		private IList<JobKey> GetRunningJobsOfCustomer(IScheduler scheduler, int customerId)
		{
			return scheduler.GetCurrentlyExecutingJobs().GetAwaiter().GetResult()
				.Select(j => j.JobDetail.Key)
				.Where(k => k.Group == GetGroupKey(customerId))
				.ToList();
		}

		private void StartCustomerJobs(IScheduler scheduler, int customerId)
		{
			foreach (var job in GetCustomerJobs())
			{
				CreateMaintenanceJob(scheduler, customerId, job.Type, job.Interval);
			}
		}

		private void CreateMaintenanceJob(IScheduler scheduler, int customerId, Type jobType, TimeSpan interval)
		{
			// Stores the customer id in the job data under "customerId".
			var jobDetail = JobBuilder.Create(jobType)
				.WithIdentity(jobType.Name, GetGroupKey(customerId))
				.UsingJobData("customerId", customerId)
				.DisallowConcurrentExecution(true)
				.Build();

			// The misfire instruction skips missed firings and waits for the next scheduled time,
			// so a stalled scheduler does not fire a burst of catch-up runs.
			var trigger = TriggerBuilder.Create()
				.WithIdentity(jobType.Name, GetGroupKey(customerId))
				.StartNow()
				.WithSimpleSchedule(x => x
					.WithInterval(interval)
					.RepeatForever()
					.WithMisfireHandlingInstructionNextWithRemainingCount())
				.Build();

			// Quartz rejects a job key that already exists, so starting a customer's jobs twice
			// without stopping them fails here.
			scheduler.ScheduleJob(jobDetail, trigger).GetAwaiter().GetResult();
		}

		private void CreateGlobalMaintenanceJob<TJob>(IScheduler scheduler, TimeSpan interval) where TJob : IJob
		{
			// Global jobs carry no job data.
			var jobDetail = JobBuilder.Create<TJob>()
				.WithIdentity(typeof (TJob).Name, _globalGroupKey)
				.DisallowConcurrentExecution(true)
				.Build();

			var trigger = TriggerBuilder.Create()
				.WithIdentity(typeof (TJob).Name, _globalGroupKey)
				.StartNow()
				.WithSimpleSchedule(x => x
					.WithInterval(interval)
					.RepeatForever()
					.WithMisfireHandlingInstructionNextWithRemainingCount())
				.Build();

			scheduler.ScheduleJob(jobDetail, trigger).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Busy queue jobs use fixed intervals of 1, 3 or 5 seconds; the rest use configured
		/// maintenance intervals.
		/// </summary>
		private IList<(Type Type, TimeSpan Interval)> GetCustomerJobs()
		{
			return new List<(Type, TimeSpan)>
			{
				(typeof (AgentMessageQueueJob), TimeSpan.FromSeconds(1)),
				(typeof (AutoLoginTokenMaintenanceJob), _jobManagementConfig.MaintenanceInterval),
				(typeof (BaseObjectLockMaintenanceJob), _jobManagementConfig.MaintenanceInterval),
				(typeof (CopyWorkerJob), TimeSpan.FromSeconds(5)),
				(typeof(EncryptUserPasswordsJob), _jobManagementConfig.MaintenanceInterval),
				(typeof (JMeterAgentPoolJob), TimeSpan.FromSeconds(1)),
				(typeof (LicensesMaintenanceJob), _jobManagementConfig.LicenseMaintenanceInterval),
				(typeof (NotificationRoutingJob), TimeSpan.FromSeconds(3)),
				(typeof (NotificationSendingJob), TimeSpan.FromSeconds(3)),
				(typeof (ProjectPlanLockMaintenanceJob), _jobManagementConfig.MaintenanceInterval),
				(typeof (ProjectPlanSynchronizationJob), TimeSpan.FromSeconds(5)),
				(typeof (ReportDefinitionLockMaintenanceJob), _jobManagementConfig.MaintenanceInterval),
				(typeof (SyncModulesMaintenanceJob), _jobManagementConfig.MaintenanceInterval),
				(typeof (TemporaryUploadCleanupJob), _jobManagementConfig.MaintenanceInterval),
				(typeof (TestJobExecutionLockMaintenanceJob), _jobManagementConfig.MaintenanceInterval),
				(typeof (TestScenarioSchedulingJob), TimeSpan.FromSeconds(5)),
				(typeof (UserSessionMaintenanceJob), _jobManagementConfig.MaintenanceInterval)
			};
		}

		/// <summary>
		/// For example, customer 7 maps to "Customer-7".
		/// </summary>
		private string GetGroupKey(int customerId) => $"Customer-{customerId}";
	}
}
