/*
 * Starts the global jobs and the customer maintenance job, and starts or stops one customer's jobs
 * by id.
 */
namespace aqua.BusinessLogic.Jobs
{
	public interface IJobManagementService
	{
		void StartGlobalJobs();
		void StartCustomerMaintenanceJob();
		void StartCustomerJobs(int customerId);
		void StopCustomerJobs(int customerId);
	}
}
