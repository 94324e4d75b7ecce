/*
 * Saves a simple history entry from the old and new state of a thin object and returns an int.
 */
using aqua.Dto;

namespace aqua.BusinessLogic.ServerSide
{
	public interface IServerSimpleHistoryManager
	{
		int SaveItemSimpleHistory(aquaThinBaseObject boOld, aquaThinBaseObject boNew);
	}
}
