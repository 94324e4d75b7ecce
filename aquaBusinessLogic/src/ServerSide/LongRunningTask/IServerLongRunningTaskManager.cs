/*
 * Executes a long-running task and returns its task info.
 */
using aqua.LongRunningTask;

namespace aqua.BusinessLogic.ServerSide.LongRunningTask
{
	public interface IServerLongRunningTaskManager
	{
		LongRunningTaskInfo Execute(LongRunningTask task);
	}
}
