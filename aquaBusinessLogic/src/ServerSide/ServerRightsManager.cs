/*
 * Builds rights objects for the logged-in user, or for another user, by combining that user's
 * customer assignment, project assignments and license profiles into UserRightsInCustomer,
 * UserRightsInProject or UserRightsForBaseObject. Most entry points open a read-only session scope
 * and read the login through SecurityManager.checkAquaLogin. They then map a related entity (base
 * object, folder, plan, agent, template, dependency or execution) to a project id or object id and
 * hand off to a private builder. Checking builders throw PermissionException when the user lacks
 * customer or project membership, while the WithoutChecking builders return null or an empty
 * assignment list for a missing project membership. A separate routine repairs role permissions
 * against dependency rules in a read-write scope, and explicit interface members forward to the
 * static methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using aqua.BusinessLogic.ServerSide.Objects;
using aqua.BusinessLogic.ServerSide.Objects.Licensing;
using aqua.BusinessLogic.ServerSide.Objects.Security;
using aqua.DataAccess;
using aqua.DataAccess.Caching;
using aqua.DataAccess.NHibernateSupport;
using aqua.Dto;
using aqua.Dto.Attachments;
using aqua.Dto.Customization;
using aqua.Dto.Interfaces;
using aqua.Dto.ProcessEngine.AgentServer;
using aqua.Dto.RightsManagement;
using aqua.Dto.TestScenarios;
using aqua.Dto.Tree;
using aqua.Exceptions;
using log4net;


namespace aqua.BusinessLogic.ServerSide
{
    /// <summary>
    /// This class determines user rights on the server-side.
    /// </summary>
    public class ServerRightsManager:IServerRightsManager {
        /// <summary>
        /// Shared by static and instance members: errors are logged here before most
        /// PermissionException and ObjectNotFoundException throws, and added permissions are logged
        /// as warnings while roles are sanitized.
        /// </summary>
        private static readonly ILog _Log = LogManager.GetLogger(typeof(ServerRightsManager));

        /// <summary>
        /// The only injected dependency. Only IsDocumentRepositoryItemAllowed uses it, to find the
        /// repository items of a hosted file; every other member of the class is static and needs
        /// no instance.
        /// </summary>
        private readonly IAttachmentDataManager _attachmentDataManager;

        public ServerRightsManager(IAttachmentDataManager attachmentDataManager) {
            _attachmentDataManager = attachmentDataManager;
        }

        /// <summary>
        /// Opens no session scope and returns only the user id of the current login; the session id
        /// that checkAquaLogin hands out is discarded.
        /// </summary>
        public static int GetCurrentUserID()
        {
            SessionInfo _sInf = SecurityManager.checkAquaLogin(out string sessionId);
            return _sInf.UserId;
        }

        /// <summary>
        /// Explicit interface member that forwards to the static routine, so callers holding
        /// IServerRightsManager can start the sanitizing run.
        /// </summary>
        void IServerRightsManager.SanitizeAllRolePermissions()
        {
            SanitizeAllRolePermissions();
        }

        /// <summary>
        /// Sanitizes those <see cref="Permissions"/> of each <see cref="Role"/> that are outlawed by dependency-rules.
        /// </summary>
        public static void SanitizeAllRolePermissions()
        {
            _Log.Info("Sanitizing the permissions of all roles...");

            // A read-write scope is required because role permissions are changed in place; the
            // changes become persistent through the Commit at the end of this block.
            using (ReadWriteSessionScope virtualSessionScope = new ReadWriteSessionScope())
            {
                // Loads every role in one query; the filter on availability and default status
                // runs in memory below.
                IList<Role> roles = virtualSessionScope.Session.QueryOver<Role>().List();

                foreach (Role role in roles)
                {
                    // Only roles that are available in projects and are not default roles are
                    // sanitized; all other roles keep their stored permissions as they are.
                    if (role.AvailableInProject && !role.IsDefault)
                    {
                        Permissions permissionsBefore = role.Permissions;
                        // The enforced set is computed from the current one, and the original is
                        // kept so the difference can show which permissions the dependency rules
                        // forced in.
                        Permissions permissionsAfter = ReferencePermissionSet.Instance.EnforcePermissionDependencies(permissionsBefore);

                        // Warn if the permissions had to be sanitized
                        List<Permission> invalidPermissions = permissionsAfter.Substract(permissionsBefore).ToList();

                        // The list holds the permissions present after enforcement but not before.
                        // For example, if a role holds a permission whose rule requires a second
                        // one it lacks, the list holds that second permission, the count is 1, and
                        // the role is updated. An empty list leaves the role object untouched.
                        if (invalidPermissions.Count > 0)
                        {
                            role.Permissions = permissionsAfter;

                            // Each added permission is rendered as its ToString text followed by
                            // its integer value in parentheses, and the entries are joined with a
                            // comma and a space for the single warning line below.
                            string invalidPermissionsString = string.Join(", ",
                                invalidPermissions.Select(perm => string.Format("{0}({1})", perm.ToString(), (int)perm)).ToList());

                            _Log.WarnFormat("Permissions of role {0} were inconsistent. " +
                                "The following permissions were added: {1}", role.Name, invalidPermissionsString);
                        }
                    }
                }

                // One commit after the loop saves all changed roles together; it also runs when no
                // role needed a change.
                virtualSessionScope.Commit();
            }
        }

        /// <summary>
        /// Retrieves the rights that the currently logged in user has concerning any customers he/she is a member of.
        /// If the user is not a member of any customers a PermissionException is thrown.
        /// </summary>
        internal static UserRightsInCustomer GetUserRightsInCustomer()
        {
            // Supplies the read-only NHibernate session that the session-free internal method
            // below depends on for its data-manager calls.
            using (new ReadOnlySessionScope())
            {
                return GetUserRightsInCustomerInternal();
            }
        }

        /// <summary>
        /// This method does not use any session.
        /// </summary>
        internal static UserRightsInCustomer GetUserRightsInCustomerInternal()
        {
            // The caller must already have a session in place; sInf provides the user, customer
            // and session ids used below, and sessionId is passed into the result.
            SessionInfo sInf = SecurityManager.checkAquaLogin(out string sessionId);

            CustomerUserAssignment cua = RightsManagementDataManager.GetCustomerUserAssignmentForUserId(sInf.UserId);
            // A user without a customer assignment can hold no rights at all, so this is logged
            // and raised as USER_NOT_MEMBER_OF_CUSTOMER rather than returned as null; callers such
            // as IsDocumentRepositoryItemAllowed receive the exception.
            if (cua == null)
            {
                _Log.Error($"User (Id:{sInf.UserId}) is not member of any customer");
                throw new PermissionException("Not member of any customer.", PermissionExceptionType.USER_NOT_MEMBER_OF_CUSTOMER);
            }

            // Loads all project assignments of the user, not those of one project, so the result
            // can answer per-project questions such as AllowProjectAccess.
            IList<ProjectUserAssignment> pua = RightsManagementDataManager.GetProjectUserAssignmentsForUserId(sInf.UserId);

            CustomerLicensesInfo license = ServerLicenseManager.GetLicenseInfoForCustomerReadOnly(cua.CustomerId);
            // The assigned license profiles are read from a cache keyed by the login's customer id
            // and session id, so they reflect what is assigned to this session.
            LicenseProfiles assignedProfiles = ServerAquaLicenseAssignmentCache.Instance.GetAssignedLicenseProfiles(sInf.CustomerId, sInf.SessionId);

            return new UserRightsInCustomer(sInf.UserId, sessionId, cua, assignedProfiles, pua);
        }

        /// <summary>
        /// This method does not use any session.
        /// </summary>
        internal static UserRightsInCustomer GetUserRightsInCustomerOtherUserInternal(int _userId)
        {
            // Works for an arbitrary user id rather than the current login and opens no session. A
            // user without a customer assignment yields null here instead of an exception.
            CustomerUserAssignment cua = RightsManagementDataManager.GetCustomerUserAssignmentForUserId(_userId);
            if (cua == null)
            {
                return null;
            }

            IList<ProjectUserAssignment> pua = RightsManagementDataManager.GetProjectUserAssignmentsForUserId(_userId);

            CustomerLicensesInfo license = ServerLicenseManager.GetLicenseInfoForCustomerReadOnly(cua.CustomerId);
            // Collects the codes of the profiles assigned to the user into a set for quick
            // membership tests; the true argument is passed to the data manager unchanged.
            HashSet<string> userProfilesCodes = new HashSet<string>(UserDataManager.GetUserAssignedProfiles(_userId, true).Select( 
                uap => uap.ProfileCode));
            // There is no login session for this user, so the profiles are rebuilt from the
            // customer's license profile instances. Only those whose profile code is in the user's
            // set are kept: if the customer licenses P1, P2 and P3 and the user is assigned P2 and
            // P4, only P2's profile is kept, and P4 is dropped because the customer has no
            // instance of it.
            LicenseProfiles assignedProfiles = new LicenseProfiles
            {
                Profiles = license.AquaLicenseProfileInstances.Select(
                    alpi => alpi.Value.Profile).Where (
                    lp => userProfilesCodes.Contains(lp.Code)).ToList()
            };

            // The session id is null because these rights describe another user, not the current
            // login.
            return new UserRightsInCustomer(_userId, null, cua, assignedProfiles, pua);
        }

        /// <summary>
        /// Retrieves the rights that the currently logged in user has concerning any customers he/she is a member of 
        /// without setting the permissions inside the session
        /// If the user is not a member of any customers a PermissionException is thrown.
        /// </summary>
        internal static UserRightsInCustomer GetUserRightsInCustomerWithoutProjectPermissions()
        {
            using (new ReadOnlySessionScope())
            {
                // Follows the same flow as GetUserRightsInCustomerInternal but loads no project
                // assignments, and it opens its own read-only scope.
                SessionInfo sInf = SecurityManager.checkAquaLogin(out string sessionId);

                CustomerUserAssignment cua = RightsManagementDataManager.GetCustomerUserAssignmentForUserId(sInf.UserId);

                if (cua == null)
                {
                    _Log.Error($"User (Id:{sInf.UserId}) is not member of any customer");
                    throw new PermissionException("Not member of any customer.", PermissionExceptionType.USER_NOT_MEMBER_OF_CUSTOMER);
                }

                CustomerLicensesInfo license = ServerLicenseManager.GetLicenseInfoForCustomerReadOnly(cua.CustomerId);
                LicenseProfiles assignedProfiles = ServerAquaLicenseAssignmentCache.Instance.GetAssignedLicenseProfiles(sInf.CustomerId, sInf.SessionId);

                // Uses the constructor overload that takes the session's customer id and no
                // project assignment list, so the result carries customer-level rights only.
                UserRightsInCustomer returnValue =  new UserRightsInCustomer(sInf.UserId, sessionId, sInf.CustomerId, cua, assignedProfiles);
                return returnValue;
            }
        }

        /// <summary>
        /// Interface forwarders that expose the static customer-level lookups through
        /// IServerRightsManager.
        /// </summary>
        IUserRightsInCustomer IServerRightsManager.GetUserRightsInCustomerWithoutProjectPermissions() 
        { 
            return GetUserRightsInCustomerWithoutProjectPermissions();
        }

        IUserRightsInCustomer IServerRightsManager.GetUserRightsInCustomer() 
        {
            return GetUserRightsInCustomer();
        }

        /// <summary>
        /// Checked builder for project rights. It opens no scope, so callers must have a session. A
        /// missing customer assignment throws USER_NOT_MEMBER_OF_CUSTOMER, and no assignment to the
        /// project throws USER_NOT_MEMBER_OF_PROJECT; both are logged first.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:Do not catch general exception types", Justification = "Reviewed. Suppression is OK here.")]
        internal static UserRightsInProject GetUserRightsInProjectPrivate(SessionInfo _sInf, string _sessionId, int _projectId)
        {
            // determine if use is member of a customer
            CustomerUserAssignment cua = RightsManagementDataManager.GetCustomerUserAssignmentForUserId(_sInf.UserId);
            if (cua == null)
            {
                _Log.Error($"User (Id:{_sInf.UserId}) is not member of any customer");
                throw new PermissionException("Not member of any customer.", PermissionExceptionType.USER_NOT_MEMBER_OF_CUSTOMER);
            }
            // determine if project is assigned to the user
            IList<ProjectUserAssignment> pua = RightsManagementDataManager.GetAllProjectUserAssignmentForUserIdAndProjectId(_sInf.UserId, _projectId);
            // A null list and an empty list both count as not being a member. A user may hold
            // several assignments in one project, and all of them are passed into the result.
            if (pua == null || pua.Count == 0)
            {

                _Log.Error($"User (Id:{_sInf.UserId}) tried to access project(Id:{_projectId}) but isnt member of it");
                throw new PermissionException("Not member of project.", PermissionExceptionType.USER_NOT_MEMBER_OF_PROJECT);
            }


            // License profiles come from the same session-keyed cache as in the customer-level
            // lookups.
            LicenseProfiles assignedProfiles = ServerAquaLicenseAssignmentCache.Instance.GetAssignedLicenseProfiles(_sInf.CustomerId, _sInf.SessionId);

            return new UserRightsInProject(_sInf.UserId, _sessionId, _projectId, cua, assignedProfiles, pua);
        }

        /// <summary>
        /// Same as the checked builder except that a missing project membership returns null, so
        /// callers must test for null. A missing customer assignment still throws.
        /// </summary>
        private static UserRightsInProject GetUserRightsInProjectPrivateWithoutChecking(SessionInfo _sInf, string _sessionId, int _projectId)
        {
            // determine if use is member of a customer
            CustomerUserAssignment cua = RightsManagementDataManager.GetCustomerUserAssignmentForUserId(_sInf.UserId);
            if (cua == null)
            {
                _Log.Error($"User (Id:{_sInf.UserId}) is not member of any customer");
                throw new PermissionException("Not member of any customer.", PermissionExceptionType.USER_NOT_MEMBER_OF_CUSTOMER);
            }
            // determine if project is assigned to the user
            IList<ProjectUserAssignment> pua = RightsManagementDataManager.GetAllProjectUserAssignmentForUserIdAndProjectId(_sInf.UserId, _projectId);
            if (pua == null || pua.Count == 0)
            {
                return null;
            }
            LicenseProfiles assignedProfiles = ServerAquaLicenseAssignmentCache.Instance.GetAssignedLicenseProfiles(_sInf.CustomerId, _sInf.SessionId);

            return new UserRightsInProject(_sInf.UserId, _sessionId, _projectId, cua, assignedProfiles, pua);
        }

        /// <summary>
        /// Resolves a base object id to its project through the thin object, then applies the
        /// checked project builder. An id of 0 skips the query and throws ObjectNotFoundException
        /// directly.
        /// </summary>
        public static UserRightsInProject GetUserRightsInProjectByBaseObjectId(int _objectId)
        {
            using (new ReadOnlySessionScope())
            {
                SessionInfo sInf = SecurityManager.checkAquaLogin(out string sessionId);

                if (_objectId != 0)
                {
                    // The thin object is enough here because only its ProjectId is read.
                    aquaThinBaseObject bo = BaseObjectDataManager.GetThinBaseObject(_objectId);

                    if (bo != null)
                    {
                        return GetUserRightsInProjectPrivate(sInf, sessionId, bo.ProjectId);
                    }

                    _Log.Error($"User (Id:{sInf.UserId}) tried to save baseobject(Id:{_objectId}) but it doesnt exist.");
                    throw new ObjectNotFoundException("Object " + _objectId + " does not exist.");
                }

                throw new ObjectNotFoundException("Object " + _objectId + " does not exist.");
            }
        }

        public static UserRightsInProject GetUserRightsInProjectByBaseObject(aquaBaseObject _bo)
        {
            // A lazy-load proxy is rejected before any session is opened; the message carries the
            // runtime type and Id.
            if (_bo is LazyLoadSupport.ILazyLoadProxy)
            {
                string message = $"Cannot load user rights becuase passed object is a lazy load proxy: {_bo.GetType()}, Id={_bo.Id}";
                _Log.ErrorFormat(message);
                throw new ArgumentException(message);
            }
            
            using (new ReadOnlySessionScope())
            {
                SessionInfo sInf = SecurityManager.checkAquaLogin(out string sessionId);

                // For an object with a nonzero Id, the project is taken from the stored row, not
                // from the passed instance. For example, if object 42 is stored in project 7 but
                // arrives with ProjectId 9, rights are checked for project 7.
                if (_bo.Id != 0)
                {
                    aquaThinBaseObject bo = BaseObjectDataManager.GetThinBaseObject(_bo.Id);

                    if (bo != null)
                    {
                        return GetUserRightsInProjectPrivate(sInf, sessionId, bo.ProjectId);
                    }

                    _Log.Error($"User (Id:{sInf.UserId}) tried to save baseobject(Id:{_bo.Id}) but it doesnt exist.");
                    throw new ObjectNotFoundException("Object " + _bo.Id + " does not exist.");
                }

                // An Id of 0 has no stored row to consult, so the passed object's own ProjectId
                // decides which project's rights are checked.
                return GetUserRightsInProjectPrivate(sInf, sessionId, _bo.ProjectId);
            }
        }

        /// <summary>
        /// Finds the test case and test scenario linked to a test job execution and builds rights
        /// for each with the non-checking object builder. An output stays null when its linked id
        /// is 0 or the object no longer exists. The execution type is passed through from the data
        /// manager.
        /// </summary>
        internal static void GetUserRightsForBaseObjectByTestJobExecutionId(int _testJobExecutionId, out UserRightsForBaseObject _userRightsTestCase, out UserRightsForBaseObject _userRightsTestScenario, out TestJobExecutionType _testJobExecutionType)
        {
            using (new ReadOnlySessionScope())
            {
                SessionInfo sInf = SecurityManager.checkAquaLogin(out string sessionId);

                if (_testJobExecutionId != 0)
                {
                    RightsManagementDataManager.GetRelatedObjectIdsFromTestJobExecution(_testJobExecutionId, out int testCaseId, out int testScenarioId, out _testJobExecutionType);
                    
                    // Both outputs are reset after the lookup so they are definitely assigned on
                    // the return path even when neither id is set.
                    _userRightsTestCase = null;
                    _userRightsTestScenario = null;
                    if (testCaseId != 0)
                    {
                        _userRightsTestCase = GetUserRightsForBaseObjectByIdPrivateWithoutChecking(sInf, sessionId, testCaseId);
                    }
                    if (testScenarioId != 0)
                    {
                        _userRightsTestScenario = GetUserRightsForBaseObjectByIdPrivateWithoutChecking(sInf, sessionId, testScenarioId);                        
                    }
                    return;
                }

                // An execution id of 0 throws, and no output is produced.
                throw new ObjectNotFoundException("TestJobExecution " + _testJobExecutionId + " does not exist.");
            }
        }

        /// <summary>
        /// Instance variant keyed by hosted file. It returns false, with both rights outputs null,
        /// when the data manager finds no related execution. Otherwise it returns true, with each
        /// output filled only for a nonzero linked id that still resolves to an object.
        /// </summary>
        public bool GetUserRightsForBaseObjectByTestJobExecutionHostedFileId(int _hostedFileId, out IUserRightsForBaseObject _userRightsTestCase, out IUserRightsForBaseObject _userRightsTestScenario, out TestJobExecutionType _testJobExecutionType)
        {
            // Assigned before the scope opens so that both outputs are set on the early false
            // return as well.
            _userRightsTestCase = null;
            _userRightsTestScenario = null;
            
            using (new ReadOnlySessionScope())
            {
                SessionInfo sInf = SecurityManager.checkAquaLogin(out string sessionId);

                if (!RightsManagementDataManager.GetRelatedObjectIdsFromTestJobExecutionHostedFile(_hostedFileId,
                        out int testCaseId,
                        out int testScenarioId, out _testJobExecutionType))
                {
                    return false;
                }

                if (testCaseId != 0)
                {
                    _userRightsTestCase = GetUserRightsForBaseObjectByIdPrivateWithoutChecking(sInf, sessionId, testCaseId);
                }

                if (testScenarioId != 0)
                {
                    _userRightsTestScenario = GetUserRightsForBaseObjectByIdPrivateWithoutChecking(sInf, sessionId, testScenarioId);
                }

                return true;
            }
        }

        /// <summary>
        /// Same pattern as the test job execution lookup, keyed by diagram definition; an id of 0
        /// throws ObjectNotFoundException.
        /// </summary>
        internal static void GetUserRightsForBaseObjectByDiagramDefinitionId(int _ddId, out UserRightsForBaseObject _userRightsTestCase, out UserRightsForBaseObject _userRightsTestScenario)
        {
            using (new ReadOnlySessionScope())
            {
                SessionInfo sInf = SecurityManager.checkAquaLogin(out string sessionId);

                if (_ddId != 0)
                {
                    RightsManagementDataManager.GetRelatedObjectIdsFromDiagramDefinition(_ddId, out int testCaseId, out int testScenarioId);

                    _userRightsTestCase = null;
                    _userRightsTestScenario = null;
                    if (testCaseId != 0)
                    {
                        _userRightsTestCase = GetUserRightsForBaseObjectByIdPrivateWithoutChecking(sInf, sessionId, testCaseId);
                    }
                    if (testScenarioId != 0)
                    {
                        _userRightsTestScenario = GetUserRightsForBaseObjectByIdPrivateWithoutChecking(sInf, sessionId, testScenarioId);
                    }
                    return;
                }

                throw new ObjectNotFoundException("DiagramDefinition " + _ddId + " does not exist.");
            }
        }

        /// <summary>
        /// Same pattern again, keyed by process element execution; an id of 0 throws
        /// ObjectNotFoundException.
        /// </summary>
        internal static void GetUserRightsForBaseObjectByProcessElementExecutionId(int _peeId, out UserRightsForBaseObject _userRightsTestCase, out UserRightsForBaseObject _userRightsTestScenario)
        {
            using (new ReadOnlySessionScope())
            {
                SessionInfo sInf = SecurityManager.checkAquaLogin(out string sessionId);

                if (_peeId != 0)
                {

                    RightsManagementDataManager.GetRelatedObjectIdsFromProcessElementExecution(_peeId, out int testCaseId, out int testScenarioId);

                    _userRightsTestCase = null;
                    _userRightsTestScenario = null;
                    if (testCaseId != 0)
                    {
                        _userRightsTestCase = GetUserRightsForBaseObjectByIdPrivateWithoutChecking(sInf, sessionId, testCaseId);
                    }
                    if (testScenarioId != 0)
                    {
                        _userRightsTestScenario = GetUserRightsForBaseObjectByIdPrivateWithoutChecking(sInf, sessionId, testScenarioId);
                    }
                    return;
                }

                throw new ObjectNotFoundException("ProcessElementExecution " + _peeId + " does not exist.");
            }
        }

        /// <summary>
        /// View is granted only if the user may view the linked test case and every linked test
        /// scenario, and the first DENIED returns at once. Checked builders are used, so a missing
        /// object raises ObjectNotFoundException and a missing membership raises
        /// PermissionException rather than DENIED. For example, with the test case allowed and
        /// scenarios [5, 8] where 8 is denied, the result is DENIED after 8 is checked.
        /// </summary>
        internal static PermissionCheckResult CheckViewAccessByProcessElementId(int _peId)
        {
            using (new ReadOnlySessionScope())
            {
                SessionInfo sInf = SecurityManager.checkAquaLogin(out string sessionId);

                if (_peId != 0)
                {
                    RightsManagementDataManager.GetRelatedObjectIdsFromProcessElement(_peId, out IList<int> testScenarioIds, out int testCaseId);

                    if (testCaseId != 0)
                    {
                        if (GetUserRightsForBaseObjectByIdPrivate(sInf, sessionId, testCaseId).AllowViewContent() == PermissionCheckResult.DENIED)
                        {
                            return PermissionCheckResult.DENIED;
                        }
                    }
                    // A null scenario list is treated the same as no linked scenarios.
                    if (testScenarioIds != null)
                    {
                        foreach (int testScenarioId in testScenarioIds)
                        {
                            if (GetUserRightsForBaseObjectByIdPrivate(sInf, sessionId, testScenarioId).AllowViewContent() == PermissionCheckResult.DENIED)
                            {
                                return PermissionCheckResult.DENIED;
                            }
                        }
                    }
                }
                else
                {
                    throw new ObjectNotFoundException("ProcessElement " + _peId + " does not exist.");
                }
            }

            // Reached for a nonzero id when nothing was denied, which includes a process element
            // with no linked test case or scenarios.
            return PermissionCheckResult.GRANTED;
        }


        /// <summary>
        /// Both ids must be nonzero. The lookup is bidirectional, so the order of the two ids does
        /// not matter, and the project is taken from ItemA of the first dependency returned.
        /// </summary>
        public static UserRightsInProject GetUserRightsInProjectByDependency(int _objectId, int _secondObjectId)
        {
            using (new ReadOnlySessionScope())
            {
                SessionInfo sInf = SecurityManager.checkAquaLogin(out string sessionId);

                if (_objectId != 0 && _secondObjectId != 0)
                {
                    IList<Dependency> deps = DependencyDataManager.GetDependenciesByItemsBidirectional(_objectId, _secondObjectId);
                    if (deps.Count > 0)
                    {
                        return GetUserRightsInProjectPrivate(sInf, sessionId, deps[0].ItemA.ProjectId);
                    }
                    
                    _Log.Error($"User (Id:{sInf.UserId}) tried to use dependency(ObjectIds:{_objectId},{_secondObjectId}) but it doesnt exist.");
                    throw new ObjectNotFoundException($"Dependency between {_objectId} and {_secondObjectId} does not exist.");
                }

                throw new ObjectNotFoundException($"Dependency between {_objectId} and {_secondObjectId} does not exist.");
            }
        }
        
        public static UserRightsInProject GetUserRightsInProjectByProjectPlan(int _planId)
        {
            using (ReadOnlySessionScope sessionScope = new ReadOnlySessionScope())
            {
                SessionInfo sInf = SecurityManager.checkAquaLogin(out string sessionId);

                if (_planId != 0)
                {
                    aqua.Dto.ProjectPlan.ProjectPlan plan = ProjectPlanDataManager.GetProjectPlan(_planId);
                    //NH gave BagProxy exceptions when the second level cache is used with 2 queries.
                    //this fixes this issue.
                    sessionScope.Session.Clear();
                    
                    // The project id is read from the plan's Project reference after the session
                    // was cleared.
                    if (plan != null)
                    {
                        return GetUserRightsInProjectPrivate(sInf, sessionId, plan.Project.Id);
                    }
                    
                    _Log.Error($"User (Id:{sInf.UserId}) tried to access ProjectPlan (Id:{_planId}) but it doesnt exist.");
                    throw new ObjectNotFoundException("ProjectPlan " + _planId + " does not exist.");
                }

                throw new ObjectNotFoundException("ProjectPlan " + _planId + " does not exist.");
            }
        }

        /// <summary>
        /// Resolves an agent server to its project and applies the checked builder; an id of 0 or a
        /// missing agent throws ObjectNotFoundException.
        /// </summary>
        public static UserRightsInProject GetUserRightsInProjectByAgentServer(int _agentId)
        {
            using (new ReadOnlySessionScope())
            {
                SessionInfo sInf = SecurityManager.checkAquaLogin(out string sessionId);

                if (_agentId != 0)
                {
                    AgentServerBase agent = ProcessEngineDataManager.GetAgentServerById(_agentId);
                
                    if (agent != null)
                    {
                        return GetUserRightsInProjectPrivate(sInf, sessionId, agent.ProjectId);
                    }
                    
                    _Log.Error($"User (Id:{sInf.UserId}) tried to access ProjectPlan (Id:{_agentId}) but it doesnt exist.");
                    throw new ObjectNotFoundException("agent " + _agentId + " does not exist.");
                }

                throw new ObjectNotFoundException("agent " + _agentId + " does not exist.");
            }
        }

        

        /// <summary>
        /// Resolves a project folder to its project and applies the checked builder; an id of 0 or
        /// a missing folder throws ObjectNotFoundException.
        /// </summary>
        public static UserRightsInProject GetUserRightsInProjectByProjectFolder(int _projectFolderId)
        {
            using (new ReadOnlySessionScope())
            {
                SessionInfo sInf = SecurityManager.checkAquaLogin(out string sessionId);

                if (_projectFolderId != 0)
                {
                    ProjectFolder folder = ProjectDataManager.GetProjectFolder(_projectFolderId);
                    if (folder != null)
                    {
                        return GetUserRightsInProjectPrivate(sInf, sessionId, folder.ProjectId);
                    }

                    _Log.Error($"User (Id:{sInf.UserId}) tried to use folder(Id:{_projectFolderId}) but it doesnt exist.");
                    throw new ObjectNotFoundException("Folder " + _projectFolderId + " does not exist.");
                }

                throw new ObjectNotFoundException("Folder " + _projectFolderId + " does not exist.");
            }
        }

        /// <summary>
        /// Rights for a project template are evaluated in the template's owner project. The
        /// template is read from an eager cache rather than a query.
        /// </summary>
        public static UserRightsInProject GetUserRightsInProjectByProjectTemplate(int _projectTemplateId, int _projectId, bool _forWrite)
        {
            using (new ReadOnlySessionScope())
            {
                SessionInfo sInf = SecurityManager.checkAquaLogin(out string sessionId);

                if (_projectTemplateId != 0)
                {
                    ProjectTemplate template = ProjectTemplateEagerCache.Instance.GetBareProjectTemplateById(_projectTemplateId);
                    if (template != null)
                    {
                        // Default templates are refused for writing before ownership is compared,
                        // so even the owner project cannot edit them.
                        if (_forWrite && template.IsDefault)
                        {
                            throw new PermissionException("Default ProjectTemplates can not be edited!");
                        }
                        // The template must belong to the given project. A template owned by
                        // project 3 and requested with project 3 yields rights for project 3,
                        // while the same request with project 4 throws "Mismatching project ids."
                        if (template.OwnerProjectId == _projectId)
                        {
                            return GetUserRightsInProjectPrivate(sInf, sessionId, _projectId);
                        }
                        throw new PermissionException("Mismatching project ids.");
                    }

                    _Log.Error($"User (Id:{sInf.UserId}) tried to use project template (Id:{_projectTemplateId}) but it doesnt exist.");
                    throw new ObjectNotFoundException("ProjectTemplate " + _projectTemplateId + " does not exist.");
                }
                // An id of 0 refuses writing, since templates are not created through this path. A
                // read with id 0 also fails, but with PermissionException rather than
                // ObjectNotFoundException.
                if (_forWrite)
                {
                    throw new PermissionException("ProjectTemplates have to be created by unsharing or creation of a project.");
                }
                throw new PermissionException("ProjectTemplate " + _projectTemplateId + " does not exist.");
            }
        }

        public static UserRightsInProject GetUserRightsInProject(int _projectId)
        {
            using (new ReadOnlySessionScope())
            {
                SessionInfo sInf = SecurityManager.checkAquaLogin(out string sessionId);
                // Direct project lookup with full membership checks.
                return GetUserRightsInProjectPrivate(sInf, sessionId, _projectId);
            }
        }

        public static UserRightsInProject GetUserRightsInProjectWithoutChecking(int _projectId)
        {
            using (new ReadOnlySessionScope())
            {
                SessionInfo sInf = SecurityManager.checkAquaLogin(out string sessionId);
                // Returns null when the user is not a member of the project, instead of throwing.
                return GetUserRightsInProjectPrivateWithoutChecking(sInf, sessionId, _projectId);
            }
        }

        /// <summary>
        /// This should only be used from non-UI related contexts like the Integration Service
        /// or the Process Engine Service. It will not setup a NHibernate session (read or write).
        /// Thus, when this function is used, the correct NHibernate session _must_ be already in place!
        ///
        /// You have been warned!
        /// </summary>
        /// <param name="_projectId"></param>
        /// <returns></returns>
        public static UserRightsInProject GetUserRightsInProjectWithoutCheckingNoSession(int _projectId)
        {
            // Opens no scope, so the caller's session is used as is; the null-on-non-member
            // behavior matches GetUserRightsInProjectWithoutChecking.
            SessionInfo sInf = SecurityManager.checkAquaLogin(out string sessionId);
            return GetUserRightsInProjectPrivateWithoutChecking(sInf, sessionId, _projectId);
        }

        IUserRightsInProject IServerRightsManager.GetUserRightsInProjectWithoutCheckingNoSession(int _projectId)
        {
            return GetUserRightsInProjectWithoutCheckingNoSession(_projectId);
        }

        public static UserRightsInProject GetUserRightsInProjectWithoutLogin(int _projectId)
        {
            using (new ReadOnlySessionScope())
            {
                // Takes the session from SecurityManager.GetSession instead of checkAquaLogin and
                // uses its SessionId, but membership is still checked.
                SessionInfo sInf = SecurityManager.GetSession();
                return GetUserRightsInProjectPrivate(sInf, sInf.SessionId, _projectId);
            }
        }

        /// <summary>
        /// Interface forwarders for the project-level lookups by object, project and folder.
        /// </summary>
        UserRightsInProject IServerRightsManager.GetUserRightsInProjectByBaseObjectId(int objectId)
        {
            return GetUserRightsInProjectByBaseObjectId(objectId);
        }

        UserRightsInProject IServerRightsManager.GetUserRightsInProject(int projectId)
        {
            return GetUserRightsInProject(projectId);
        }

        UserRightsInProject IServerRightsManager.GetUserRightsInProjectByProjectFolder(int projectFolderId)
        {
            return GetUserRightsInProjectByProjectFolder(projectFolderId);
        }

        /// <summary>
        /// Checked builder for object rights. The project comes from the thin object, membership
        /// failures throw PermissionException, and the thin object itself is passed into the result
        /// alongside the project assignments.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:Do not catch general exception types", Justification = "Reviewed. Suppression is OK here.")]
        private static UserRightsForBaseObject GetUserRightsForBaseObjectPrivate(SessionInfo _sInf, string _sessionId, aquaThinBaseObject _tbo)
        {
            // determine if use is member of a customer
            CustomerUserAssignment cua = RightsManagementDataManager.GetCustomerUserAssignmentForUserId(_sInf.UserId);
            if (cua == null)
            {
                _Log.Error($"User (Id:{_sInf.UserId}) is not member of any customer");
                throw new PermissionException("Not member of any customer.", PermissionExceptionType.USER_NOT_MEMBER_OF_CUSTOMER);
            }
            // determine if project is assigned to the user
            IList<ProjectUserAssignment> pua = RightsManagementDataManager.GetAllProjectUserAssignmentForUserIdAndProjectId(_sInf.UserId, _tbo.ProjectId);
            if (pua == null || pua.Count == 0)
            {
                _Log.Error($"User (Id:{_sInf.UserId}) tried to access baseobject(Id:{_tbo.Id}) but he isnt member of the object's project.");
                throw new PermissionException("Not a member of object's project.", PermissionExceptionType.USER_NOT_MEMBER_OF_PROJECT);
            }

            LicenseProfiles assignedProfiles = ServerAquaLicenseAssignmentCache.Instance.GetAssignedLicenseProfiles(_sInf.CustomerId, _sInf.SessionId);

            return new UserRightsForBaseObject(_sInf.UserId, _sessionId, _tbo.ProjectId, cua, assignedProfiles, pua, _tbo);
        }

        /// <summary>
        /// Loads the thin object by id and delegates to the checked builder. A missing object is
        /// logged at Info level and raised as ObjectNotFoundException.
        /// </summary>
        private static UserRightsForBaseObject GetUserRightsForBaseObjectByIdPrivate(SessionInfo _sInf, string _sessionId, int _objectId)
        {
            aquaThinBaseObject bo = BaseObjectDataManager.GetThinBaseObject(_objectId);
            if (bo == null)
            {
                _Log.Info($"User (Id:{_sInf.UserId}) tried to access baseobject(Id:{_objectId}) but it doesnt exist.");
                throw new ObjectNotFoundException("Object does not exist."); // If object was deleted by another user, client has to refresh
            }

            return GetUserRightsForBaseObjectPrivate(_sInf, _sessionId, bo);
        }

        /// <summary>
        /// Missing customer membership still throws here, but a missing project membership does
        /// not: the rights object is built with an empty assignment list.
        /// </summary>
        private static UserRightsForBaseObject GetUserRightsForBaseObjectPrivateWithoutChecking(SessionInfo _sInf, string _sessionId, aquaThinBaseObject _tbo)
        {
            // determine if use is member of a customer
           CustomerUserAssignment cua = RightsManagementDataManager.GetCustomerUserAssignmentForUserId(_sInf.UserId);
           if (cua == null)
           {
               _Log.Error($"User (Id:{_sInf.UserId}) is not member of any customer");
               throw new PermissionException("Not member of any customer.", PermissionExceptionType.USER_NOT_MEMBER_OF_CUSTOMER);
           }
           // determine if project is assigned to the user
           IList<ProjectUserAssignment> pua = RightsManagementDataManager.GetAllProjectUserAssignmentForUserIdAndProjectId(_sInf.UserId, _tbo.ProjectId);
           // Normalizes null to an empty list so the constructor receives a list in every case.
           pua = pua ?? new List<ProjectUserAssignment>();

            LicenseProfiles assignedProfiles = ServerAquaLicenseAssignmentCache.Instance.GetAssignedLicenseProfiles(_sInf.CustomerId, _sInf.SessionId);
            return new UserRightsForBaseObject(_sInf.UserId, _sessionId, _tbo.ProjectId, cua, assignedProfiles, pua, _tbo);
        }

        /// <summary>
        /// A missing object yields null rather than an exception, which is what lets the
        /// execution-based lookups leave an output null.
        /// </summary>
        private static UserRightsForBaseObject GetUserRightsForBaseObjectByIdPrivateWithoutChecking(SessionInfo _sInf, string _sessionId, int _objectId)
        {
            aquaThinBaseObject bo = BaseObjectDataManager.GetThinBaseObject(_objectId);
            if (bo == null)
            {
                return null;
            }

            return GetUserRightsForBaseObjectPrivateWithoutChecking(_sInf, _sessionId, bo);
        }

        internal static bool IsUserAssignedToProject(int _projectId)
        {
            using (new ReadOnlySessionScope())
            {
                SessionInfo sInf = SecurityManager.checkAquaLogin(out string _);
                // True when the current user holds at least one assignment in the project; the
                // login's session id is discarded.
                return RightsManagementDataManager.GetProjectUserAssignmentsForProjectId(_projectId, sInf.UserId).Count > 0;
            }
        }

        /// <summary>
        /// True if any repository item of the hosted file belongs to the user's customer and either
        /// has no project or a project the user may access; items of other customers are ignored.
        /// For example, with items [customer A project 5, customer A no project] and a customer-A
        /// user without access to project 5, the first item is skipped and the second returns true.
        /// An empty list returns false.
        /// </summary>
        public bool IsDocumentRepositoryItemAllowed(int _hostedFileId)
        {
            using (new ReadOnlySessionScope())
            {
                IList<DocumentRepositoryItem> documentRepositoryItems = _attachmentDataManager.GetDocumentRepositoryItemsByHostedFileId(_hostedFileId);

                // Called inside the scope opened above. It throws PermissionException when the
                // user has no customer, so such users get an exception rather than false.
                UserRightsInCustomer userRightsInCustomer = GetUserRightsInCustomerInternal();
                foreach (DocumentRepositoryItem documentRepositoryItem in documentRepositoryItems)
                {
                    if (documentRepositoryItem.CustomerId == userRightsInCustomer.CustomerId)
                    {
                        // Items without a project are visible across the customer, and only
                        // project-bound items need the project access check.
                        if (documentRepositoryItem.ProjectId.HasValue)
                        {
                            if (!userRightsInCustomer.AllowProjectAccess(documentRepositoryItem.ProjectId.Value))
                            {
                                continue;
                            }
                        }

                        return true;
                    }
                }

                return false;
            }
        }

        internal static UserRightsForBaseObject GetUserRightsForBaseObjectById(int _objectId)
        {
            using (new ReadOnlySessionScope())
            {
                SessionInfo sInf = SecurityManager.checkAquaLogin(out string sessionId);
                // Looks up by id with full checks; a missing object throws
                // ObjectNotFoundException.
                return GetUserRightsForBaseObjectByIdPrivate(sInf, sessionId, _objectId);
            }
        }

        internal static UserRightsForBaseObject GetUserRightsForBaseObjectByTestScenarioExecution(int _tseId)
        {
            using (ReadOnlySessionScope sessionScope = new ReadOnlySessionScope())
            {
                SessionInfo sInf = SecurityManager.checkAquaLogin(out string sessionId);

                // Loads the execution by primary key; NHibernate's Get returns null when no row
                // exists, which is handled below.
                TestScenarioExecution tse = sessionScope.Session.Get<TestScenarioExecution>(_tseId);

                if (tse == null)
                {
                    _Log.Info($"User (Id:{sInf.UserId}) tried to access testscenarioexecution(Id:{_tseId}) but it doesnt exist.");
                    throw new ObjectNotFoundException("Object does not exist.");
                }

                // Rights are judged on the execution's test scenario, with full checks.
                return GetUserRightsForBaseObjectByIdPrivate(sInf, sessionId, tse.TestScenarioId);
            }       
        }

        internal static UserRightsForBaseObject GetUserRightsForBaseObjectByBaseObject(aquaThinBaseObject _bo)
        {
            // A lazy-load proxy is rejected before any session is opened.
            if (_bo is LazyLoadSupport.ILazyLoadProxy)
            {
                string message = $"Cannot load user rights becuase passed object is a lazy load proxy: {_bo.GetType()}, Id={_bo.Id}";
                _Log.ErrorFormat(message);
                throw new ArgumentException(message);
            } 
            
            using (new ReadOnlySessionScope())
            {
                SessionInfo sInf = SecurityManager.checkAquaLogin(out string sessionId);
                // Unlike GetUserRightsInProjectByBaseObject, the project is not re-read from the
                // database; the passed object's ProjectId is used directly.
                return GetUserRightsForBaseObjectPrivate(sInf, sessionId, _bo);
            }
        }

        public IUserRightsForBaseObject GetUserRightsForBaseObjectByHostedFile(int _hostedFileId)
        {
            using (new ReadOnlySessionScope())
            {
                SessionInfo sInf = SecurityManager.checkAquaLogin(out string sessionId);
                // Finds the base object that owns the hosted file; no owning object yields null,
                // and otherwise the checked builder runs.
                aquaBaseObject bo = BaseObjectDataManager.GetBaseObjectByHostedFile(_hostedFileId);
                if (bo == null)
                {
                    return null;
                }
                return GetUserRightsForBaseObjectPrivate(sInf, sessionId, bo);
            }
        }

        /// <summary>
        /// Interface forwarder for the object-id lookup.
        /// </summary>
        IUserRightsForBaseObject IServerRightsManager.GetUserRightsForBaseObjectById(int objectId)
        {
            return GetUserRightsForBaseObjectById(objectId);
        }
    }
}
