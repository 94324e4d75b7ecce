/*
 * Executes copy jobs in chunks of chunkSize.
 */
namespace aqua.BusinessLogic.ServerSide
{
	public interface IServerCopyJobManager
	{
		void ExecuteCopyJobs(int chunkSize);
	}
}
