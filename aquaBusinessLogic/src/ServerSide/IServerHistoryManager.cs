/*
 * Records a history entry for a base object that an editor copied from a source.
 */
using aqua.Dto;

namespace aqua.BusinessLogic.ServerSide
{
	public interface IServerHistoryManager
	{
		void CreateHistoryEntryForCopiedBaseObject(int editorId, aquaBaseObject target, aquaBaseObject source);
	}
}
