using System.Collections.Generic;
using aqua.Dto.SimpleHistory;

namespace aqua.Interfaces
{
    /// <summary>
    /// Remoting interface of the server's SimpleHistoryManager (exposed at "SimpleHistoryManager.soap"); the client calls it through
    /// Activator.GetObject. Holds the methods that the callers use.
    /// </summary>
    public interface ISimpleHistoryManager
    {
        /// <summary>
        /// The sprint has to be loaded first because the right depends on its project. An unknown
        /// id raises ObjectNotFoundException before any rights check.
        /// </summary>
        IList<ItemSimpleHistory> GetSimpleHistoryItemsForSprint(int sprintId);
    }
}
