namespace aqua.BusinessLogic.ServerSide.LongRunningTask
{
	/// <summary>
	/// Controlled tasks are always customer aware through the base interface.
	/// </summary>
	public interface IControlledLongRunningTask : ICustomerAwareLongRunningTask
	{
		/// <summary>
		/// Verify whether this task would prevent from starting the task given as parameter
		/// </summary>
		/// <param name="otherTask">The task to verify (calling AlreadyRunningTask)</param>
		bool PreventsFromStarting(LongRunningTask otherTask);
	}
}
