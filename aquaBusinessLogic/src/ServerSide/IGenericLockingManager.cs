using aqua.BusinessLogic.ServerSide.Objects;

namespace aqua.BusinessLogic.ServerSide
{
	/// <summary>
	/// Edit mode is tracked per object id and session. T needs a parameterless constructor.
	/// </summary>
	public partial interface IGenericLockingManager<T>
		where T : AbstractLock, new()
	{
		void CheckEditMode(int _id, string _sessionKey, int? _userId);
		void StartEditMode(int _id, string _sessionKey, int? _userId);
		void FinishEditMode(int _id, string _sessionKey, int? _userId);
	}
}
