/*
 * Contract for initializing, disabling and removing a customer.
 */
using aqua.Dto.RightsManagement;

namespace aqua.BusinessLogic.Lifecycle
{
	internal interface ICustomerLifecycleService
	{
		void Initialize(Customer customer);
		void Disable(Customer customer);
		void Remove(Customer customer);
	}
}
