/*
 * Cache that prepares a customer's user last-activity statistics and can be reset.
 */
using System.Collections.Generic;
using aqua.Dto.RightsManagement;

namespace aqua.BusinessLogic.ServerSide
{
	public interface IServerAquaLicenseAssignmentCache
	{
		IList<UserLastActivityInfo> PrepareStatistics(int _customerId);
		void ResetCache();
	}
}
