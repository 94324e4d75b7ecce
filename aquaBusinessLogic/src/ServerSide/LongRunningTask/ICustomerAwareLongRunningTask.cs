/*
 * Lets a long-running task expose the id of its customer.
 */
namespace aqua.BusinessLogic.ServerSide.LongRunningTask
{
	public interface ICustomerAwareLongRunningTask
	{
		int CustomerId { get; }
	}
}
