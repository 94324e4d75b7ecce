/*
 * Exposes operation log search over remoting. The caller's customer-level rights are resolved and
 * the required permission checked, then the search runs in a read-only session limited to the
 * caller's customer.
 */
using System;
using aqua.Dto.Log;
using aqua.Exceptions;
using aqua.Dto.RightsManagement;
using aqua.Dto.History;
using aqua.Remoting;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess;
using aqua.BusinessLogic.ServerSide;

namespace aqua.BusinessLogic
{
	/// <summary>
	/// Provides server-side methods for OperationLog manipulations 
	/// </summary>
    [ExposeRemoting(SoapUrl = "OperationLogManager.soap")]
    public class OperationLogManager : MarshalByRefObject, aqua.Interfaces.IOperationLogManager
	{
		#region ctor
		/// <summary>
		/// Default constructor - initializes the operation log manager.
		/// </summary>
		public OperationLogManager(){}
		#endregion

		#region OperationLogManager Members
		
		/// <summary>
		/// Search operation logs for the requested criteria in the manager database.
		/// </summary>
		public OperationLogSearchResponse SearchOperationLogs(OperationLogSearchRequest searchRequest)
		{
            var rights = ServerSide.ServerRightsManager.GetUserRightsInCustomer();
            // A project-scoped search needs configuration rights on that project; a search without
            // ProjectId needs the right to configure roles. A denial throws with the check result.
            if (searchRequest.ProjectId.HasValue)
            {
                PermissionCheckResult result = rights.AllowConfigureProject(searchRequest.ProjectId.Value);
                if (result != PermissionCheckResult.Allowed)
                {
                    throw new PermissionException(result);
                }
            }
			else
            {
                PermissionCheckResult result = rights.AllowConfigureRoles();
                if (result != PermissionCheckResult.Allowed)
                {
                    throw new PermissionException(result);
                }
            }

			using (new ReadOnlySessionScope())
			{
				// The customer id comes from the rights, not the request, so results stay within
				// the caller's customer.
				return ServerSide.ServerOperationLogManager.SearchOperationLogs( rights.CustomerId, searchRequest );
			}
		}
		#endregion
	}
}
