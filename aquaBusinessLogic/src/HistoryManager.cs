/*
 * Returns the change history of one object after a view-rights check, reading it through
 * HistoryDataManager in a read-only session scope; a failed check raises PermissionException
 * carrying the result.
 */
using System;
using System.Collections.Generic;
using aqua.Dto;
using aqua.Remoting;
using aqua.Interfaces;
using aqua.DataAccess;
using aqua.BusinessLogic.ServerSide;
using aqua.Dto.History;
using aqua.Exceptions;
using aqua.Dto.RightsManagement;
using aqua.DataAccess.NHibernateSupport;

namespace aqua.BusinessLogic
{
    [ExposeRemoting(SoapUrl = "HistoryManager.soap")]
    public class HistoryManager : MarshalByRefObject, IHistoryManager
    {

        #region IHistoryManager members

        public IList<HistoryEntry> GetHistoryByObject(int _objectId, ObjectType _objectType)
        {
            PermissionCheckResult permissionCheckResult;
            if (_objectType == ObjectType.ComponentMatrix) {
                //For component matrix, the _objectId denotes the project id.
                permissionCheckResult = ServerRightsManager.GetUserRightsInProjectByProjectPlan(_objectId).AllowPPViewContent();
            } else {
                permissionCheckResult = ServerRightsManager.GetUserRightsForBaseObjectById(_objectId).AllowViewContent();
            }
            // Both branches yield a PermissionCheckResult, so one test covers them: a component
            // matrix is checked with project-plan view rights and every other type with view
            // rights on the base object.
            if (permissionCheckResult == PermissionCheckResult.Success) {
                using (new ReadOnlySessionScope()) {
                    return HistoryDataManager.GetHistory(_objectId, _objectType);
                }
            }
            throw new PermissionException(permissionCheckResult);
        }

        #endregion
    }
}
