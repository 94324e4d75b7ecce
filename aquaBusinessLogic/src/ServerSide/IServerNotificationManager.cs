using System.Collections.Generic;
using aqua.Dto;

namespace aqua.BusinessLogic.ServerSide
{
	/// <summary>
	/// Wird primär für die Notifikationen verwendet. Erweiterungsmethode des
	/// <see cref="aqua.BusinessLogic.ServerSide.ServerBaseObjectManager "/>
	/// </summary>
	public interface IServerNotificationManager
	{
		void NotifyBaseObjectCreated(aquaThinBaseObject obj, int editorId);
		/// <summary>
		/// The second overload takes an extra list of user ids to include.
		/// </summary>
		void NotifyBaseObjectCreated(aquaThinBaseObject obj, int editorId, IList<int> additionalUsers);
	}
}
