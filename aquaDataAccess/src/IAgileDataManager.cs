/*
 * Declares one query: the simple history items for a given sprint.
 */
using System.Collections.Generic;

using aqua.Dto.Agile;
using aqua.Dto.SimpleHistory;

namespace aqua.DataAccess
{
	public interface IAgileDataManager
	{
		IList<ItemSimpleHistory> GetSimpleHistoryItemsForSprint(Sprint sprint);
	}
}
