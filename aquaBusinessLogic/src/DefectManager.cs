using System;
using System.Collections.Generic;
using System.Transactions;
using aqua.BusinessLogic.ServerSide;
using aqua.BusinessLogic.ServerSide.Objects;
using aqua.BusinessLogic.ServerSide.Util;
using aqua.DataAccess;
using aqua.DataAccess.DataFetch;
using aqua.DataAccess.NHibernateSupport;
using aqua.Dto;
using aqua.Dto.Interfaces;
using aqua.Dto.RightsManagement;
using aqua.Exceptions;
using aqua.Interfaces;
using aqua.Remoting;
using aqua.DI;
using Microsoft.Extensions.DependencyInjection;

namespace aqua.BusinessLogic
{
    /// <summary>
    /// DefectManager remoting class.
    /// </summary>
    [ExposeRemoting(SoapUrl = "DefectManager.soap")]
    public class DefectManager : MarshalByRefObject, IDefectManager
    {
        private readonly ISessionScopeProvider _sessionScopeProvider;
        private readonly IServerDefectManager _serverDefectManager;

        /// <summary>
        /// Remoting activation uses this constructor, so both dependencies are resolved from the
        /// service locator. The other constructor lets callers supply them directly.
        /// </summary>
        public DefectManager() : this(ServiceLocator.ServiceProvider.GetRequiredService<ISessionScopeProvider>(), 
                                      ServiceLocator.ServiceProvider.GetRequiredService<IServerDefectManager>())
        {}

        public DefectManager(ISessionScopeProvider sessionScopeProvider, IServerDefectManager serverDefectManager)
        {
            _sessionScopeProvider = sessionScopeProvider;
            _serverDefectManager = serverDefectManager;
        }
        #region Remoted public methods

        /// <summary>
        /// Calls GetDefectByIdStartEditMode(int, ExtendedVersion, out bool).
        /// </summary>
        /// <param name="_defectId"></param>
        public Defect GetDefectByIdStartEditMode(int _defectId)
        {
            bool dummyClientElementDeprecated;
            // Passing a null version switches off the version-mismatch check. The deprecated flag
            // is therefore always discarded.
            return GetDefectByIdStartEditMode(_defectId, null, out dummyClientElementDeprecated);
        }

        /// <summary>
        /// Gets the defect with the specified id and sets edit lock, if the user allows editing.
        /// </summary>
        /// <param name="_defectId"></param>
        /// <param name="_clientElementVersion">Can be null. The client's version of the element. If null, the server will not take notice of a version mismatch.</param>
        /// <param name="_clientElementDeprecated">out. True, if _clientElementVersion was not null and did not match the server's current version number.</param>
        public Defect GetDefectByIdStartEditMode(int _defectId, ExtendedVersion _clientElementVersion, out bool _clientElementDeprecated)
        {
            UserRightsForBaseObject rightsForObject = ServerRightsManager.GetUserRightsForBaseObjectById(_defectId);

            // Editing needs both the edit and the view right. Any result other than Allowed is
            // thrown inside the PermissionException, so the client sees which check failed.
            PermissionCheckResult allowed = UserRightsContainer.And(rightsForObject.AllowEditItem(), rightsForObject.AllowViewContent());

            if (allowed == PermissionCheckResult.Allowed)
            {
            	// part 1: set edit mode
                using (ReadWriteSessionScope sessionScope = new ReadWriteSessionScope())
                {
                    BaseObjectLockingManager lockingManager = new BaseObjectLockingManager();
                    // The lock is committed in its own transaction before the defect is read, so
                    // it stays set even if the read below throws. It is keyed by the caller's
                    // session and user id taken from the rights object.
                    lockingManager.StartEditMode(_defectId, rightsForObject.SessionId, rightsForObject.UserId);

                    // commit transaction
                    sessionScope.Commit();
                }
                // part 2: read defect
                using (_sessionScopeProvider.CreateReadOnlySessionScope())
                {
                    // The current user's id is passed so the read is done on that user's behalf.
                    return _serverDefectManager.GetDefectById(_defectId, _clientElementVersion, out _clientElementDeprecated, ServerRightsManager.GetCurrentUserID());
                }
            }
            else
            {
                throw new PermissionException(allowed);
            }
        }


        /// <summary>
        /// Calls GetDefectById(int, ExtendedVersion, out bool).
        /// </summary>
        /// <param name="_defectId"></param>
        public Defect GetDefectById(int _defectId)
        {
            bool dummyClientElementDeprecated;
            // Same as above: a null version means no mismatch check, and the flag is ignored.
            return GetDefectById(_defectId, null, out dummyClientElementDeprecated);
        }


        /// <summary>
        /// Gets the defect with the specified id.
        /// </summary>
        /// <param name="_defectId"></param>
        /// <param name="_clientElementVersion">Can be null. The client's version of the element. If null, the server will not take notice of a version mismatch.</param>
        /// <param name="_clientElementDeprecated">out. True, if _clientElementVersion was not null and did not match the server's current version number.</param>
        public Defect GetDefectById(int _defectId, ExtendedVersion _clientElementVersion, out bool _clientElementDeprecated)
        {
            PermissionCheckResult allowed = ServerRightsManager.GetUserRightsForBaseObjectById(_defectId).AllowViewContent();

            if (allowed == PermissionCheckResult.Allowed)
            {
                using (new ReadOnlySessionScope())
                {					
                    return _serverDefectManager.GetDefectById(_defectId, _clientElementVersion, out _clientElementDeprecated, ServerRightsManager.GetCurrentUserID());
                }
            }
            else
            {
                throw new PermissionException(allowed);
            }
        }

        /// <summary>
        /// Save a defect. If it is new, a new ID will be created for it and set in _defect.
        /// If it is loaded already, EditLocks will be checked and set appropriately, if _finishEditMode is set.
        /// </summary>
        /// <param name="_defect"></param>
        /// <param name="_finishEditMode">True, if we want to finish editing this defect. </param>
        /// <returns>the id of the new or updated defect (also set in _defect.Id)</returns>
        public int SaveDefect(Defect _defect, bool _finishEditMode)
        {
            UserRightsInProject rights = ServerRightsManager.GetUserRightsInProjectByBaseObject(_defect);

            // An Id of 0 marks a new defect: only the create right for its object type and project
            // folder is checked. Any other Id is checked for the edit right on the stored object,
            // not on the incoming data.
            PermissionCheckResult allowed = (_defect.Id == 0 ? rights.AllowCreateItem(_defect.ObjectType, _defect.ProjectFolderId) :
                ServerRightsManager.GetUserRightsForBaseObjectById(_defect.Id).AllowEditItem());

            if (allowed == PermissionCheckResult.Allowed)
            {
                using (ReadWriteSessionScope sessionScope = new ReadWriteSessionScope())
                {
                    int returnId;
                    // The saved object's id is written back into _defect. A new defect therefore
                    // leaves here carrying its generated id. The project rights from above are
                    // passed on to the save.
                    _defect.Id = _serverDefectManager.Save(_defect, _finishEditMode, rights, false).Id;
                    // Nothing is committed if the save throws. The scope is disposed without a
                    // commit.
                    sessionScope.Commit();

                    returnId = _defect.Id;
                    return returnId;
                }
            }
            else
            {
                throw new PermissionException(PermissionExceptionType.ActionNotPermitted);
            }
        }


        /// <summary>
        /// Deletes the Defect with the specified id.
        /// </summary>
        /// <param name="_defectId"></param>
        /// <param name="_moveToRecycleBin">If true, the object will only be marked deleted and may be recalled later.</param>
        public void DeleteDefect(int _defectId, bool _moveToRecycleBin)
        {
            UserRightsForBaseObject rights = ServerRightsManager.GetUserRightsForBaseObjectById(_defectId);

            if (rights.AllowDeleteItem() == PermissionCheckResult.Allowed)
            {
                using (ReadWriteSessionScope sessionScope = new ReadWriteSessionScope())
                {
                    BaseObjectLockingManager lockingManager = new BaseObjectLockingManager();

                    // Check EditLocks
                    lockingManager.IsObjectEditModeFree(_defectId);
                    // The delete runs in the same transaction as the lock check, and both are
                    // committed together.
                    ServerDefectManager.DeleteDefect(_defectId, _moveToRecycleBin, false, rights.UserId);
                    sessionScope.Commit();
                }
            }
            else
            {
                throw new PermissionException(PermissionExceptionType.ActionNotPermitted);
            }
        }
        /// <summary>
        /// Compiles a list of found build versions and implemented in versions in aheadness order.
        /// </summary>
        /// <returns></returns>
        public IList<string> GetDefectAheadVersionsForProject(int _projectId)
        {
            UserRightsInCustomer rightsInCustomer = ServerRightsManager.GetUserRightsInCustomer();

            // Project access is checked before the login-ability test below. A caller without it
            // gets an error naming the project id.
            if (!rightsInCustomer.AllowProjectAccess(_projectId))
            {
                throw new PermissionException("Not permitted to access project " + _projectId);
            }
            // Because of changed user rights, no defects can be seen, which breaks the normal aheadness sorting.
            // So - only determine versions if user is otherwise allowed to access.

            if (rightsInCustomer.LoginAbility || rightsInCustomer.CustomerRole.Id == (int)CustomerRoleId.ClientAdministrator)
            {
                using (new ReadOnlySessionScope())
                {
                    // The project info limits the distinct-value queries below to this project and
                    // to what these customer rights can see.
                    IDataFetchProjectInfo projectContent = BaseObjectDataFetchManagerAccessor.PrepareDataFetchProjectInfo(
                        ObjectType.Defect, _projectId, 0, true, rightsInCustomer);
                    AheadVersionsListHelper avHelper = new AheadVersionsListHelper();
                    IList<string> foundInBuildVersions = BaseObjectDataManager.GetDistinctFieldValues(ObjectType.Defect, projectContent, "FoundBuild");
                    // Found-in and implemented-in values go into one helper. GetSortedList then
                    // orders both sets together rather than each on its own.
                    avHelper.AddValues(foundInBuildVersions);
                    IList<string> implementedInVersions = BaseObjectDataManager.GetDistinctFieldValues(ObjectType.Defect, projectContent, "ImplementedIn");
                    avHelper.AddValues(implementedInVersions);
                    return avHelper.GetSortedList();
                }

            }
            else
            {
                throw new PermissionException(PermissionCheckResult.NotAllowed);
            }
        }

        #endregion
    }
}
