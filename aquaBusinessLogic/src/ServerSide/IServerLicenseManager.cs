/*
 * Manages customer license info: reading it, either with optional recalculation or read-only,
 * initializing and maintaining a customer's licenses, removing a customer, and resetting.
 */
using aqua.BusinessLogic.ServerSide.Objects.Licensing;
using aqua.Dto.RightsManagement;

namespace aqua.BusinessLogic.ServerSide
{
	public interface IServerLicenseManager
	{
		CustomerLicensesInfo GetLicenseInfoForCustomer(int customerId, bool recalculateIfNecessary);
		CustomerLicensesInfo GetLicenseInfoForCustomerReadOnly(int customerId);
		void Initialize(Customer customer);
		void MaintainLicenses(Customer customer);
		void RemoveCustomer(int customerId);
		void Reset();
	}
}
