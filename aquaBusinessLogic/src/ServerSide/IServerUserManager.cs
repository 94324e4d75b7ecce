/*
 * User and session contract: issuing a login token, saving a user either simply or under customer
 * rights (notification on by default), enforcing a customer's user limit from license info, and
 * removing sessions.
 */
using aqua.BusinessLogic.ServerSide.Objects.Licensing;
using aqua.Dto;
using aqua.Dto.Interfaces;

namespace aqua.BusinessLogic.ServerSide
{
	public interface IServerUserManager
	{
		string AddNewLoginToken(int userId, IUserRightsInCustomer userRightsInCustomer);
		void SaveUserSimple(User _u, int _customerId, bool _sendNotification);
		User SaveUser(User _u, IUserRightsInCustomer _operationRights, bool? _customerAdmin, bool _sendNotification = true);
		void EnsureMaxUserCount(int _customerId, CustomerLicensesInfo _customerLicensesInfo);
		void RemoveOutdatedSessions();
		void RemoveUserSessions();
	}
}
