/*
 * Saves an operation log and returns the saved log.
 */
using aqua.Dto.Log;

namespace aqua.BusinessLogic.ServerSide
{
	public interface IServerOperationLogManager
	{
		OperationLog SaveOperationLog(OperationLog log);
	}
}
