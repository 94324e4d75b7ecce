/*
 * Exposes polling and long-running task queries over remoting. Each call is delegated to
 * ServerPollingManager or ServerLongRunningTaskManager, with no rights checks in this class.
 */
using System;
using System.Collections.Generic;
using aqua.Dto.Polling;
using aqua.Dto.History;
using aqua.Dto.RightsManagement;
using aqua.Dto.Workflow;
using aqua.Remoting;
using aqua.LongRunningTask;
using aqua.Exceptions;
using aqua.BusinessLogic.ServerSide.LongRunningTask;

namespace aqua.BusinessLogic
{
	/// <summary>
	/// Provides polling services to the client to keep client up-to-date with current server information
	/// </summary>
    [ExposeRemoting(SoapUrl = "PollingManager.soap")]
    public class PollingManager : MarshalByRefObject, aqua.Interfaces.IPollingManager
	{

		public IList<ServerPollResponse> Poll(IList<ServerPollRequest> _requests)
		{
		    return ServerSide.ServerPollingManager.Poll(_requests);
		}

		public aqua.LongRunningTask.LongRunningTaskStatus GetLongRunningTaskStatus(string _guid)
		{
			var info = ServerLongRunningTaskManager.GetLongRunningTaskInfo(_guid);
            // An unknown guid throws ObjectNotFoundException naming the guid, instead of returning
            // a null status.
            if (info == null)
            {
                throw new ObjectNotFoundException("Task " + _guid + " not found.");
            }

            return info.Status;
		}

		public LongRunningTaskInfo GetLongRunningTaskInfo( string _guid )
		{
			var info = ServerLongRunningTaskManager.GetLongRunningTaskInfo(_guid);
			if (info == null)
			{
				throw new ObjectNotFoundException("Task " + _guid + " not found.");
			}
			return info;
		}

		public void AbortLongRunningTask( string _guid )
		{
			// Passed straight through, without the null check that the two getters perform.
			ServerLongRunningTaskManager.AbortLongRunningTask( _guid );
		}

	}
}
