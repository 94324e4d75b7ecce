/*
 * Serves as the remoted server endpoint through which clients work on projects, project folders,
 * users and their assignments, project templates, sprints, integrations and item fetches. The
 * public methods usually run in the same order: resolve the caller's rights through the rights
 * manager at customer, project, folder or template scope, compare a PermissionCheckResult with
 * Granted and throw PermissionException otherwise, then open a read-only or read-write session
 * scope and hand the work to data managers, caches or injected services. Write methods call Commit
 * on the scope before returning. Audit log entries and SignalR cached-content events are
 * registered inside that same write scope, before the commit. Dependencies come in through the
 * main constructor, and a parameterless constructor resolves the same services from
 * ServiceLocator.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using DevExpress.Data.Filtering;
using DevExpress.Data.Linq.Helpers;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using NHibernate;
using NHibernate.Linq;
using NHibernate.Transform;
using NHibernate.Util;
using aqua.BusinessLogic.ServerSide;
using aqua.BusinessLogic.ServerSide.LongRunningTask;
using aqua.BusinessLogic.ServerSide.Objects;
using aqua.BusinessLogic.ServerSide.Objects.CopyJob;
using aqua.BusinessLogic.ServerSide.Util;
using aqua.Cache.Folders;
using aqua.CrossProject;
using aqua.DataAccess;
using aqua.DataAccess.Caching;
using aqua.DataAccess.DataFetch;
using aqua.DataAccess.Filtering;
using aqua.DataAccess.Filtering.FilterTranslators;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess.SignalR;
using aqua.DataFetch;
using aqua.DI;
using aqua.Dto;
using aqua.Dto.Agile;
using aqua.Dto.Attachments;
using aqua.Dto.ConfigCache;
using aqua.Dto.Customization;
using aqua.Dto.Customization.ExternalCustomString;
using aqua.Dto.Dynamic;
using aqua.Dto.FolderCaching;
using aqua.Dto.GitIntegration;
using aqua.Dto.Integrations;
using aqua.Dto.Interfaces;
using aqua.Dto.Log;
using aqua.Dto.Notification;
using aqua.Dto.ProjectPlan;
using aqua.Dto.Requirements;
using aqua.Dto.RightsManagement;
using aqua.Dto.TestCases;
using aqua.Dto.TestScenarios;
using aqua.Dto.TestSet;
using aqua.Dto.Tree;
using aqua.Dto.TreeHistory;
using aqua.Dto.UserView;
using aqua.Dto.Workflow;
using aqua.Exceptions;
using aqua.ExternalProjectConfig;
using aqua.Interfaces;
using aqua.LongRunningTask;
using aqua.ProjectDiff;
using aqua.Remoting;
using aqua.SignalR.BackEnd;
using aqua.Transfer.ProjectConfig;
using aqua.TreeStatus;
using aqua.Utils;
using aqua.Utils.Extensions;
using aqua.Services.FolderTree;
using ObjectNotFoundException = aqua.Exceptions.ObjectNotFoundException;

namespace aqua.BusinessLogic
{
    /// <summary>
    /// Represents the remoted server interface class the client uses to talk to the server.
    /// </summary>
    [ExposeRemoting(SoapUrl = "ProjectManager.soap")]
    public class ProjectManager : MarshalByRefObject, IProjectManager
    {
        /// <summary>
        /// Creates the session scopes for the methods that use the injected path (user saving,
        /// project name lookup, role listing and the newer item fetches); the other methods
        /// construct ReadOnlySessionScope or ReadWriteSessionScope directly.
        /// </summary>
        private readonly ISessionScopeProvider _sessionScopeProvider;
        /// <summary>
        /// Injected source of the caller's rights, used by the methods that take the interface
        /// path; the remaining methods call ServerRightsManager directly.
        /// </summary>
        private readonly IServerRightsManager _serverRightsManager;
        private readonly IRightsManagementDataManager _rightsManagementDataManager;
        private readonly IBaseObjectReader _baseObjectReader;
        private readonly IServerDescriptorManager _serverDescriptorManager;
        /// <summary>
        /// Used by MoveObjectsInTree to move items between folders and projects.
        /// </summary>
        private readonly IServerBaseObjectManager _serverBaseObjectManager;
        private readonly IServerUserManager _serverUserManager;
        /// <summary>
        /// Supplies the default screenshot that replaces a user's picture when
        /// SaveUsersAndProjectAssignments deletes that user for the first time.
        /// </summary>
        private readonly IAttachmentDataManager _attachmentDataManager;
        /// <summary>
        /// Writes the audit entries for user creation, update, deletion, status changes and project
        /// assignment changes in SaveUsersAndProjectAssignments.
        /// </summary>
        private readonly IServerOperationLogManager _serverOperationLogManager;
        /// <summary>
        /// Provides the customer's license info so the maximum user count can be enforced after
        /// users are saved.
        /// </summary>
        private readonly IServerLicenseManager _serverLicenseManager;
        private readonly IUserDataManager _userDataManager;
        /// <summary>
        /// Gives access to the complete project template cache, read by
        /// GetItemsInProjectStatusFiltered to collect status values.
        /// </summary>
        private readonly IDataAccessCachesAccessor _cachesAccessor;
        /// <summary>
        /// Serves the multi-type GetItemsInProject overload; the single-type overloads go through
        /// BaseObjectDataFetchManagerAccessor instead.
        /// </summary>
        private readonly IBaseObjectDataFetchManagerAccessor _baseObjectDataFetchManagerAccessor;

        /// <summary>
        /// Throws ArgumentNullException for any null argument other than serverBaseObjectManager
        /// and cachesAccessor, which are stored as given.
        /// </summary>
        public ProjectManager(ISessionScopeProvider sessionScopeProvider, IServerRightsManager serverRightsManager, IRightsManagementDataManager rightsManagementDataManager, IBaseObjectReader baseObjectReader, IServerDescriptorManager serverDescriptorManager, IServerBaseObjectManager serverBaseObjectManager, IServerUserManager serverUserManager, IAttachmentDataManager attachmentDataManager, IServerOperationLogManager serverOperationLogManager, IServerLicenseManager serverLicenseManager, IUserDataManager userDataManager, IDataAccessCachesAccessor cachesAccessor, IBaseObjectDataFetchManagerAccessor baseObjectDataFetchManagerAccessor)
        {
            _sessionScopeProvider = sessionScopeProvider ?? throw new ArgumentNullException(nameof(sessionScopeProvider));
            _serverRightsManager = serverRightsManager ?? throw new ArgumentNullException(nameof(serverRightsManager));
            _rightsManagementDataManager = rightsManagementDataManager ?? throw new ArgumentNullException(nameof(rightsManagementDataManager));
            _baseObjectReader = baseObjectReader ?? throw new ArgumentNullException(nameof(baseObjectReader));
            _serverDescriptorManager = serverDescriptorManager ?? throw new ArgumentNullException(nameof(serverDescriptorManager));
            _serverBaseObjectManager = serverBaseObjectManager;
            _serverUserManager = serverUserManager ?? throw new ArgumentNullException(nameof(serverUserManager));
            _attachmentDataManager = attachmentDataManager ?? throw new ArgumentNullException(nameof(attachmentDataManager));
            _serverOperationLogManager = serverOperationLogManager ?? throw new ArgumentNullException(nameof(serverOperationLogManager));
            _serverLicenseManager = serverLicenseManager ?? throw new ArgumentNullException(nameof(serverLicenseManager));
            _userDataManager = userDataManager ?? throw new ArgumentNullException(nameof(userDataManager));
            _cachesAccessor = cachesAccessor;
            _baseObjectDataFetchManagerAccessor = baseObjectDataFetchManagerAccessor ?? throw new ArgumentNullException(nameof(baseObjectDataFetchManagerAccessor));
        }

        /// <summary>
        /// Resolves every dependency from ServiceLocator.ServiceProvider with GetRequiredService,
        /// which throws InvalidOperationException when a service is not registered, and forwards
        /// them to the main constructor in the same order.
        /// </summary>
        public ProjectManager() : this(ServiceLocator.ServiceProvider.GetRequiredService<ISessionScopeProvider>(), ServiceLocator.ServiceProvider.GetRequiredService<IServerRightsManager>(), ServiceLocator.ServiceProvider.GetRequiredService<IRightsManagementDataManager>(), ServiceLocator.ServiceProvider.GetRequiredService<IBaseObjectReader>(), ServiceLocator.ServiceProvider.GetRequiredService<IServerDescriptorManager>(), ServiceLocator.ServiceProvider.GetRequiredService<IServerBaseObjectManager>(), ServiceLocator.ServiceProvider.GetRequiredService<IServerUserManager>(), ServiceLocator.ServiceProvider.GetRequiredService<IAttachmentDataManager>(), ServiceLocator.ServiceProvider.GetRequiredService<IServerOperationLogManager>(), ServiceLocator.ServiceProvider.GetRequiredService<IServerLicenseManager>(), ServiceLocator.ServiceProvider.GetRequiredService<IUserDataManager>(), ServiceLocator.ServiceProvider.GetRequiredService<IDataAccessCachesAccessor>(), ServiceLocator.ServiceProvider.GetRequiredService<IBaseObjectDataFetchManagerAccessor>())
        {
        }

        /// <summary>
        /// Sets the project subtemplates
        /// </summary>
        public void SaveProjectSubTemplates(int _projectId, ProjectSubTemplates _subTemplates)
        {
            // Customer-level rights are read first because each sub-template is checked against
            // its own project and folder pair below.
            UserRightsInCustomer operationRights = ServerRightsManager.GetUserRightsInCustomer();
            // The sanity check runs before any permission filtering, so malformed input is
            // rejected whatever the caller's rights are.
            _subTemplates.SanityCheck();
            // Collects only the folders whose sub-template the caller may configure; the HashSet
            // keeps one entry even when several sub-templates name the same folder.
            HashSet<int> folderIdsToEdit = new HashSet<int>();
            foreach (ProjectSubTemplate subTemplate in _subTemplates.SubTemplates)
            {
                if (operationRights.AllowConfigureSubtemplate(_projectId, subTemplate.FolderId) == PermissionCheckResult.Granted)
                {
                    folderIdsToEdit.Add(subTemplate.FolderId);
                }
            }
            // Denies only when there was something to save and none of it is permitted. An empty
            // SubTemplates list passes, and a partly permitted list goes ahead: with three
            // sub-templates of which one is granted, folderIdsToEdit holds one id and the save
            // still runs.
            if (folderIdsToEdit.Count == 0 && _subTemplates.SubTemplates.Count > 0)
            {
                throw new PermissionException(PermissionCheckResult.Denied);
            }

            using (ReadWriteSessionScope session = new ReadWriteSessionScope())
            {
                // The full sub-template list and the permitted folder set are both handed over;
                // Commit follows only if the save returns without throwing.
                ServerProjectTemplateManager.SaveProjectSubTemplates(_projectId, _subTemplates, folderIdsToEdit);
                session.Commit();
            }
        }

        /// <summary>
        ///   Saves the given project.
        /// </summary>
        /// <param name = "_project">The project to be checked if it exists.</param>
        /// <param name="_copyFromProjectId">If != 0, should copy folder tree from given project</param>
        /// <param name="_copyItems">If TRUE items within _CopyFromProjectId are copied as well</param>
        public int SaveProject(Project _project, int _copyFromProjectId, bool _copyItems)
        {
            // The configure check is made against the CustomerId and Id carried on the incoming
            // project object, not against the caller's own customer.
            UserRightsInCustomer operationRights = ServerRightsManager.GetUserRightsInCustomer();
            PermissionCheckResult permissionCheckResult = operationRights.AllowConfigureProject(_project.CustomerId, _project.Id);
            if (permissionCheckResult == PermissionCheckResult.Granted)
            {
                // The copy job id reported by the save is discarded here; the four-argument
                // CreateProject overload is the one that returns it to the client.
                int dummy;
                return ServerProjectManager.SaveProject(_project, _copyFromProjectId, _copyItems, operationRights.CustomerId, operationRights.UserId, out dummy);
            }
            throw new PermissionException(permissionCheckResult);
        }

        public int CreateProject(string projectName, ProjectConfigTransfer projectConfig, ProjectConfigImportSettings settings)
        {
            UserRightsInCustomer operationRights = ServerRightsManager.GetUserRightsInCustomer();
            PermissionCheckResult permissionCheckResult = operationRights.AllowCreateProject();
            // Creation passes either when the caller holds the create-project right or when the
            // server descriptor sets EverybodyCanCreateProjects; in the second case a Denied
            // result from the rights check is ignored.
            if (permissionCheckResult == PermissionCheckResult.Granted || _serverDescriptorManager.GetServerDescriptor().EverybodyCanCreateProjects)
            {
                using (ReadWriteSessionScope session = new ReadWriteSessionScope())
                {
                    // The full rights object is passed along with the customer id; the new id is
                    // returned only after Commit has run.
                    int projectId = ServerProjectManager.CreateProject(operationRights.CustomerId, projectName, projectConfig, settings, operationRights);

                    session.Commit();
                    return projectId;
                }
            }
            else
            {
                throw new PermissionException(permissionCheckResult);
            }
        }

        public int CreateProjectAsCopy(string _projectName, int _copyFromProjectId, bool _copyItems)
        {
            UserRightsInCustomer operationRights = ServerRightsManager.GetUserRightsInCustomer();
            PermissionCheckResult permissionCheckResult = operationRights.AllowCreateProject();
            if (permissionCheckResult == PermissionCheckResult.Granted || _serverDescriptorManager.GetServerDescriptor().EverybodyCanCreateProjects)
            {
                // The template clone is prepared inside a short scope and used after that scope is
                // disposed, when the project is saved.
                ProjectTemplate projectTemplateClone = null;
                // This scope only validates the name and reads the source template; it is never
                // committed, and SaveProject below runs after it has been disposed.
                using (new ReadWriteSessionScope())
                {
                    // Null and whitespace-only names are rejected, but an accepted name is not
                    // trimmed before the uniqueness check or the save.
                    if (_projectName == null || _projectName.Trim() == "")
                    {
                        throw new ArgumentException("Invalid project name.");
                    }
                    // Uniqueness is checked only against project names of the caller's customer,
                    // by exact, case-sensitive string match through Contains.
                    if (ProjectDataManager.GetProjectNamesInCustomer(operationRights.CustomerId).Contains(_projectName))
                    {
                        throw new ArgumentException("Project " + _projectName + " already exists.");
                    }
                    // The source project's template is copied with GetTransientCopy, with
                    // ConfigCacheDataManager resolving long string data, so the new project
                    // receives its own copy instead of the source's template object.
                    projectTemplateClone = ProjectDataManager.GetProjectById(_copyFromProjectId, true).ProjectTemplate.GetTransientCopy(new LongStringDataInfo.LongStringDataResolver(ConfigCacheDataManager.GetLongStringData));
                }
                // The copy job id from the out parameter is discarded; only the new project id is
                // returned.
                int projectId = ServerProjectManager.SaveProject(new Project()
                {
                    Name = _projectName,
                    ProjectTemplate = projectTemplateClone
                }, _copyFromProjectId, _copyItems, operationRights.CustomerId, operationRights.UserId, out _);

                return projectId;
            }
            throw new PermissionException(permissionCheckResult);
        }

        /// <summary>
        /// M_conf_Static_T_createProject_String_int_TP_BALNK_copyItems_false_aosp_RE_int_C
        /// </summary>
        public CreateProjectResponse CreateProject(string _projectName, int _sourceProjectId, bool _copyItems, bool _shareTemplate)
        {
            UserRightsInCustomer operationRights = ServerRightsManager.GetUserRightsInCustomer();
            PermissionCheckResult permissionCheckResult = operationRights.AllowCreateProject();
            if (permissionCheckResult == PermissionCheckResult.Granted || _serverDescriptorManager.GetServerDescriptor().EverybodyCanCreateProjects)
            {
                // Name validation happens before any session is opened, so a blank name fails
                // without touching the database.
                if (_projectName == null || _projectName.Trim() == "")
                {
                    throw new ArgumentException("Invalid project name.");
                }
                // A source project is required whenever items are copied or its template is
                // shared. For example (0, copyItems true) throws, while (0, false, false) creates
                // a project from the default template.
                if (_sourceProjectId == 0 && (_copyItems || _shareTemplate))
                {
                    throw new ArgumentException("Inconsistent arguments");
                }

                ProjectTemplate projectTemplateClone = null;
                int projectId, copyJobId;
                using (new ReadWriteSessionScope())
                {
                    // Exact, case-sensitive match against names of the caller's customer only; the
                    // incoming name is not trimmed.
                    if (ProjectDataManager.GetProjectNamesInCustomer(operationRights.CustomerId).Contains(_projectName))
                    {
                        throw new ArgumentException("Project " + _projectName + " already exists.");
                    }
                    if (_sourceProjectId != 0)
                    {
                        Project sourceProject = ProjectDataManager.GetProjectById(_sourceProjectId, true);
                        // The share flag decides between handing the new project the source's own
                        // template object and a transient copy of it.
                        if (_shareTemplate)
                        {
                            // The new project is given the source project's template object
                            // itself, not a copy, so both projects point at one template.
                            projectTemplateClone = sourceProject.ProjectTemplate;
                        }
                        else
                        {
                            projectTemplateClone = sourceProject.ProjectTemplate.GetTransientCopy(new LongStringDataInfo.LongStringDataResolver(ConfigCacheDataManager.GetLongStringData));
                        }
                    }
                    else
                    {
                        // Without a source project the default bare template is copied, and
                        // IsDefault is cleared on the copy because it would otherwise keep the
                        // flag it was copied with.
                        projectTemplateClone = ProjectCache.Instance.GetDefaultBareProjectTemplate().GetTransientCopy(new LongStringDataInfo.LongStringDataResolver(ConfigCacheDataManager.GetLongStringData));
                        projectTemplateClone.IsDefault = false;
                        // Every base-object template whose runtime type name differs from
                        // TestJobExecutionTemplate gets an empty JSON array as web layout; the
                        // match is on the type name string, so only that exact type keeps its
                        // layout.
                        projectTemplateClone.GetBaseObjectTemplates().ToList().ForEach(bot =>
                        {
                            if (bot.GetType().Name != nameof(TestJobExecutionTemplate))
                            {
                                // we need to keep the test job exec template untouched for jenkins integration load test results xml.
                                bot.LayoutWebJSON = "[]";
                            }
                        });
                    }
                }

                // SaveProject reports a copy job id through the out parameter; the response
                // carries it next to the new project id.
                projectId = ServerProjectManager.SaveProject(new Project()
                {
                    Name = _projectName, ProjectTemplate = projectTemplateClone
                }, _sourceProjectId, _copyItems, operationRights.CustomerId, operationRights.UserId, out copyJobId);

                return new CreateProjectResponse { ProjectId = projectId, CopyJobId = copyJobId };
            }
            throw new PermissionException(permissionCheckResult);
        }

        /// <summary>
        /// M_Admn_Conf_Proj_TP::M_conf_Static_T_SepTempl_params__on_this_Projec_to_aosp_RE_in_C
        /// </summary>
        public int SeparateProjectTemplate(int _projectId)
        {
            // Project-scoped rights are used here, so the configure check applies to this project
            // only.
            UserRightsInProject operationRights = ServerRightsManager.GetUserRightsInProject(_projectId);
            PermissionCheckResult permissionCheckResult = operationRights.AllowConfigureProject();

            if (permissionCheckResult == PermissionCheckResult.Granted)
            {
                using (ReadWriteSessionScope session = new ReadWriteSessionScope())
                {
                    // The id produced by the separation is returned only after Commit has run.
                    int projectId = ServerProjectManager.SeparateProjectTemplate(_projectId, operationRights.UserId);

                    session.Commit();
                    return projectId;
                }
            }
            else
            {
                throw new PermissionException(permissionCheckResult);
            }
        }

        /// <summary>
        /// Compares the profile fields of the stored and the incoming user and returns the names of
        /// those that differ, in a fixed order; SaveUsersAndProjectAssignments passes the list to
        /// the user-update audit entry.
        /// </summary>
        private static IList<string> GetUserDifferences(User previous, User current)
        {
            List<string> diffFields = new List<string>();

            if (previous == null)
            {
                // looks like new user, just return empty diff
                return diffFields;
            }

            // A string field counts as changed when the old value is non-null and not Equals the
            // new one, or the old value is null and the new one is not; null to null is no change.
            // For example FirstName "Ann" to null adds "FirstName", null to null adds nothing.
            if ((previous.UserName != null && !previous.UserName.Equals(current.UserName)) ||
                (previous.UserName == null && current.UserName != null))
            {
                diffFields.Add("UserName");
            }
            if ((previous.FirstName != null && !previous.FirstName.Equals(current.FirstName)) ||
                (previous.FirstName == null && current.FirstName != null))
            {
                diffFields.Add("FirstName");
            }
            if ((previous.Surname != null && !previous.Surname.Equals(current.Surname)) ||
                (previous.Surname == null && current.Surname != null))
            {
                diffFields.Add("Surname");
            }
            if ((previous.Email != null && !previous.Email.Equals(current.Email)) ||
                (previous.Email == null && current.Email != null))
            {
                diffFields.Add("Email");
            }
            if ((previous.Phone != null && !previous.Phone.Equals(current.Phone)) ||
                (previous.Phone == null && current.Phone != null))
            {
                diffFields.Add("Phone");
            }
            // Pictures are compared by checksum, and only two non-null pictures with different
            // checksums or a null-to-picture change count; a picture that goes from set to null is
            // not listed.
            if ((previous.Picture != null && current.Picture != null && previous.Picture.CheckSum != current.Picture.CheckSum) ||
                (previous.Picture == null && current.Picture != null))
            {
                diffFields.Add("Picture");
            }
            if ((previous.Position != null && !previous.Position.Equals(current.Position)) ||
                (previous.Position == null && current.Position != null))
            {
                diffFields.Add("Position");
            }
            return diffFields;
        }

        public void SetUserPassword(int _userId, string _newPassword)
        {
            UserRightsInCustomer operationRights = ServerRightsManager.GetUserRightsInCustomer();
            // Both checks run inside the write scope and both are required: editing this user and
            // configuring customer roles; either failure throws before the user is looked up.
            using (ReadWriteSessionScope session = new ReadWriteSessionScope())
            {
                PermissionCheckResult userEditPermissionCheckResult = operationRights.AllowEditUser(_userId, operationRights.CustomerId);
                if (userEditPermissionCheckResult != PermissionCheckResult.Granted)
                {
                    throw new PermissionException(userEditPermissionCheckResult);
                }

                PermissionCheckResult permissionCheckResult = operationRights.AllowConfigureCustomerRoles();
                if (permissionCheckResult != PermissionCheckResult.Granted)
                {
                    throw new PermissionException("No permission to set user password", permissionCheckResult);
                }

                // A one-element id list is queried; a null or empty result becomes
                // ObjectNotFoundException, and Single then takes the one match.
                IList<User> users = UserDataManager.GetUsersByIds(new List<int> { _userId });
                if (users.IsNullOrEmpty())
                {
                    throw new ObjectNotFoundException("The user does not exist");
                }

                // The caller's customer id is passed to the password change together with the
                // loaded user object.
                ServerUserManager.SetUserPassword(users.Single(), _newPassword, operationRights.CustomerId);

                session.Commit();
            }
        }

        public void ChangeUserPhoto(int _userId, ScreenShot userPhoto)
        {
            UserRightsInCustomer operationRights = ServerRightsManager.GetUserRightsInCustomer();

            // Only AllowEditUser is needed here, unlike SetUserPassword, which also demands the
            // customer-role right.
            PermissionCheckResult userEditPermissionCheckResult = operationRights.AllowEditUser(_userId, operationRights.CustomerId);
            if (userEditPermissionCheckResult != PermissionCheckResult.Granted)
            {
                throw new PermissionException(userEditPermissionCheckResult);
            }

            using (ReadWriteSessionScope session = new ReadWriteSessionScope())
            {
                _userDataManager.SetUserPhoto(_userId, userPhoto);

                // A user-changed SignalR event naming this user as modified, with the deleted and
                // renamed lists set to null, is registered in this scope before Commit.
                var signalREvent = SignalRCachedContentChangedManager.GetInstanceInCallContext();
                var cachedContentChangedUserSignalREvent = new CachedContentChangedUserSignalREvent(operationRights.CustomerId);
                cachedContentChangedUserSignalREvent.DeletedUsers = null;
                cachedContentChangedUserSignalREvent.ModifiedUsers = new List<int> { _userId };
                cachedContentChangedUserSignalREvent.RenamedUsers = null;
                signalREvent.RegisterEvent(cachedContentChangedUserSignalREvent);

                session.Commit();
            }
        }

        /// <summary>
        /// Stores the user's list
        /// </summary>
        /// <param name="_changedUsers">A list of users</param>
        public void SaveUsersAndProjectAssignments(IList<UserWithProfile> _changedUsers, IList<ProjectUserAssignment> _changedProjectAssignments, IList<Role> _rolesToSave, IList<RoleReplacement> _rolesToDelete, IList<User> _changedCustomerAdmins, bool _sendNotification = true)
        {
            // Rights come from the injected manager; every permission check below reads this one
            // rights object.
            IUserRightsInCustomer operationRights = _serverRightsManager.GetUserRightsInCustomer();

            // Drops entries that are both new (Id 0) and flagged deleted, since such a user was
            // never stored. For example {Id 0, Deleted} is removed, {Id 0, not deleted} and {Id 5,
            // Deleted} are kept.
            _changedUsers = _changedUsers.Where(u => !u.User.Deleted || u.User.Id != 0).ToList();

            PermissionCheckResult permissionCheckResult;

            // The role right is demanded only when roles are really saved or deleted; null or
            // empty lists skip the check.
            if (!_rolesToDelete.IsNullOrEmpty() || !_rolesToSave.IsNullOrEmpty())
            {
                PermissionCheckResult checkResult = operationRights.AllowConfigureRoles();
                if (checkResult != PermissionCheckResult.Granted)
                {
                    throw new PermissionException("No permission to configure roles", checkResult);
                }
            }

            // Any non-null customer-admin list, even an empty one, requires the customer-role
            // right.
            if (_changedCustomerAdmins != null)
            {
                PermissionCheckResult checkResult = operationRights.AllowConfigureCustomerRoles();
                if (checkResult != PermissionCheckResult.Granted)
                {
                    throw new PermissionException("No permission to configure roles", checkResult);
                }
            }

            // The baseline right to configure users is required on every call, whatever the lists
            // contain.
            permissionCheckResult = operationRights.AllowConfigureAnyUsers();

            if (permissionCheckResult != PermissionCheckResult.Granted)
            {
                throw new PermissionException(permissionCheckResult);
            }

            if (!_changedProjectAssignments.IsNullOrEmpty())
            {
                // Each assignment's role may grant no permission beyond what the caller holds at
                // that project and folder, unless the caller may configure customer roles.
                foreach (ProjectUserAssignment projectUserAssignment in _changedProjectAssignments)
                {
                    // permissions of the target user have to be equal or subset of the target user role
                    // permission to edit user permissions yet will be checked when whole users list is saved
                    Permissions currentPermissionsInProject = operationRights.GetPermissionsForProjectIdAndFolderId(projectUserAssignment.ProjectId, projectUserAssignment.FolderId);
                    // Substract yields the permissions the role has and the caller lacks there;
                    // role {Read, Edit} against caller {Read} leaves {Edit}, which rejects a
                    // caller without the customer-role right.
                    Permissions permissionDiff = projectUserAssignment.Role.Permissions.Substract(currentPermissionsInProject);
                    // The customer-role check is evaluated again for every assignment, although
                    // its result does not depend on the assignment.
                    bool customerAdmin = operationRights.AllowConfigureCustomerRoles() == PermissionCheckResult.Granted;
                    if (!permissionDiff.IsEmpty() && !customerAdmin)
                    {
                        // The warning log lists the missing permissions by name, while the
                        // exception carries only user, project, folder and role name.
                        _Log.WarnFormat("Not allowed to set assignment of userId:{0} with role:{1} in ProjectId:{2}, FolderId:{3} due to following permissions: {4}", projectUserAssignment.User.Id, projectUserAssignment.Role.Name, projectUserAssignment.ProjectId, projectUserAssignment.FolderId, string.Join(",", permissionDiff.Select(perm => perm.ToString())));
                        string message = $"Not allowed to set assignment of userId:{projectUserAssignment.User.Id} with roleId:{projectUserAssignment.Role.Name} in ProjectId:{projectUserAssignment.ProjectId}, FolderId:{projectUserAssignment.FolderId}";
                        throw new InvalidProjectAssignmentException(projectUserAssignment.User.Id, projectUserAssignment.ProjectId, projectUserAssignment.FolderId, projectUserAssignment.Role.Name, message);
                    }
                }
            }
            // Maps id to the stored version of each existing user, read before any change, so the
            // loop below compares incoming objects with the database state.
            Dictionary<int, User> existingUsers = new Dictionary<int, User>();

            // Collects users already deleted in the database and, later, users deleted by this
            // call; the list drives assignment skipping, dashboard removal and the SignalR event.
            List<int> deletedUserIds = new List<int>(); // we fill this list with users that are deleted
            List<int> renamedUserIds = new List<int>(); // fill this list with users who had the fullname changed
            // The pre-change state is read in its own read-only scope, closed before the write
            // scope opens.
            using (ISessionScope session = _sessionScopeProvider.CreateReadOnlySessionScope())
            {
                foreach (UserWithProfile userWithProfile in _changedUsers)
                {
                    if (userWithProfile.User.Id != 0)
                    {

                        // Session.Get returns the stored user; Dictionary.Add throws
                        // ArgumentException if the same id appears twice in _changedUsers.
                        User previousVersion = session.Session.Get<User>(userWithProfile.User.Id);

                        existingUsers.Add(previousVersion.Id, previousVersion);

                        // Users already deleted in the database are recorded here, so the loop
                        // below does not anonymise them again and their project assignments are
                        // skipped.
                        if (previousVersion.Deleted)
                        {
                            deletedUserIds.Add(previousVersion.Id);
                        }

                        // FullName is compared with string.Equals, so null against null is no
                        // rename; only existing users can end up in the renamed list.
                        if (!string.Equals(previousVersion.FullName, userWithProfile.User.FullName))
                        {
                            renamedUserIds.Add(previousVersion.Id);
                        }
                    }
                }
            }

            // All writes of this call, including users, roles, assignments, version counters and
            // events, belong to this one scope and are committed together at the end.
            using (IReadWriteSessionScope session = _sessionScopeProvider.CreateReadWriteSessionScope())
            {
                // Collects projects of users whose status changed; those projects also get a
                // project-users SignalR event although no assignment in them was edited.
                List<int> supplementaryProjects = new List<int>();

                // get default screenshot object once
                ScreenShotInfo defaultScreenShotInfo = _attachmentDataManager.GetUserDefaultScreenShotInfo();

                // Each role to save is loaded by id before anything is written; the loaded value
                // is discarded, so the call matters only through any exception it raises.
                if (_rolesToSave != null)
                {
                    foreach (Role role in _rolesToSave)
                    {
                        // check roles merging errors (after unsuccessful merges role might be deleted)
                        session.Session.Get<Role>(role.Id);
                    }
                }

                foreach (UserWithProfile userWithProfile in _changedUsers)
                {
                    User user = userWithProfile.User;

                    // TryGetValue leaves previous null for new users, which GetUserDifferences and
                    // the log branches below treat as creation.
                    existingUsers.TryGetValue(user.Id, out User previous);

                    // For users deleted before this call, the Deleted flag is forced back to true
                    // only when the caller's customer role id is 1; for other callers the incoming
                    // flag stays as sent.
                    if (deletedUserIds.Contains(user.Id))
                    {
                        // it is mistake to try to delete the connection admin/super admin
                        if (operationRights.CustomerRole.Id == 1)
                        {
                            user.Deleted = true;
                        }
                    }
                    else if (user.Deleted)
                    {
                        // A first deletion anonymises the user: user name and email cleared, names
                        // set to N/A, the picture reset to the default, and the id recorded for
                        // dashboard removal and the SignalR event.
                        deletedUserIds.Add(user.Id);
                        user.UserName = null;
                        user.FirstName = "N/A";
                        user.Surname = "N/A";
                        user.Email = null; // remove email - otherwise username recycling is disabled because of uniqueness constraint
                        user.Picture = defaultScreenShotInfo;
                    }

                    // isNew and the field differences are captured before SaveUser runs, so the
                    // audit choice below uses the state from before the save.
                    bool isNew = user.Id == 0;
                    // For a user deleted in this call the diff includes the anonymised fields, but
                    // the update entry below is skipped for deleted users.
                    IList<string> previousUserDifferences = GetUserDifferences(previous, user);

                    // At most one of these three log branches runs: a fresh deletion, a creation,
                    // or a status change; a fresh deletion that also changes status is logged only
                    // as a deletion.
                    if (user.Deleted && previous != null && !previous.Deleted)
                    {
                        // delete
                        _serverOperationLogManager.SaveOperationLog(OperationLog.PrepareLogAdminUsersUserDelete(ServerOperationLogManager.LogUserResolver, operationRights.CustomerId, user.Id));
                        _Log.WarnFormat("User {0} (Id:{1}) has been deleted by user with id: {2}", previous.UserName, previous.Id, operationRights.UserId);
                    }
                    else if (user.Id == 0)
                    {
                        // create
                        _Log.WarnFormat("User {0} has been added by user with id: {1}", user.UserName, operationRights.UserId);
                    }
                    else if (previous != null && user.UserStatus != previous.UserStatus)
                    {
                        // status update
                        if (user.UserStatus == UserStatus.Locked)
                        {
                            // Only the Locked and Active statuses have audit entries; any other
                            // status change is recorded only in the text log below.
                            _serverOperationLogManager.SaveOperationLog(OperationLog.PrepareLogAdminUsersUserDeactivate(ServerOperationLogManager.LogUserResolver, operationRights.CustomerId, user.Id));
                        }
                        else if (user.UserStatus == UserStatus.Active)
                        {
                            _serverOperationLogManager.SaveOperationLog(OperationLog.PrepareLogAdminUsersUserActivate(ServerOperationLogManager.LogUserResolver, operationRights.CustomerId, user.Id));
                        }
                        _Log.WarnFormat("Status of user {0} (Id:{1}) has been changed from {2} to {3} by user with id: {4}",
                            previous.UserName, previous.Id, previous.UserStatus, user.UserStatus, operationRights.UserId);
                    }

                    // With a customer-admin list, SaveUser receives true or false depending on
                    // whether the list contains this user by equality; without a list it receives
                    // null.
                    if (_changedCustomerAdmins != null)
                    {
                        _serverUserManager.SaveUser(user, operationRights, _changedCustomerAdmins.Contains(user), _sendNotification);
                    }
                    else
                    {
                        _serverUserManager.SaveUser(user, operationRights, null, _sendNotification);
                    }

                    // Creation and update audit entries are written after SaveUser, so they carry
                    // the id the user has after saving.
                    if (isNew)
                    {
                        _serverOperationLogManager.SaveOperationLog(OperationLog.PrepareLogAdminUsersUserCreate(ServerOperationLogManager.LogUserResolver, operationRights.CustomerId, user.Id));
                    }
                    else if (previousUserDifferences.Count > 0 && !user.Deleted)
                    {
                        _serverOperationLogManager.SaveOperationLog(OperationLog.PrepareLogAdminUsersUserUpdate(ServerOperationLogManager.LogUserResolver, previous, user, operationRights.CustomerId, user.Id, previousUserDifferences));
                    }

                    // Any user that is not Active, or is deleted, loses its sessions in this
                    // customer, including users whose status did not change in this call.
                    if (user.UserStatus != UserStatus.Active || user.Deleted)
                    {
                        SecurityManager.RemoveSessionsByUserAndCustomer(user.Id, operationRights.CustomerId);
                    }

                    // Status changes update the status of the user's existing project assignments;
                    // this and the profile deletion below need the stored version, so new users
                    // skip them.
                    if (previous != null && user.UserStatus != previous.UserStatus)
                    {
                        ServerUserManager.UpdateStatusOfExistingProfileAssignments(user); // update status of assignments in projects
                    }

                    if (previous != null && !previous.Deleted && user.Deleted)
                    {
                        ServerUserManager.DeleteProfileAssignments(user);
                    }

                    // A null AssignedProfiles list leaves profile assignments alone, while a
                    // non-null list, even empty, is passed on to be saved.
                    if (userWithProfile.AssignedProfiles != null)
                    {
                        // there is a possibility that all profile assignments are new or not changed
                        ServerUserManager.SaveUserProfileAssignments(operationRights.CustomerId, user, userWithProfile.AssignedProfiles);
                    }

                    // Project ids are distinct per user but can repeat across users; the Union
                    // before the SignalR events removes repeats.
                    if (previous != null && user.UserStatus != previous.UserStatus)
                    {
                        List<int> projectIds = RightsManagementDataManager.GetProjectUserAssignmentsForUserId(user.Id).Select(pua => pua.ProjectId).Distinct().ToList();
                        supplementaryProjects.AddRange(projectIds);
                    }
                }

                if (_rolesToSave != null)
                {
                    // Roles are saved after the users. Built-in and default roles are skipped, and
                    // every other role is made a project-only role of the caller's customer before
                    // it is merged.
                    foreach (Role role in _rolesToSave)
                    {
                        if (!Dto.RightsManagement.Role.IsHardCodedRole(role) && !role.IsDefault) // save only no built in roles and not default roles
                        {
                            role.AvailableInProject = true;
                            role.AvailableInCustomer = false;
                            role.CustomerId = operationRights.CustomerId;
                            // Merge returns the persistent instance; its id is copied back onto
                            // the incoming Role object, which for a new role still carries id 0.
                            Role merged = session.Merge(role) as Role;
                            role.Id = merged.Id;
                        }
                    }
                }
                // Used as a set of touched project ids, key equal to value; it limits
                // AllowConfigureUsers to one check per project and drives role replacement and the
                // ProjectUsersVersion increment.
                Dictionary<int, int> changedProjectIdsMap = new Dictionary<int, int>();
                if (_changedProjectAssignments != null && _changedProjectAssignments.Count > 0)
                {
                    // The any-users right is checked again here, inside the write scope, before
                    // assignments are touched.
                    permissionCheckResult = operationRights.AllowConfigureAnyUsers();
                    if (permissionCheckResult != PermissionCheckResult.Granted)
                    {
                        throw new PermissionException(permissionCheckResult);
                    }

                    // Read after the role merges above; an assignment whose role id is not a key
                    // of this map is rejected below.
                    Dictionary<int, Role> mergedRolesMap = new Dictionary<int, Role>();
                    foreach (Role mergedRole in RightsManagementDataManager.GetRolesForProjectsInCustomer(operationRights.CustomerId))
                    {
                        mergedRolesMap[mergedRole.Id] = mergedRole;
                    }

                    // ensure we have necessary permission to set new project assignments
                    foreach (ProjectUserAssignment projectUserAssignment in _changedProjectAssignments)
                    {
                        // Only the first assignment of each project triggers AllowConfigureUsers.
                        // For example three assignments in projects 4, 4 and 9 cause two checks.
                        if (!changedProjectIdsMap.TryGetValue(projectUserAssignment.ProjectId, out _))
                        {
                            permissionCheckResult = operationRights.AllowConfigureUsers(projectUserAssignment.ProjectId);
                            if (permissionCheckResult != PermissionCheckResult.Granted)
                            {
                                throw new PermissionException(permissionCheckResult);
                            }
                            changedProjectIdsMap[projectUserAssignment.ProjectId] = projectUserAssignment.ProjectId;
                        }
                    }

                    // save new/updated project assignments
                    foreach (ProjectUserAssignment projectUserAssignment in _changedProjectAssignments)
                    {
                        // Assignments for users deleted before or during this call are passed over
                        // without error, not rejected.
                        if (!deletedUserIds.Contains(projectUserAssignment.User.Id) && !projectUserAssignment.User.Deleted) // avoid creation of assignments for deleted users (only read when we filled this set)
                        {
                            // The target user must belong to some customer, and the caller must be
                            // allowed to edit that user in that customer.
                            int? customerId = RightsManagementDataManager.GetCustomerIdForUserId(projectUserAssignment.User.Id);
                            if (!customerId.HasValue)
                            {
                                throw new PermissionException("User " + projectUserAssignment.User.Id + " is not associated with any customer.");
                            }
                            permissionCheckResult = operationRights.AllowEditUser(projectUserAssignment.User.Id, customerId.Value);
                            if (permissionCheckResult != PermissionCheckResult.Granted)
                            {
                                throw new PermissionException(permissionCheckResult);
                            }
                            ProjectUserAssignment previousAssignment;
                            // An existing assignment is reloaded from the session and changed in
                            // place; a new one (Id 0) is saved as the incoming object itself.
                            if (projectUserAssignment.Id != 0)
                            {
                                previousAssignment = session.Session.Get<ProjectUserAssignment>(projectUserAssignment.Id);
                            }
                            else
                            {
                                previousAssignment = projectUserAssignment;
                            }

                            if (projectUserAssignment.Role.Id == Dto.RightsManagement.Role.NotAssignedRole.Id) // handle special role for cleaning assignments
                            {
                                // remove this assignment
                                if (previousAssignment.Id != 0)
                                {
                                    // Removing a stored assignment deletes it and logs the
                                    // unassignment with the project name and, for a folder other
                                    // than the root, the folder name; an unassign request for an
                                    // unsaved assignment does nothing.
                                    session.Session.Delete(previousAssignment);
                                    Project project = ProjectDataManager.GetProjectById(projectUserAssignment.ProjectId, false);
                                    String folderName = null;
                                    if (projectUserAssignment.FolderId != 0)
                                    {
                                        folderName = ProjectDataManager.GetProjectFolder(projectUserAssignment.FolderId).Name;
                                    }
                                    this._serverOperationLogManager.SaveOperationLog(OperationLog.PrepareLogAdminUsersUserUnassignProject(ServerOperationLogManager.LogUserResolver, operationRights.CustomerId, previousAssignment.User.Id, project.Id, project.Name, projectUserAssignment.Role.Id, projectUserAssignment.Role.Name, folderName));
                                }
                            }
                            else
                            {
                                // isNew is taken before SaveOrUpdate so the log can tell a new
                                // assignment from an update.
                                bool isNew = previousAssignment.Id == 0;
                                Role mergedRole;
                                if (!mergedRolesMap.TryGetValue(projectUserAssignment.Role.Id, out mergedRole))
                                {
                                    // The role must be one of the customer's project roles read
                                    // above; otherwise a plain Exception aborts the whole call
                                    // before Commit.
                                    throw new Exception("Trying to assigned role which is unavailiable project");
                                }

                                // Only ProjectId and Role are copied from the request onto a
                                // reloaded assignment; FolderId and User on the stored record stay
                                // as they were.
                                previousAssignment.ProjectId = projectUserAssignment.ProjectId;
                                previousAssignment.Role = mergedRole;

                                // Folder id 0 stands for the project root, so folderName stays
                                // null for root assignments in the log entries below.
                                session.SaveOrUpdate(previousAssignment);

                                Project project = ProjectDataManager.GetProjectById(projectUserAssignment.ProjectId, false);
                                String folderName = null;
                                if (projectUserAssignment.FolderId != 0)
                                {
                                    folderName = ProjectDataManager.GetProjectFolder(projectUserAssignment.FolderId).Name;
                                }
                                if (isNew)
                                {
                                    this._serverOperationLogManager.SaveOperationLog(OperationLog.PrepareLogAdminUsersUserAssignProject(ServerOperationLogManager.LogUserResolver, operationRights.CustomerId, previousAssignment.User.Id, project.Id, project.Name, projectUserAssignment.Role.Id, projectUserAssignment.Role.Name, folderName));
                                }
                                else
                                {
                                    this._serverOperationLogManager.SaveOperationLog(OperationLog.PrepareLogAdminUsersUserProjectAssignmentUpdate(ServerOperationLogManager.LogUserResolver, operationRights.CustomerId, previousAssignment.User.Id, project.Id, project.Name, projectUserAssignment.Role.Id, projectUserAssignment.Role.Name, folderName));
                                }
                            }
                        }
                    }
                }
                // Role replacement runs after assignment changes and receives the map of touched
                // projects; it runs even when no assignments were passed, with an empty map.
                if (_rolesToDelete != null)
                {
                    // process replacement of roles 
                    ProjectDataManager.ReplaceProjectRoles(_rolesToDelete, changedProjectIdsMap);
                }

                // make all tree modifications distinct by project - so that signalr event is sent only once per each project
                foreach (int projectId in changedProjectIdsMap.Values)
                {
                    // Each touched project's ProjectUsersVersion rises by one;
                    // GetVisibleProjectsAndUsersByUser compares this counter with the client's
                    // copy to decide whether project users are sent again.
                    Project prj = ProjectDataManager.GetProjectById(projectId, false);
                    prj.ProjectUsersVersion++;
                    session.SaveOrUpdate(prj);
                }

                // The license user limit is checked after all saves in this scope; if it throws,
                // Commit below is never reached.
                _serverUserManager.EnsureMaxUserCount(operationRights.CustomerId, this._serverLicenseManager.GetLicenseInfoForCustomer(operationRights.CustomerId, true));

                // needs to be after user saving / updating
                if (deletedUserIds.Count > 0 || _changedUsers.Count > 0)
                {
                    /* OperationLog.ObjectProjectId = NULL while removing the user in
                    Admin -> Users | Project assignments.
                    Sending server side events via SignalR will prepare the display in the project for
                    a refresh of the user list afterwards.
                    */
                    deletedUserIds.ForEach(userId =>
                    {
                        // Dashboards of every id in deletedUserIds are removed, including users
                        // that were already deleted before this call.
                        ServerDashboardNGManager.DeleteUserDashboards(userId);
                    });

                    // One user-changed event for the customer carries the deleted, modified and
                    // renamed user ids collected above.
                    SignalRCachedContentChangedManager.GetInstanceInCallContext().RegisterEvent(
                          new CachedContentChangedUserSignalREvent(operationRights.CustomerId)
                          {
                              DeletedUsers = deletedUserIds,
                              ModifiedUsers = _changedUsers.Select(u => u.User.Id).ToList(),
                              RenamedUsers = renamedUserIds
                          });
                }

                // Union removes duplicates, so each project gets one event even when reached
                // through both paths. For example map {4, 9} and supplementary {9, 9, 12} give
                // events for 4, 9 and 12.
                foreach (int affectedProjectId in changedProjectIdsMap.Values.Distinct().Union(supplementaryProjects))
                {
                    Project affectedProject = ProjectDataManager.GetProjectById(affectedProjectId, false);

                    SignalRCachedContentChangedManager.GetInstanceInCallContext().RegisterEvent(
                          new CachedContentChangedProjectUsersSignalREvent(affectedProject.CustomerId) { ModifiedProjects = new[] { affectedProject.Id } });
                }

                // A role event is sent only when the role lists held entries.
                if ((_rolesToDelete != null && _rolesToDelete.Count > 0) || (_rolesToSave != null && _rolesToSave.Count > 0))
                {
                    SignalRCachedContentChangedManager.GetInstanceInCallContext().RegisterEvent(new CachedContentChangedRoleSignalREvent(operationRights.CustomerId));
                }

                // Commit comes last, after every check, save and event registration above has
                // passed.
                session.Commit();
            }
        }

        /// <summary>
        /// Obtains the projects visible by the user.
        /// </summary>
        /// <param name="_knownProjects">Projects that the user already built in the project tree</param>
        /// <param name="_visibleProjects">Projects the user has permissions to access</param>
        /// <param name="_visibleUsers">Users connected to the licensed projects</param>
        /// <param name="_userRights">Detailed user rights</param>
        public void GetVisibleProjectsAndUsersByUser(IList<Project> _knownProjects, out IList<Project> _visibleProjects, out IList<User> _visibleUsers, out UserRightsInCustomer _userRights)
        {
            // Builds what the client needs for its project tree: the users it may see and, per
            // assigned project, a project object filled only with the containers that changed
            // since the client's copy.
            _Log.Debug("GetVisibleProjectsAndUsersByUser: starting...");

            _userRights = ServerRightsManager.GetUserRightsInCustomer();
            _Log.Debug("GetVisibleProjectsAndUsersByUser: after GetUserRightsInCustomer()");

            // Indexes the client's known projects by id; a later entry with the same id overwrites
            // the earlier one.
            Dictionary<int, Project> knownProjectsById = new Dictionary<int, Project>();
            if (_knownProjects != null)
            {
                foreach (Project prj in _knownProjects)
                {
                    knownProjectsById[prj.Id] = prj;
                }
            }

            using (new ReadOnlySessionScope())
            {
                // first obtain users
                if (_userRights.AllowViewAllCustomerUsers() == PermissionCheckResult.Granted)
                {
                    // With the view-all right every user of the customer is returned; otherwise
                    // only users of projects the caller is assigned to.
                    _visibleUsers = UserDataManager.GetUsersByCustomerId(_userRights.CustomerId, true); // we don't need assignment status here
                }
                else
                {
                    // projectIds may contain repeats when the caller has several assignments in
                    // one project, for example at the root and in a folder.
                    List<int> projectIds = new List<int>();
                    foreach (var projAssignment in _userRights.ProjectAssignments)
                    {
                        projectIds.Add(projAssignment.ProjectId);
                    }
                    _visibleUsers = UserDataManager.GetUsersByProjectIds(projectIds, true);
                }

                var visibleProjects = new List<Project>();

                // prepare project tree info
                if (_userRights.ProjectAssignments.Count > 0)
                {
                    // One entry per assignment is added, so a project in which the caller has two
                    // assignments appears twice in the result.
                    foreach (ProjectUserAssignment projAssignment in _userRights.ProjectAssignments)
                    {
                        // Fresh project info from the database; its version counters are compared
                        // with the client's known copy below.
                        Project updatedProject = ProjectDataManager.GetProjectInfoById(projAssignment.ProjectId);
                        if (knownProjectsById.TryGetValue(projAssignment.ProjectId, out Project knownProject))
                        {
                            // The current template version is read for the template id the client
                            // knows, to tell an edited template from an unchanged one.
                            int templateVersion = ProjectDataManager.GetProjectTemplateVersion(NHibernateHelper.GetCurrentSession(), knownProject.ProjectTemplate.Id);
                            // Each differing version counter adds its container flag. For example
                            // tree version 7 against the client's 6 with equal users and template
                            // versions fills only ProjectTree.
                            ProjectContainers containers = ProjectContainers.None;
                            if (updatedProject.ProjectTreeVersion != knownProject.ProjectTreeVersion)
                            {
                                containers |= ProjectContainers.ProjectTree;
                            }
                            if (updatedProject.ProjectUsersVersion != knownProject.ProjectUsersVersion)
                            {
                                containers |= ProjectContainers.ProjectUsers;
                            }
                            if (updatedProject.ProjectSubTemplatesVersion != knownProject.ProjectSubTemplatesVersion)
                            {
                                containers |= ProjectContainers.ProjectSubTemplates;
                            }
                            // A different template id or a new version of the same template both
                            // cause the complete template to be sent again.
                            if ((updatedProject.ProjectTemplate.Id != knownProject.ProjectTemplate.Id) || (templateVersion != knownProject.ProjectTemplate.Version))
                            {
                                containers |= ProjectContainers.CompleteProjectTemplate;
                            }

                            ProjectCache.Instance.PopulateProject(updatedProject, containers);
                        }
                        else
                        {
                            // Projects the client does not know yet are filled with all four
                            // containers.
                            ProjectCache.Instance.PopulateProject(updatedProject, ProjectContainers.ProjectTree | ProjectContainers.CompleteProjectTemplate | ProjectContainers.ProjectSubTemplates | ProjectContainers.ProjectUsers);
                        }

                        visibleProjects.Add(updatedProject);
                    }
                }

                _visibleProjects = visibleProjects;
            }
        }

        /// <summary>
        /// No specific right is demanded here beyond the access check made by
        /// GetUserRightsInProject, whose result is not used.
        /// </summary>
        public Project GetProjectById(int _projectId, bool _eagerInitialization)
        {
            // call this to check project permission before continuing...
            ServerRightsManager.GetUserRightsInProject(_projectId);
            using (new ReadOnlySessionScope())
            {
                return ProjectDataManager.GetProjectById(_projectId, _eagerInitialization);
            }
        }

        public Project GetProjectWithContainersById(int _projectId, ProjectContainers _toGet)
        {
            // call this to check project permission before continuing...
            ServerRightsManager.GetUserRightsInProject(_projectId);
            using (new ReadOnlySessionScope())
            {
                Project project = ProjectDataManager.GetProjectById(_projectId, false);
                // Only the requested containers are filled into the project before it is returned.
                ProjectCache.Instance.PopulateProject(project, _toGet);
                return project;
            }
        }

        /// <summary>
        /// A blank or null name is reported as not unique without a query; other names are trimmed
        /// before the lookup, unlike the create methods, which compare the untrimmed name.
        /// </summary>
        public bool IsProjectNameUnique(string _newName)
        {
            UserRightsInCustomer operationRights = ServerRightsManager.GetUserRightsInCustomer();
            PermissionCheckResult permissionCheckResult = operationRights.AllowConfigureAnyProject();
            // Same bypass as project creation: EverybodyCanCreateProjects allows the check even
            // without the configure right.
            if (permissionCheckResult == PermissionCheckResult.Granted || _serverDescriptorManager.GetServerDescriptor().EverybodyCanCreateProjects)
            {
                bool unique = true;
                if (_newName == null || _newName.Trim() == "")
                {
                    unique = false;
                }
                else
                {
                    using (new ReadOnlySessionScope())
                    {
                        if (ProjectDataManager.GetProjectByName(_newName.Trim()) != null)
                        {
                            unique = false;
                        }
                    }
                }
                return unique;
            }
            else
            {
                throw new PermissionException(permissionCheckResult);
            }
        }

        /// <summary>
        /// Listing names needs the configure-any-project right; the EverybodyCanCreateProjects
        /// bypass does not apply here.
        /// </summary>
        public IList<String> GetProjectNamesListByCustomer()
        {
            var operationRights = ServerRightsManager.GetUserRightsInCustomer();
            var permissionCheckResult = operationRights.AllowConfigureAnyProject();
            if (permissionCheckResult == PermissionCheckResult.Granted)
            {
                using (new ReadOnlySessionScope())
                {
                    return ProjectDataManager.GetProjectNamesInCustomer(operationRights.CustomerId);
                }
            }

            throw new PermissionException(permissionCheckResult);
        }

        /// <summary>
        /// Users with role _security and _read have to be able to execute function
        /// </summary>
        public IList<String> GetProjectFolderNamesByParent(int _parentId, int _projectId)
        {
            // Tree management is checked on the parent folder whose children are listed.
            PermissionCheckResult permissionCheckResult = ServerRightsManager.GetUserRightsInProject(_projectId).AllowTreeManagement(_parentId);
            if (permissionCheckResult == PermissionCheckResult.Granted)
            {
                using (new ReadOnlySessionScope())
                {
                    return ProjectDataManager.GetProjectFolderNamesByParentId(_parentId, _projectId);
                }
            }

            throw new PermissionException(permissionCheckResult);
        }

        /// <summary>
        ///   Creates a new project folder.
        /// </summary>
        /// <param name = "_projectFolder">The new project folder.</param>
        /// <returns>the new ID</returns>
        public int CreateProjectFolder(ProjectFolder _projectFolder)
        {
            // Rights are resolved for the project id carried on the incoming folder object.
            var operationRights = ServerRightsManager.GetUserRightsInProject(_projectFolder.ProjectId);
            // Only unsaved folders are accepted; the id assigned by SaveOrUpdate is what the
            // method returns.
            if (_projectFolder.Id != 0)
            {
                throw new ArgumentException("Only new folders allowed (Id:0)");
            }

            using (new ReadOnlySessionScope())
            {
                // The duplicate-name check is an exact match among siblings of the same parent,
                // run in its own read-only scope before the permission check.
                if (ProjectDataManager.GetProjectFolderNamesByParentId(_projectFolder.ParentProjectFolderId, _projectFolder.ProjectId).Contains(_projectFolder.Name))
                {
                    throw new InvalidOperationException("New folder cannot be created. A folder with the same name already exists in the parent folder.");
                }
            }

            // Creating a folder needs tree management on the parent folder, not on the new folder.
            PermissionCheckResult permissionCheckResult = operationRights.AllowTreeManagement(_projectFolder.ParentProjectFolderId);
            if (permissionCheckResult == PermissionCheckResult.Granted)
            {
                using (var session = new ReadWriteSessionScope())
                {
                    session.SaveOrUpdate(_projectFolder);
                    // The new folder is handed to the tree cache before the folder path for the
                    // audit entry is built.
                    ProjectTreeCache.Instance.AcceptNewFolder(operationRights.CustomerId, _projectFolder);

                    // The folder tree service is cast with as to the server-side type; the logged
                    // path is the project name followed by the flattened folder path.
                    ServerSideFolderTreeService folderTreeService = ServiceLocator.ServiceProvider.GetRequiredService<IFolderTreeService>() as ServerSideFolderTreeService;
                    String folderPath = ProjectCache.Instance.GetProjectById(_projectFolder.ProjectId, ProjectContainers.None).Name + folderTreeService.GetFolderPathFlatten(_projectFolder.ProjectId, _projectFolder.Id);

                    ServerOperationLogManager.SaveOperationLog(OperationLog.PrepareLogAdminProjectFolderCreate(ServerOperationLogManager.LogUserResolver, operationRights.CustomerId, _projectFolder.ProjectId, _projectFolder.Id, folderPath));

                    session.Commit();
                    return _projectFolder.Id;
                }
            }
            else
            {
                throw new PermissionException(permissionCheckResult);
            }
        }

        /// <summary>
        ///   Renames a project folder.
        /// </summary>
        /// <param name = "_folderId">ProjectFolder ID of the Project folder to rename</param>
        /// <param name = "_newName">The new name of the project folder</param>
        /// <param name="_projectId">ID of the project, it is used only to improve performance, can be zero</param>
        /// <returns>TRUE if success, FALSE if not.</returns>
        public bool RenameProjectFolder(int _folderId, String _newName, int _projectId)
        {
            // Rights are resolved for _projectId and tree management is checked on the renamed
            // folder itself.
            UserRightsInProject operationRights = ServerRightsManager.GetUserRightsInProject(_projectId);
            PermissionCheckResult permissionCheckResult = operationRights.AllowTreeManagement(_folderId);
            if (permissionCheckResult == PermissionCheckResult.Granted)
            {
                using (ReadWriteSessionScope session = new ReadWriteSessionScope())
                {
                    bool success = false;

                    ProjectFolder folder = ProjectDataManager.GetProjectFolder(_folderId);
                    String previousFolderName = folder.Name;
                    // A null name or the unchanged name counts as success without touching the
                    // folder.
                    if (_newName != null && !_newName.Equals(previousFolderName)) // don't rename
                    {
                        // IsRenamePossible decides against the other folders under the same
                        // parent; when it refuses, success stays false, nothing is logged and
                        // false is returned after the commit.
                        if (ProjectDataManager.IsRenamePossible(_projectId, folder.ParentProjectFolderId, _folderId, _newName))
                        {
                            folder.Name = _newName;
                            success = true;
                        }
                    }
                    else
                    {
                        success = true;
                    }

                    // On success the tree cache and the audit log are updated, also when the name
                    // did not change; the entry holds the full new path and the previous bare
                    // name.
                    if (success) // if success changed name -> save to database and notify cache about change.
                    {
                        ProjectTreeCache.Instance.AcceptRenamedFolder(operationRights.CustomerId, folder);

                        String folderName = ProjectCache.Instance.GetProjectById(folder.ProjectId, ProjectContainers.None).Name + ServiceLocator.ServiceProvider.GetRequiredService<IFolderTreeService>().GetFolderPathFlatten(folder.ProjectId, folder.Id);

                        ServerOperationLogManager.SaveOperationLog(OperationLog.PrepareLogAdminProjectFolderRename(ServerOperationLogManager.LogUserResolver, operationRights.CustomerId, folder.ProjectId, folder.Id, folderName, previousFolderName));
                    }

                    session.Commit();

                    return success;
                }
            }
            else
            {
                throw new PermissionException(permissionCheckResult);
            }
        }

        /// <summary>
        /// Moves a project folder within project or to another project. Implements M_conf_Stat_Tree_LOad_SAve_aosp_RE_boo_C.
        /// </summary>
        public bool MoveProjectFolder(int _sourceFolderId, int _newProjectId, int _newParentFolderId)
        {
            // Folder id 0 is not moved; the method returns false without any check.
            if (_sourceFolderId != 0)
            {
                // Rights for both the source and the target folder are taken in _newProjectId, so
                // the source folder is judged in the destination project.
                UserRightsInProject operationRightsProjectInProject = ServerRightsManager.GetUserRightsInProject(_newProjectId);
                UserRightsInCustomer operationRightsProjectInCustomer = ServerRightsManager.GetUserRightsInCustomer();

                ProjectFolderCounts elementCounts;
                using (new ReadOnlySessionScope())
                {
                    // Counts include all subfolders and decide which item types need extra move
                    // and create rights below.
                    elementCounts = ServerProjectManager.GetElementCountForProjectFolder(_newProjectId, _sourceFolderId, true);
                }

                // first - check basic tree management on both folders
                PermissionCheckResult permissionCheckResult = UserRightsInCustomer.And(operationRightsProjectInProject.AllowTreeManagement(_sourceFolderId), operationRightsProjectInProject.AllowTreeManagement(_newParentFolderId));
                // Tree management on both folders is required before any item right is looked at.
                if (permissionCheckResult != PermissionCheckResult.Granted)
                {
                    throw new PermissionException("No tree management permission in source or destination folder", permissionCheckResult);
                }

                // in the case of scripts folder the PreCondition rights do not matter only the ScriptsUseAuthor scenarioPermission must be set.
                PermissionCheckResult AllowOperationCheckResult = operationRightsProjectInProject.AllowTreeManagement(_sourceFolderId);
                // Both results start from tree management and are ANDed only with rights for item
                // types present: move rights at the source, create rights at the target. For
                // example a folder with three test cases and no defects adds only the TestCase
                // checks.
                PermissionCheckResult AllowOperationTargetCheckResult = operationRightsProjectInProject.AllowTreeManagement(_newParentFolderId);

                if (elementCounts.DefectsCount > 0)
                {
                    AllowOperationCheckResult = UserRightsInCustomer.And(AllowOperationCheckResult, operationRightsProjectInProject.AllowMoveItemInProject(ObjectType.Defect, _sourceFolderId));
                    AllowOperationTargetCheckResult = UserRightsInCustomer.And(AllowOperationTargetCheckResult, operationRightsProjectInProject.AllowCreateItem(ObjectType.Defect, _newParentFolderId));
                }
                if (elementCounts.RequirementsCount > 0)
                {
                    AllowOperationCheckResult = UserRightsInCustomer.And(AllowOperationCheckResult, operationRightsProjectInProject.AllowMoveItemInProject(ObjectType.Requirement, _sourceFolderId));
                    AllowOperationTargetCheckResult = UserRightsInCustomer.And(AllowOperationTargetCheckResult, operationRightsProjectInProject.AllowCreateItem(ObjectType.Requirement, _newParentFolderId));
                }
                if (elementCounts.TestCasesCount > 0)
                {
                    AllowOperationCheckResult = UserRightsInCustomer.And(AllowOperationCheckResult, operationRightsProjectInProject.AllowMoveItemInProject(ObjectType.TestCase, _sourceFolderId));
                    AllowOperationTargetCheckResult = UserRightsInCustomer.And(AllowOperationTargetCheckResult, operationRightsProjectInProject.AllowCreateItem(ObjectType.TestCase, _newParentFolderId));
                }
                if (elementCounts.TestScenariosCount > 0)
                {
                    AllowOperationCheckResult = UserRightsInCustomer.And(AllowOperationCheckResult, operationRightsProjectInProject.AllowMoveItemInProject(ObjectType.TestScenario, _sourceFolderId));
                    AllowOperationTargetCheckResult = UserRightsInCustomer.And(AllowOperationTargetCheckResult, operationRightsProjectInProject.AllowCreateItem(ObjectType.TestScenario, _newParentFolderId));
                }
                if (elementCounts.ScriptsCount > 0)
                {
                    AllowOperationCheckResult = UserRightsInCustomer.And(AllowOperationCheckResult, operationRightsProjectInProject.AllowMoveItemInProject(ObjectType.Script, _sourceFolderId));
                    AllowOperationTargetCheckResult = UserRightsInCustomer.And(AllowOperationTargetCheckResult, operationRightsProjectInProject.AllowCreateItem(ObjectType.Script, _newParentFolderId));
                }

                // A missing target right is final; a missing source right gets a second,
                // item-by-item check below.
                if (AllowOperationTargetCheckResult != PermissionCheckResult.Granted)
                {
                    throw new PermissionException("Insufficient permissions for the new parent folder.", AllowOperationTargetCheckResult);
                }

                // Without the blanket move right, the move can still go ahead when the caller
                // passes the move precondition for every present type and may move each item in
                // the subtree.
                if (AllowOperationCheckResult != PermissionCheckResult.Granted)
                {
                    // Check if the user is allowed to move the source folder without the containing objects to the target folder
                    // Check precondition because the AllowOperationSourceWithError does not consider objects that are not in the current folder but might be assigned
                    PermissionCheckResult AllowOperationSourceWithError = PermissionCheckResult.Granted;
                    List<ObjectType> typesToCheck = new List<ObjectType>();
                    // Each precondition is only checked while the result is still Granted, so the
                    // first failure stops further checks and typesToCheck lists only types checked
                    // so far.
                    if (elementCounts.DefectsCount > 0 && AllowOperationSourceWithError == PermissionCheckResult.Granted)
                    {
                        AllowOperationSourceWithError = UserRightsInCustomer.And(AllowOperationSourceWithError, operationRightsProjectInProject.PreConditionToMoveItemInProject(ObjectType.Defect, _sourceFolderId));
                        typesToCheck.Add(ObjectType.Defect);
                    }
                    if (elementCounts.RequirementsCount > 0 && AllowOperationSourceWithError == PermissionCheckResult.Granted)
                    {
                        AllowOperationSourceWithError = UserRightsInCustomer.And(AllowOperationSourceWithError, operationRightsProjectInProject.PreConditionToMoveItemInProject(ObjectType.Requirement, _sourceFolderId));
                        typesToCheck.Add(ObjectType.Requirement);
                    }
                    if (elementCounts.TestCasesCount > 0 && AllowOperationSourceWithError == PermissionCheckResult.Granted)
                    {
                        AllowOperationSourceWithError = UserRightsInCustomer.And(AllowOperationSourceWithError, operationRightsProjectInProject.PreConditionToMoveItemInProject(ObjectType.TestCase, _sourceFolderId));
                        typesToCheck.Add(ObjectType.TestCase);
                    }
                    if (elementCounts.TestScenariosCount > 0 && AllowOperationSourceWithError == PermissionCheckResult.Granted)
                    {
                        AllowOperationSourceWithError = UserRightsInCustomer.And(AllowOperationSourceWithError, operationRightsProjectInProject.PreConditionToMoveItemInProject(ObjectType.TestScenario, _sourceFolderId));
                        typesToCheck.Add(ObjectType.TestScenario);
                    }
                    if (elementCounts.ScriptsCount > 0 && AllowOperationSourceWithError == PermissionCheckResult.Granted)
                    {
                        AllowOperationSourceWithError = UserRightsInCustomer.And(AllowOperationSourceWithError, operationRightsProjectInProject.PreConditionToMoveItemInProject(ObjectType.Script, _sourceFolderId));
                        typesToCheck.Add(ObjectType.Script);
                    }

                    if (AllowOperationSourceWithError == PermissionCheckResult.Granted)
                    {
                        using (new ReadOnlySessionScope())
                        {
                            // Items of the checked types are loaded recursively from the source
                            // folder and checked one by one; the loop stops at the first item that
                            // may not be moved.
                            foreach (aquaThinBaseObject aquaBaseObject in ProjectDataManager.GetProjectFolderContent(BaseObjectDataFetchManagerAccessor.PrepareDataFetchProjectInfo(ObjectType.Undefined, _newProjectId, _sourceFolderId, true, operationRightsProjectInCustomer), typesToCheck.ToArray(), false))
                            {
                                AllowOperationSourceWithError = UserRightsInCustomer.And(AllowOperationSourceWithError, operationRightsProjectInProject.AllowMoveItemInProject(aquaBaseObject));
                                if (AllowOperationSourceWithError != PermissionCheckResult.Granted)
                                {
                                    break;
                                }
                            }
                        }
                    }

                    if (AllowOperationSourceWithError != PermissionCheckResult.Granted)
                    {
                        // The thrown result ANDs the item-level result with the blanket source
                        // result.
                        throw new PermissionException("Insufficient permissions for the source folder.", UserRightsInCustomer.And(AllowOperationSourceWithError, AllowOperationCheckResult));
                    }
                }

                // finally do the transfer
                using (ReadWriteSessionScope session = new ReadWriteSessionScope())
                {
                    // The folder is reloaded inside the write scope so its current project and
                    // parent are compared below.
                    ProjectFolder movedFolder = ProjectDataManager.GetProjectFolder(_sourceFolderId);

                    // move is not allowed to child folders
                    var parentFolders = ServiceLocator.ServiceProvider.GetRequiredService<IFolderTreeService>().GetParentFolderIds(_newProjectId, _newParentFolderId);
                    // The parent chain of the destination is read from the folder tree service; a
                    // destination equal to or below the source is rejected.
                    if (parentFolders.Contains(_sourceFolderId) || _sourceFolderId == _newParentFolderId)
                    {
                        throw new ArgumentException("Cannot move folder to one of its subfolders");
                    }

                    // Only a move within the same project to a different parent is carried out; a
                    // different project or the same parent falls through and returns false without
                    // saving.
                    if (movedFolder.ProjectId == _newProjectId && movedFolder.ParentProjectFolderId != _newParentFolderId)
                    {
                        // Tree management is checked once more inside the write scope; a refusal
                        // here throws plain Denied instead of the detailed result.
                        PermissionCheckResult permissionResult = operationRightsProjectInProject.AllowTreeManagement(_sourceFolderId);
                        var permissionCheckResult2 = operationRightsProjectInProject.AllowTreeManagement(_newParentFolderId);
                        if (permissionResult == PermissionCheckResult.Granted && permissionCheckResult2 == PermissionCheckResult.Granted)
                        {
                            // same project - just update parent folder id, no folder objects scenarioPermission check
                            int previousParentId = movedFolder.ParentProjectFolderId;
                            // The old path is built before the parent changes and the new one
                            // after the cache accepted the move, so the audit entry holds both.
                            string folderName = ProjectCache.Instance.GetProjectById(movedFolder.ProjectId, ProjectContainers.None).Name + ServiceLocator.ServiceProvider.GetRequiredService<IFolderTreeService>().GetFolderPathFlatten(movedFolder.ProjectId, movedFolder.Id);

                            movedFolder.ParentProjectFolderId = _newParentFolderId;
                            session.SaveOrUpdate(movedFolder);
                            // The previous parent id lets the tree cache detach the folder from
                            // its old position.
                            ProjectTreeCache.Instance.AcceptMovedFolder(operationRightsProjectInProject.CustomerId, movedFolder, previousParentId);
                            string folderNameAfterMove = ProjectCache.Instance.GetProjectById(movedFolder.ProjectId, ProjectContainers.None).Name + ServiceLocator.ServiceProvider.GetRequiredService<IFolderTreeService>().GetFolderPathFlatten(movedFolder.ProjectId, movedFolder.Id);

                            ServerOperationLogManager.SaveOperationLog(OperationLog.PrepareLogAdminProjectFolderMove(ServerOperationLogManager.LogUserResolver, operationRightsProjectInProject.CustomerId, movedFolder.ProjectId, movedFolder.Id, folderNameAfterMove, folderName));

                            session.Commit();

                            return true;
                        }
                        else
                        {
                            throw new PermissionException(PermissionCheckResult.Denied);
                        }
                    }
                }
            }
            return false;
        }

        public LongRunningTaskInfo MoveProjectFolderBetweenProjects(int _srcProjectId, int _folderId, int _dstProjectId, int _newParentFolderId)
        {
            // Folder id 0 returns null without starting a task.
            if (_folderId != 0)
            {
                // Moves inside one project are rejected here; MoveProjectFolder handles those.
                if (_srcProjectId == _dstProjectId)
                {
                    throw new ArgumentException("This method can only be used to move a folder to a different project");
                }

                // Source and target are checked with separate rights objects, one per project.
                UserRightsInProject operationRightsSourceProject = ServerRightsManager.GetUserRightsInProject(_srcProjectId);
                UserRightsInProject operationRightsTargetProject = ServerRightsManager.GetUserRightsInProject(_dstProjectId);

                ProjectFolderCounts elementCounts;
                using (new ReadOnlySessionScope())
                {
                    elementCounts = ServerProjectManager.GetElementCountForProjectFolder(_srcProjectId, _folderId, true);
                }

                // first - check basic tree management on both folders
                PermissionCheckResult permissionCheckResult = UserRightsInCustomer.And(operationRightsSourceProject.AllowTreeManagement(_folderId), operationRightsTargetProject.AllowTreeManagement(_newParentFolderId));
                if (permissionCheckResult != PermissionCheckResult.Granted)
                {
                    throw new PermissionException("No tree management permission in source or destination folder", permissionCheckResult);
                }

                // in the case of scripts folder the PreCondition rights do not matter only the ScriptsUseAuthor scenarioPermission must be set.
                PermissionCheckResult AllowOperationSourceCheckResult = operationRightsSourceProject.AllowTreeManagement(_folderId);
                // The same accumulation as MoveProjectFolder but with
                // AllowMoveItemBetweenProjects, and with no item-by-item fallback: any missing
                // type right fails.
                PermissionCheckResult AllowOperationTargetCheckResult = operationRightsTargetProject.AllowTreeManagement(_newParentFolderId);

                if (elementCounts.DefectsCount > 0)
                {
                    AllowOperationSourceCheckResult = UserRightsInCustomer.And(AllowOperationSourceCheckResult, operationRightsSourceProject.AllowMoveItemBetweenProjects(ObjectType.Defect, _folderId));
                    AllowOperationTargetCheckResult = UserRightsInCustomer.And(AllowOperationTargetCheckResult, operationRightsTargetProject.AllowCreateItem(ObjectType.Defect, _newParentFolderId));
                }
                if (elementCounts.RequirementsCount > 0)
                {
                    AllowOperationSourceCheckResult = UserRightsInCustomer.And(AllowOperationSourceCheckResult, operationRightsSourceProject.AllowMoveItemBetweenProjects(ObjectType.Requirement, _folderId));
                    AllowOperationTargetCheckResult = UserRightsInCustomer.And(AllowOperationTargetCheckResult, operationRightsTargetProject.AllowCreateItem(ObjectType.Requirement, _newParentFolderId));
                }
                if (elementCounts.TestCasesCount > 0)
                {
                    AllowOperationSourceCheckResult = UserRightsInCustomer.And(AllowOperationSourceCheckResult, operationRightsSourceProject.AllowMoveItemBetweenProjects(ObjectType.TestCase, _folderId));
                    AllowOperationTargetCheckResult = UserRightsInCustomer.And(AllowOperationTargetCheckResult, operationRightsTargetProject.AllowCreateItem(ObjectType.TestCase, _newParentFolderId));
                }
                if (elementCounts.TestScenariosCount > 0)
                {
                    AllowOperationSourceCheckResult = UserRightsInCustomer.And(AllowOperationSourceCheckResult, operationRightsSourceProject.AllowMoveItemBetweenProjects(ObjectType.TestScenario, _folderId));
                    AllowOperationTargetCheckResult = UserRightsInCustomer.And(AllowOperationTargetCheckResult, operationRightsTargetProject.AllowCreateItem(ObjectType.TestScenario, _newParentFolderId));
                }
                if (elementCounts.ScriptsCount > 0)
                {
                    AllowOperationSourceCheckResult = UserRightsInCustomer.And(AllowOperationSourceCheckResult, operationRightsSourceProject.AllowMoveItemBetweenProjects(ObjectType.Script, _folderId));
                    AllowOperationTargetCheckResult = UserRightsInCustomer.And(AllowOperationTargetCheckResult, operationRightsTargetProject.AllowCreateItem(ObjectType.Script, _newParentFolderId));
                }

                // Here the source is checked before the target, the reverse of MoveProjectFolder.
                if (AllowOperationSourceCheckResult != PermissionCheckResult.Granted)
                {
                    throw new PermissionException("Insufficient permissions for the source folder.", AllowOperationSourceCheckResult);
                }

                if (AllowOperationTargetCheckResult != PermissionCheckResult.Granted)
                {
                    throw new PermissionException("Insufficient permissions for the new parent folder.", AllowOperationTargetCheckResult);
                }

                // long running task
                LongRunningTaskInfo taskInfo = ServerLongRunningTaskManager.Execute(new MoveFolderToDifferentProjectTask(operationRightsSourceProject.CustomerId, _srcProjectId, _folderId, _dstProjectId, _newParentFolderId, operationRightsSourceProject.UserId));

                // The move runs as a long-running task started above; the returned info identifies
                // it, and no session scope is opened in this method.
                return taskInfo;
            }

            return null;
        }

        /// <summary>
        /// Creates multiple project folders
        /// </summary>
        /// <param name="parentFolderId">To what folder put the folders in the pathes are related to</param>
        /// <param name="foldersToCreate">Pathes defining recursive creation of project repository dirs</param>
        /// <param name="pathSeparator">Path separator to use when slitting strings from foldersToCreate</param>
        public void BatchCreateProjectFolders(int projectId, int parentFolderId, IList<string> foldersToCreate, char pathSeparator)
        {
            UserRightsInProject operationRights = ServerRightsManager.GetUserRightsInProject(projectId);
            if (operationRights.AllowTreeManagement(parentFolderId) != PermissionCheckResult.Granted)
            {
                // AllowTreeManagement is evaluated a second time to build the exception.
                throw new PermissionException(operationRights.AllowTreeManagement(parentFolderId));
            }

            using (ReadWriteSessionScope session = new ReadWriteSessionScope())
            {
                // Splitting the paths and creating the folders happen in ServerProjectManager; all
                // created folders are committed together.
                ServerProjectManager.BatchCreateProjectFolders(operationRights, projectId, parentFolderId, foldersToCreate, pathSeparator);

                session.Commit();
            }
        }

        /// <summary>
        ///   Starts project folder copy job.
        /// </summary>
        /// <param name = "_sourceFolderId">ProjectFolder ID of the Project folder to copy</param>
        /// <param name = "_destinationFolderId">ProjectFolder ID of the destination folder</param>
        /// <param name="_recreateDependencies">Recreate dependencies on objects within the copied folder</param>
        /// <returns>the new ID</returns>
        public int StartProjectFolderCopyJob(int _sourceFolderId, int _sourceProjectId, int _destinationFolderId, int _destinationProjectId, bool _recreateDependencies)
        {
            // Only destination-project rights are resolved; view rights on the source are checked
            // through them as well.
            UserRightsInProject operationRightsDestinationProject = ServerRightsManager.GetUserRightsInProject(_destinationProjectId);

            // here we need also the child folders - we need to check permission on the subtree
            using (ReadWriteSessionScope session = new ReadWriteSessionScope())
            {
                ProjectFolder folder = ProjectDataManager.GetProjectFolder(_sourceFolderId);

                // Recursive counts of the source subtree decide which item types need view and
                // create rights below.
                ProjectFolderCounts allSubElementsCount = ServerProjectManager.GetElementCountForProjectFolder(_sourceProjectId, _sourceFolderId, true);

                // The folder's own project must equal the destination project id; _sourceProjectId
                // is used for counts and the job but not compared.
                if (folder.ProjectId != _destinationProjectId)
                {
                    throw new ArgumentException("Copying folders between different projects is currently not supported.");
                }

                // Subfolders come from the cached tree of the folder's project; GetSubFoldersDeep
                // yields all descendants.
                ProjectTreeContent _content = ProjectTreeCache.Instance.GetCachedProjectTree(folder.ProjectId); // update project tree

                // collect all id's
                IList<int> subFolderIds = _content.GetSubFoldersDeep(folder.Id).Select(pf => pf.Id).ToList();

                // check destination folder is not source folder
                if (folder.Id == _destinationFolderId || subFolderIds.Contains(_destinationFolderId))
                {
                    throw new ArgumentException("The destination folder must not be the source folderor one of its decendents.");
                }

                // Each present item type needs view rights on the source and create rights on the
                // target, on top of tree management at the target. For example only requirements
                // present gives AllowViewContent(Requirement, source) and
                // AllowCreateItem(Requirement, destination).
                PermissionCheckResult destinationFolderCreationCheckResult = PermissionCheckResult.Granted;
                PermissionCheckResult destinationFolderTreeManagementCheckResult = operationRightsDestinationProject.AllowTreeManagement(_destinationFolderId);

                if (allSubElementsCount.DefectsCount > 0)
                {
                    destinationFolderCreationCheckResult = UserRightsInCustomer.And(destinationFolderCreationCheckResult, operationRightsDestinationProject.AllowViewContent(ObjectType.Defect, _sourceFolderId));
                    destinationFolderTreeManagementCheckResult = UserRightsInCustomer.And(destinationFolderTreeManagementCheckResult, operationRightsDestinationProject.AllowCreateItem(ObjectType.Defect, _destinationFolderId));
                }
                if (allSubElementsCount.RequirementsCount > 0)
                {
                    destinationFolderCreationCheckResult = UserRightsInCustomer.And(destinationFolderCreationCheckResult, operationRightsDestinationProject.AllowViewContent(ObjectType.Requirement, _sourceFolderId));
                    destinationFolderTreeManagementCheckResult = UserRightsInCustomer.And(destinationFolderTreeManagementCheckResult, operationRightsDestinationProject.AllowCreateItem(ObjectType.Requirement, _destinationFolderId));
                }
                if (allSubElementsCount.TestCasesCount > 0)
                {
                    destinationFolderCreationCheckResult = UserRightsInCustomer.And(destinationFolderCreationCheckResult, operationRightsDestinationProject.AllowViewContent(ObjectType.TestCase, _sourceFolderId));
                    destinationFolderTreeManagementCheckResult = UserRightsInCustomer.And(destinationFolderTreeManagementCheckResult, operationRightsDestinationProject.AllowCreateItem(ObjectType.TestCase, _destinationFolderId));
                }
                if (allSubElementsCount.TestScenariosCount > 0)
                {
                    destinationFolderCreationCheckResult = UserRightsInCustomer.And(destinationFolderCreationCheckResult, operationRightsDestinationProject.AllowViewContent(ObjectType.TestScenario, _sourceFolderId));
                    destinationFolderTreeManagementCheckResult = UserRightsInCustomer.And(destinationFolderTreeManagementCheckResult, operationRightsDestinationProject.AllowCreateItem(ObjectType.TestScenario, _destinationFolderId));
                }
                if (allSubElementsCount.ScriptsCount > 0)
                {
                    destinationFolderCreationCheckResult = UserRightsInCustomer.And(destinationFolderCreationCheckResult, operationRightsDestinationProject.AllowViewContent(ObjectType.Script, _sourceFolderId));
                    destinationFolderTreeManagementCheckResult = UserRightsInCustomer.And(destinationFolderTreeManagementCheckResult, operationRightsDestinationProject.AllowCreateItem(ObjectType.Script, _destinationFolderId));
                }

                if (destinationFolderCreationCheckResult != PermissionCheckResult.Granted)
                {
                    throw new PermissionException("Insufficient permissions for the source folder.", destinationFolderCreationCheckResult);
                }

                if (destinationFolderTreeManagementCheckResult != PermissionCheckResult.Granted)
                {
                    throw new PermissionException("Insufficient permissions for the target folder.", destinationFolderTreeManagementCheckResult);
                }

                // The caller's user info is loaded to be stored with the copy job.
                User user = UserDataManager.GetUserInfo(operationRightsDestinationProject.UserId, false);
                // The copy job record is created in this scope; the returned id is what
                // GetProjectFolderCopyJobInfo and CancelProjectFolderCopyJob take.
                int copyJobId = ServerCopyJobManager.CreateCopyJob(operationRightsDestinationProject.CustomerId, user, _sourceProjectId, _sourceFolderId, _destinationProjectId, _destinationFolderId, true);

                session.Commit();

                return copyJobId;
            }
        }

        /// <summary>
        ///   Retrieves the info about the project folder copy job currently running in background.
        /// </summary>
        /// <param name = "_copyJobId">Copy job ID</param>
        /// <returns>the project folder copy job info</returns>
        public CopyJobInfo GetProjectFolderCopyJobInfo(int _copyJobId)
        {
            using (new ReadOnlySessionScope())
            {
                CopyJob copyJob = ServerCopyJobManager.GetCopyJobById(_copyJobId);

                // A job that no longer exists yields a result with no copied-object count.
                if (copyJob == null)
                {
                    return new CopyJobInfo(true, false, null);
                }

                // Progress is the number of items already processed by the job.
                int copiedObjectsCount = copyJob.ProcessingState.ProcessedItems.Count;

                // A failed job additionally returns the stored exception message and stack trace;
                // any other status returns both flags false with the current count.
                if (copyJob.Status == CopyJobStatus.Failure)
                {
                    return new CopyJobInfo(true, true, copiedObjectsCount, copyJob.ProcessingState.ExceptionMessage, copyJob.ProcessingState.ExceptionStackTrace);
                }

                return new CopyJobInfo(false, false, copiedObjectsCount);
            }
        }

        /// <summary>
        ///   Cancels currently running project folder copy job.
        /// </summary>
        /// <param name = "_copyJobId">Copy job ID</param>
        public void CancelProjectFolderCopyJob(int _copyJobId)
        {
            using (ReadWriteSessionScope session = new ReadWriteSessionScope())
            {
                // Cancelling deletes the copy job record inside a committed write scope.
                ServerCopyJobManager.DeleteCopyJob(_copyJobId);
                session.Commit();
            }
        }

        public void MoveObjectsInTree(List<int> _objectIds, int _sourceProjectId, int _targetProjectFolderId, int _targetProjectId, bool _ignoreProblematic, ConversionConfiguration _conversionConfiguration)
        {
            UserRightsInProject operationRightsSourceProject = ServerRightsManager.GetUserRightsInProject(_sourceProjectId);

            UserRightsInProject operationRightsTargetProject = null;

            // At the root (folder 0) rights come from the target project id; otherwise the target
            // folder decides the project for the rights lookup.
            if (_targetProjectFolderId == 0)
            {
                // move to project root
                operationRightsTargetProject = ServerRightsManager.GetUserRightsInProject(_targetProjectId);
            }
            else
            {
                operationRightsTargetProject = ServerRightsManager.GetUserRightsInProjectByProjectFolder(_targetProjectFolderId); // target project id should be derived from target folder
            }

            // Rights are resolved even for an empty id list, so an inaccessible project throws
            // even when nothing is moved.
            if (_objectIds.Count > 0)
            {
                _serverBaseObjectManager.MoveBaseObjects(_objectIds, _sourceProjectId, operationRightsSourceProject, _targetProjectId, _targetProjectFolderId, operationRightsTargetProject, operationRightsSourceProject.UserId, _ignoreProblematic, _conversionConfiguration);
            }
        }

        /// <summary>
        ///   Gets the project folder content with all its child folders.
        /// </summary>
        /// <param name = "_projectId">ID of the project</param>
        /// <param name = "_inRecycleBin">If TRUE, retrieves the content of Project recycle bin. Otherwise rerieves the content of the project folder.</param>
        /// <param name = "_recursive">Indicates if child folders should be retrieved, too</param>
        /// <returns>the project folder content</returns>
        public IList<aquaThinBaseObject> GetProjectFolderContent(int _projectId, int _projectFolderId, bool _inRecycleBin, bool _recursive)
        {
            var operationRights = ServerRightsManager.GetUserRightsInCustomer();
            using (new ReadOnlySessionScope())
            {
                // The fetch info covers the folder and, when recursive, its subfolders, for any
                // object type.
                IDataFetchProjectInfo dataFetchProjectInfo = BaseObjectDataFetchManagerAccessor.PrepareDataFetchProjectInfo(ObjectType.Undefined, _projectId, _projectFolderId, _recursive, operationRights);
                // Object types are first narrowed to those the caller may see at this project and
                // folder.
                ObjectType[] allVisibleObjectTypes = ServerSide.Util.ObjectTypeHelper.FilterObjectTypes(ServerSide.Util.ObjectTypeHelper.AllVisibleObjectTypes, operationRights, _projectId, _projectFolderId);
                IList<aquaThinBaseObject> allBaseObjects = ProjectDataManager.GetProjectFolderContent(dataFetchProjectInfo, allVisibleObjectTypes, _inRecycleBin);
                // Each returned object is then filtered again by the caller's rights.
                allBaseObjects = RightsManagementUtils.FilterBaseObjectsByUserRights(operationRights, allBaseObjects);
                return allBaseObjects;
            }
        }

        /// <summary>
        ///   Deletes the project folder with its content.
        /// </summary>
        /// <param name = "_projectFolderId">ProjectFolder ID of the Project folder to be deleted</param>
        public void DeleteProjectFolder(int _projectFolderId)
        {
            // Rights are resolved from the folder itself, and the deletion runs synchronously in
            // one committed scope.
            UserRightsInProject operationRights = ServerRightsManager.GetUserRightsInProjectByProjectFolder(_projectFolderId);
            PermissionCheckResult permissionCheckResult = operationRights.AllowTreeManagement(_projectFolderId);
            if (permissionCheckResult == PermissionCheckResult.Granted)
            {
                using (ReadWriteSessionScope session = new ReadWriteSessionScope())
                {
                    ServerProjectManager.DeleteProjectFolder(_projectFolderId, operationRights.CustomerId, operationRights, false);

                    session.Commit();
                }
            }
            else
            {
                throw new PermissionException("No permission to edit the tree.", permissionCheckResult);
            }
        }

        public LongRunningTaskInfo DeleteProjectFolderAsync(int _projectFolderId, bool _deleteOnlyIfEmpty)
        {
            UserRightsInProject operationRights = ServerRightsManager.GetUserRightsInProjectByProjectFolder(_projectFolderId);
            PermissionCheckResult permissionCheckResult = operationRights.AllowTreeManagement(_projectFolderId);
            if (permissionCheckResult != PermissionCheckResult.Granted)
            {
                throw new PermissionException("No permission to edit the tree.", permissionCheckResult);
            }
            // Same check as DeleteProjectFolder, but the deletion is handed to a long-running
            // task; _deleteOnlyIfEmpty goes to the task and no session scope is opened here.
            return ServerLongRunningTaskManager.Execute(new DeleteFolderTask(operationRights.CustomerId, operationRights.UserId, operationRights, operationRights.ProjectId, _projectFolderId, _deleteOnlyIfEmpty));
        }

        public aqua.Dto.Customization.ProjectTemplate GetTemplateForEdit(int _projectId, int _clientTemplateId, int _clientTemplateVersion, out IList<string> _affectedProjects)
        {
            UserRightsInProject operationRights = ServerRightsManager.GetUserRightsInProject(_projectId);
            PermissionCheckResult permissionCheckResult = operationRights.AllowConfigureProject();
            if (permissionCheckResult == PermissionCheckResult.Granted)
            {
                using (new ReadOnlySessionScope())
                {
                    // The client sends the template id and version it holds; the template is
                    // returned only when either differs, and null means the client copy is
                    // current. For example client (12, v3) against server (12, v4) returns the
                    // template.
                    int id = ProjectDataManager.GetProjectTemplateIdByProject(_projectId);
                    Dto.Customization.ProjectTemplate template = ProjectTemplateEagerCache.Instance.GetBareProjectTemplateById(id);
                    // The list of projects using the template is filled in every case, also when
                    // null is returned.
                    _affectedProjects = ProjectDataManager.GetProjectNamesUsedByTemplate(template.Id, template.OwnerProjectId);

                    if (id != _clientTemplateId || template.Version != _clientTemplateVersion)
                    {
                        // send it back only if needed
                        return template;
                    }
                }
                return null;
            }
            else
            {
                throw new PermissionException("Access denied for projecttemplate", permissionCheckResult);
            }
        }

        public void SaveProjectTemplate(Dto.Customization.ProjectTemplate _projectTemplate, IList<WorkflowDefinition> _workflows)
        {
            // Rights are resolved from the template id and its owner project, so only the
            // configure right at the owner project counts.
            UserRightsInProject operationRights = ServerRightsManager.GetUserRightsInProjectByProjectTemplate(_projectTemplate.Id, _projectTemplate.OwnerProjectId, true);
            PermissionCheckResult permissionCheckResult = operationRights.AllowConfigureProject();
            if (permissionCheckResult == PermissionCheckResult.Granted)
            {
                using (ReadWriteSessionScope session = new ReadWriteSessionScope())
                {
                    // A null workflow list becomes an empty list here; only
                    // SaveProjectTemplateNoWorkflowChanges passes null to the save.
                    ServerProjectTemplateManager.SaveProjectTemplate(_projectTemplate, _workflows ?? new List<WorkflowDefinition>());
                    session.Commit();
                }
            }
            else
            {
                throw new PermissionException("Access denied", permissionCheckResult);
            }
        }

        public void SaveProjectTemplateNoWorkflowChanges(Dto.Customization.ProjectTemplate _projectTemplate)
        {
            UserRightsInProject operationRights = ServerRightsManager.GetUserRightsInProjectByProjectTemplate(_projectTemplate.Id, _projectTemplate.OwnerProjectId, true);
            PermissionCheckResult permissionCheckResult = operationRights.AllowConfigureProject();
            if (permissionCheckResult == PermissionCheckResult.Granted)
            {
                using (ReadWriteSessionScope session = new ReadWriteSessionScope())
                {
                    ServerProjectTemplateManager.SaveProjectTemplate(_projectTemplate, null); // if workflows are null, then no changes will be made
                    session.Commit();
                }
            }
            else
            {
                throw new PermissionException("Access denied", permissionCheckResult);
            }
        }

        public  Dto.Customization.ProjectTemplate GetDefaultProjectTemplate()
        {
            // Reading the default template needs the configure-any-project right.
            UserRightsInCustomer operationRights = ServerRightsManager.GetUserRightsInCustomer();
            PermissionCheckResult permissionCheckResult = operationRights.AllowConfigureAnyProject();
            if (permissionCheckResult == PermissionCheckResult.Granted)
            {
                using (new ReadOnlySessionScope())
                {
                    return ProjectCache.Instance.GetDefaultBareProjectTemplate();
                }
            }
            else
            {
                throw new PermissionException("Access denied for default projecttemplate", permissionCheckResult);
            }
        }

        public List<Defect> GetDefectsForProjectFolder(IList<CustomField> _customFields, int _projectId, int _projectFolderId, bool _recursive, bool _getText, int _userViewId)
        {
            // Hidden fields are always excluded for this client call.
            bool excludeHiddenFields = true;

            UserRightsInCustomer operationRights = ServerRightsManager.GetUserRightsInCustomer();
            // Two gates: access to the project, then view rights for defects in the folder or any
            // of its subfolders.
            if (!operationRights.AllowProjectAccess(_projectId))
            {
                throw new PermissionException(PermissionCheckResult.Denied);
            }
            PermissionCheckResult r = operationRights.AllowViewContentAnySubfolder(_projectId, _projectFolderId, ObjectType.Defect);
            if (r == PermissionCheckResult.Granted)
            {
                using (new ReadOnlySessionScope())
                {
                    // Returns null, not an empty list, when the user view id does not exist.
                    UserView userView = UserViewDataManager.GetUserViewById(_userViewId);
                    if (userView == null)
                    {
                        return null;
                    }
                    // The view's stored filter XML is parsed and translated into a criteria
                    // operator for defects of this project.
                    UserViewFilterData userViewFilterData = UserViewFilterData.FromXml(userView.FilterXml);

                    TitleFilterTranslator translator = new TitleFilterTranslator(
                        userViewFilterData.Expression,
                        _projectId,
                        ObjectType.Defect,
                        operationRights.UserId);

                    // check if the filter is still valid or not - column names may have changed in the meantime etc.
                    if (!translator.IsFilterValid())
                    {
                        throw new InvalidFilterException(string.Format("Invalid filter provided for {0}s in project {1}. See DF027108 for more information.", ObjectType.Defect, _projectId), userViewFilterData.DisplayText);
                    }

                    // Convert runs only after the validity check, so an outdated filter surfaces
                    // as InvalidFilterException carrying the view's display text.
                    CriteriaOperator criteria = translator.Convert();

                    // No sort or limit is applied; the criteria from the view restrict the rows.
                    List<Defect> result = ProjectBaseObjectsDataManager.GetProjectFolderDefects(_customFields, _projectId, _projectFolderId, _recursive, false, excludeHiddenFields, _getText, new FilterCriteria(criteria), QuerySortLimitInfo.None);

                    // Rows are filtered per object by rights, since the folder check only proves
                    // view rights somewhere in the subtree.
                    result = RightsManagementUtils.FilterBaseObjectsByUserRights(operationRights, result).ToList();

                    // Notification info for the caller is fetched for the filtered rows only.
                    NotificationDataManager.FetchNotificationInfo(result, operationRights.UserId);

                    return result;
                }
            }
            else
            {
                throw new PermissionException(r);
            }
        }

        /// <summary>
        /// Same as GetDefectsForProjectFolder, but the criteria come directly from the caller
        /// instead of a stored user view, so no filter validation is made.
        /// </summary>
        public List<Defect> GetDefectsForProjectFolderForTestsOnly(IList<CustomField> _customFields, int _projectId, int _projectFolderId, bool _recursive, bool _getText, CriteriaOperator _criteria)
        {
            bool excludeHiddenFields = true;
            UserRightsInCustomer operationRights = ServerRightsManager.GetUserRightsInCustomer();
            if (!operationRights.AllowProjectAccess(_projectId))
            {
                throw new PermissionException(PermissionCheckResult.Denied);
            }
            PermissionCheckResult r = operationRights.AllowViewContentAnySubfolder(_projectId, _projectFolderId, ObjectType.Defect);
            if (r == PermissionCheckResult.Granted)
            {
                using (new ReadOnlySessionScope())
                {
                    List<Defect> result = ProjectBaseObjectsDataManager.GetProjectFolderDefects(_customFields, _projectId, _projectFolderId, _recursive, false, excludeHiddenFields, _getText, new FilterCriteria(_criteria), QuerySortLimitInfo.None);

                    result = RightsManagementUtils.FilterBaseObjectsByUserRights(operationRights, result).ToList();

                    NotificationDataManager.FetchNotificationInfo(result, operationRights.UserId);

                    return result;
                }
            }
            else
            {
                throw new PermissionException(r);
            }
        }

        /// <summary>
        /// Same flow as the defect variant for requirements: project access, subtree view right,
        /// user view filter, per-object rights filtering, notification info.
        /// </summary>
        public List<Requirement> GetRequirementsForProjectFolder(IList<CustomField> _customFields, int _projectId, int _projectFolderId, bool _recursive, bool _getText, int _userViewId)
        {
            bool excludeHiddenFields = true;

            UserRightsInCustomer operationRights = ServerRightsManager.GetUserRightsInCustomer();
            if (!operationRights.AllowProjectAccess(_projectId))
            {
                throw new PermissionException(PermissionCheckResult.Denied);
            }
            PermissionCheckResult r = operationRights.AllowViewContentAnySubfolder(_projectId, _projectFolderId, ObjectType.Requirement);
            if (r == PermissionCheckResult.Granted)
            {
                using (new ReadOnlySessionScope())
                {
                    UserView userView = UserViewDataManager.GetUserViewById(_userViewId);
                    if (userView == null)
                    {
                        return null;
                    }
                    UserViewFilterData userViewFilterData = UserViewFilterData.FromXml(userView.FilterXml);

                    TitleFilterTranslator translator = new TitleFilterTranslator(
                        userViewFilterData.Expression,
                        _projectId,
                        ObjectType.Requirement,
                        operationRights.UserId);

                    // check if the filter is still valid or not - column names may have changed in the meantime etc.
                    if (!translator.IsFilterValid())
                    {
                        throw new InvalidFilterException(string.Format("Invalid filter provided for {0}s in project {1}. See DF027108 for more information.", ObjectType.Requirement, _projectId), userViewFilterData.DisplayText);
                    }

                    CriteriaOperator criteria = translator.Convert();

                    List<Requirement> result = ProjectBaseObjectsDataManager.GetProjectFolderRequirements(_customFields, _projectId, _projectFolderId, _recursive, false, excludeHiddenFields, _getText, new FilterCriteria(criteria), QuerySortLimitInfo.None);

                    result = RightsManagementUtils.FilterBaseObjectsByUserRights(operationRights, result).ToList();

                    NotificationDataManager.FetchNotificationInfo(result, operationRights.UserId);

                    return result;
                }
            }
            else
            {
                throw new PermissionException(r);
            }
        }

        /// <summary>
        /// Same flow as the defect variant for test cases.
        /// </summary>
        public List<TestCase> GetTestCasesForProjectFolder(IList<CustomField> _customFields, int _projectId, int _projectFolderId, bool _recursive, bool _getText, int _userViewId)
        {
            bool excludeHiddenFields = true;

            UserRightsInCustomer operationRights = ServerRightsManager.GetUserRightsInCustomer();
            if (!operationRights.AllowProjectAccess(_projectId))
            {
                throw new PermissionException(PermissionCheckResult.Denied);
            }
            PermissionCheckResult r = operationRights.AllowViewContentAnySubfolder(_projectId, _projectFolderId, ObjectType.TestCase);
            if (r == PermissionCheckResult.Granted)
            {
                using (new ReadOnlySessionScope())
                {
                    UserView userView = UserViewDataManager.GetUserViewById(_userViewId);
                    if (userView == null)
                    {
                        return null;
                    }
                    UserViewFilterData userViewFilterData = UserViewFilterData.FromXml(userView.FilterXml);

                    TitleFilterTranslator translator = new TitleFilterTranslator(
                        userViewFilterData.Expression,
                        _projectId,
                        ObjectType.TestCase,
                        operationRights.UserId);

                    // check if the filter is still valid or not - column names may have changed in the meantime etc.
                    if (!translator.IsFilterValid())
                    {
                        throw new InvalidFilterException(string.Format("Invalid filter provided for {0}s in project {1}. See DF027108 for more information.", ObjectType.TestCase, _projectId), userViewFilterData.DisplayText);
                    }

                    CriteriaOperator criteria = translator.Convert();

                    // The test case query receives the same hidden-field and text flags as the
                    // defect query.
                    List<TestCase> result = ProjectBaseObjectsDataManager.GetProjectFolderTestCases(_customFields, _projectId, _projectFolderId, _recursive, false, excludeHiddenFields, _getText, new FilterCriteria(criteria), QuerySortLimitInfo.None);

                    result = RightsManagementUtils.FilterBaseObjectsByUserRights(operationRights, result).ToList();

                    NotificationDataManager.FetchNotificationInfo(result, operationRights.UserId);

                    return result;
                }
            }
            else
            {
                throw new PermissionException(r);
            }
        }

        /// <summary>
        /// Same flow as the defect variant for test scenarios.
        /// </summary>
        public List<TestScenario> GetTestScenariosForProjectFolder(IList<CustomField> _customFields, int _projectId, int _projectFolderId, bool _recursive, bool _getText, int _userViewId)
        {
            bool excludeHiddenFields = true;

            UserRightsInCustomer operationRights = ServerRightsManager.GetUserRightsInCustomer();
            if (!operationRights.AllowProjectAccess(_projectId))
            {
                throw new PermissionException(PermissionCheckResult.Denied);
            }
            PermissionCheckResult r = operationRights.AllowViewContentAnySubfolder(_projectId, _projectFolderId, ObjectType.TestScenario);
            if (r == PermissionCheckResult.Granted)
            {
                using (new ReadOnlySessionScope())
                {
                    UserView userView = UserViewDataManager.GetUserViewById(_userViewId);
                    if (userView == null)
                    {
                        return null;
                    }
                    UserViewFilterData userViewFilterData = UserViewFilterData.FromXml(userView.FilterXml);

                    TitleFilterTranslator translator = new TitleFilterTranslator(
                        userViewFilterData.Expression,
                        _projectId,
                        ObjectType.TestScenario,
                        operationRights.UserId);

                    // check if the filter is still valid or not - column names may have changed in the meantime etc.
                    if (!translator.IsFilterValid())
                    {
                        throw new InvalidFilterException(string.Format("Invalid filter provided for {0}s in project {1}. See DF027108 for more information.", ObjectType.TestScenario, _projectId), userViewFilterData.DisplayText);
                    }

                    CriteriaOperator criteria = translator.Convert();

                    // The scenario query takes no text flag, unlike the other three object types.
                    List<TestScenario> result = ProjectBaseObjectsDataManager.GetProjectFolderTestScenarios(_customFields, _projectId, _projectFolderId, _recursive, false, excludeHiddenFields, new FilterCriteria(criteria), QuerySortLimitInfo.None);

                    result = RightsManagementUtils.FilterBaseObjectsByUserRights(operationRights, result).ToList();

                    NotificationDataManager.FetchNotificationInfo(result, operationRights.UserId);

                    return result;
                }
            }
            else
            {
                throw new PermissionException(r);
            }
        }

        /// <summary>
        /// No rights are checked up front; items are fetched first and then filtered per project
        /// below.
        /// </summary>
        public GetItemBrowserItemsResponse GetItemBrowserItems(GetItemBrowserItemsRequest _request)
        {
            bool excludeHiddenFields = true;

            List<aquaBaseObject> baseObjects = new List<aquaBaseObject>();

            using (new ReadOnlySessionScope())
            {
                // Holders are picked by scanning the request once per visible type; holders of
                // other types are never fetched.
                foreach (ObjectType type in ServerSide.Util.ObjectTypeHelper.AllVisibleObjectTypes)
                {
                    List<IdExtendedVersionObjectTypeHolder> entries = _request.Holders.Where(entry => entry.ObjectType == type).ToList();

                    if (entries.Count > 0)
                    {
                        // Id and known version pairs let the single-type fetch report ids it
                        // cannot return through invalidItemIds.
                        List<KeyValuePair<int, ExtendedVersion>> idsWithVersions = entries.Select(entry => new KeyValuePair<int, ExtendedVersion>(entry.Id, entry.Version)).ToList();

                        IList<int> invalidItemIds;
                        // we are allowed to fetch any item in recycle bin, since we only fetch item that we already have.
                        IList<aquaBaseObject> activeBaseObjects = ServerProjectManager.GetItemBrowserItemsSingleObjectType(idsWithVersions, type, _request.FetchText, excludeHiddenFields, out invalidItemIds);

                        // Missing items are replaced by empty objects of the matching type created
                        // through the public parameterless constructor, with only Id set and
                        // InRecycleBin true.
                        Type boType = aqua.Utils.ObjectTypeHelper.GetTypeForObjectType(type);

                        baseObjects.AddRange(activeBaseObjects);

                        foreach (int invalidItemId in invalidItemIds)
                        {
                            // just add an empty dummy with the type that is missing.
                            aquaBaseObject dummyObject = boType.GetConstructor(new Type[] { }).Invoke(null) as aquaBaseObject;

                            dummyObject.Id = invalidItemId;
                            dummyObject.InRecycleBin = true;

                            baseObjects.Add(dummyObject);
                        }
                    }
                }
            }
            // Rights are cached per project id so each project is resolved once.
            Dictionary<int, UserRightsInProject> rightsByProjectId = new Dictionary<int, UserRightsInProject>();

            List<aquaBaseObject> filteredBaseObjects = new List<aquaBaseObject>();
            foreach (aquaBaseObject itemObject in baseObjects)
            {
                // Placeholder objects have ProjectId 0 and InRecycleBin true, so they take this
                // branch and are returned without a rights check.
                if (itemObject.ProjectId == 0 && itemObject.InRecycleBin)
                {
                    // there are no rights to fetch project folder recycle bin with no project
                    filteredBaseObjects.Add(itemObject);
                    continue;
                }

                if (!rightsByProjectId.ContainsKey(itemObject.ProjectId))
                {
                    // Rights are looked up without the access check; a null result drops every
                    // item of that project.
                    rightsByProjectId[itemObject.ProjectId] = ServerRightsManager.GetUserRightsInProjectWithoutChecking(itemObject.ProjectId);
                }

                UserRightsInProject rights = rightsByProjectId[itemObject.ProjectId];

                if (rights != null && rights.AllowViewContent(itemObject.ObjectType, itemObject.ProjectFolderId) == PermissionCheckResult.Granted)
                {
                    filteredBaseObjects.Add(itemObject);
                    continue;
                }
            }

            return new GetItemBrowserItemsResponse(filteredBaseObjects);
        }

        /// <summary>
        /// M_Dyn_SmaT_GetFolder_params_with_aosp_RE_glo_FolderContentResponse_
        /// </summary>
        public FolderContentResponse GetProjectFolderContent(ObjectType _objectType, FolderContentRequest _folderContentRequest)
        {
            bool excludeHiddenFields = true;

            UserRightsInCustomer operationRights = ServerRightsManager.GetUserRightsInCustomer();

            // View rights on the folder or any subfolder for the requested type are required
            // before any data is read.
            PermissionCheckResult r = operationRights.AllowViewContentAnySubfolder(_folderContentRequest.ProjectId, _folderContentRequest.FolderId, _objectType);
            if (r != PermissionCheckResult.Granted)
            {
                throw new PermissionException(r);
            }

            using (new ReadOnlySessionScope())
            {
                Stopwatch funcStopwatch = Stopwatch.StartNew();

                int projectId = _folderContentRequest.ProjectId;
                int folderId = _folderContentRequest.FolderId;
                bool recursive = _folderContentRequest.Recursive;

                // Custom field definitions of the type are read from the project's bare template
                // and used for the full fetch below.
                IList<CustomField> customFields = ProjectTemplateEagerCache.Instance.GetBareProjectTemplateByProjectId(projectId).GetBaseObjectTemplateByType(_objectType).CustomFields;

                // Lightweight id, folder and version information for every item of the folder,
                // recursive if requested, filtered item by item by view rights.
                var actualProjectItems = ProjectBaseObjectsDataManager.GetEssentialBaseObjectInformationForProjectFolder(_objectType, projectId, folderId, recursive);

                // filter not visible objects from the active objects
                List<EssentialBaseObjectInformation> actualProjectFilteredItems = new List<EssentialBaseObjectInformation>();
                foreach (var actualProjectItem in actualProjectItems)
                {
                    if (operationRights.AllowViewContent(actualProjectItem.ProjectId, actualProjectItem.ProjectFolderId, actualProjectItem.ObjectType) == PermissionCheckResult.Granted)
                    {
                        actualProjectFilteredItems.Add(actualProjectItem);
                    }
                }

                actualProjectItems = actualProjectFilteredItems;


                List<EssentialBaseObjectInformation> addedOrUpdatedItemsInformation = new List<EssentialBaseObjectInformation>();

                List<EssentialBaseObjectInformation> updatedItemsInformation = new List<EssentialBaseObjectInformation>();

                List<EssentialBaseObjectInformation> removedItems = new List<EssentialBaseObjectInformation>();

                // find the new or updated items between the two (request and actual server items - compared top level)
                foreach (var foundItem in actualProjectItems)
                {
                    // The client's entries for this item id; several can exist if the client saw
                    // the item in more than one folder.
                    IList<EssentialBaseObjectInformation> removeConstraintCheck = _folderContentRequest.GetAllItemsByObjectId(foundItem.Id);

                    if (removeConstraintCheck != null && removeConstraintCheck.Count > 0)
                    {
                        // item was formerly available check if it needs an update.

                        bool foundInRequestItems = false;
                        foreach (var requestItem in removeConstraintCheck)
                        {
                            // A client entry in another folder means the item moved, so that entry
                            // is reported removed; an entry in the same folder is compared and
                            // marked updated when stale.
                            if (requestItem.ProjectFolderId != foundItem.ProjectFolderId)
                            {
                                // item moved without a recognition of the added/deleted items
                                removedItems.Add(requestItem);
                            }
                            else
                            {
                                foundInRequestItems = true;
                                if (!requestItem.CheckIfUpToDateConsiderSubOperationNumber(foundItem))
                                {
                                    updatedItemsInformation.Add(foundItem);
                                }
                            }
                        }
                        // When none of the client's entries is in the item's current folder, the
                        // item is reported added. For example client item 42 in folder 5 and
                        // server item 42 in folder 8 gives removed(42@5) and added(42@8).
                        if (!foundInRequestItems)
                        {
                            addedOrUpdatedItemsInformation.Add(foundItem);
                        }
                    }
                    else
                    {
                        // item is nowhere to find it in requestItems thus it is new
                        addedOrUpdatedItemsInformation.Add(foundItem);
                    }
                }

                // search for items that disappeared contrasted to the compare list. this only happens with security issues.
                if (_folderContentRequest.ContainedItems != null)
                {
                    // Client entries whose id is not among the current visible items are reported
                    // removed; Find is a linear search per client entry.
                    foreach (var requestItem in _folderContentRequest.ContainedItems)
                    {
                        if (actualProjectItems.Find(elem => elem.Id == requestItem.Id) == null)
                        {
                            // item was moved or deleted without security notification.
                            removedItems.Add(requestItem);
                        }
                    }
                }

                // only fetch what is new
                List<int> itemIds = new List<int>();
                // Only added and updated items are loaded in full; removed ones are answered from
                // the client's own data.
                itemIds.AddRange(addedOrUpdatedItemsInformation.ConvertAll(elem => elem.Id));
                itemIds.AddRange(updatedItemsInformation.ConvertAll(elem => elem.Id));

                var items = ProjectBaseObjectsDataManager.GetProjectFolderContentBaseDataByIdsLoopingNoConsistencyCheck(_objectType, itemIds, customFields, projectId, folderId, recursive, excludeHiddenFields);

                NotificationDataManager.FetchNotificationInfo(items, operationRights.UserId);

                FolderContentResponse response = new FolderContentResponse();

                // Counts are computed with the caller's rights for the same folder and recursion.
                response.ProjectFolderCounts = ServerProjectManager.GetElementCountForProjectFolder(operationRights, projectId, folderId, recursive);

                // Added and updated items are resolved through this dictionary, so every id in
                // those lists must come back from the fetch or the indexer throws
                // KeyNotFoundException.
                IDictionary<int, aquaBaseObject> aquaBaseObjectsDict = items.ToDictionary(elem => elem.Id);

                // Response order is removed items, then added, then modified.
                removedItems.ForEach(aquaObject =>
                {
                    response.Items.Add(FolderContentResponseItem.CreateForRemovedItem(aquaObject));
                });
                addedOrUpdatedItemsInformation.ForEach(aquaObject =>
                {
                    aquaBaseObject baseObject = aquaBaseObjectsDict[aquaObject.Id];
                    response.Items.Add(FolderContentResponseItem.CreateForAddedItem(baseObject));
                });
                updatedItemsInformation.ForEach(aquaObject =>
                {
                    aquaBaseObject baseObject = aquaBaseObjectsDict[aquaObject.Id];
                    response.Items.Add(FolderContentResponseItem.CreateForModifiedItem(baseObject));
                });

                // Elapsed time covers data fetching only, not serialization of the response.
                _Log.DebugFormat(
                    "GetProjectFolderContent ends here. Took {0} ms to fetch data (excluding serialization). ObjectType: {1}, ProjectId: {2}, FolderId: {3}, Recursive: {4}. Returning {5} items.",
                    funcStopwatch.ElapsedMilliseconds, _objectType, _folderContentRequest.ProjectId,
                    _folderContentRequest.FolderId, _folderContentRequest.Recursive, response.Items.Count);
                return response;
            }
        }

        public ProjectFolderCounts GetElementCountForProjectFolder(int _projectId, int _projectFolderId, bool _recursive)
        {
            UserRightsInCustomer operationRightsProject = ServerRightsManager.GetUserRightsInCustomer();
            using (new ReadOnlySessionScope())
            {
                // Counts are computed with customer-level rights; project access is not checked
                // separately here.
                return ServerProjectManager.GetElementCountForProjectFolder(operationRightsProject, _projectId, _projectFolderId, _recursive);
            }
        }

        public ManageableUsersWithProjectsAssignments GetManageableUsersWithProjectAssignments()
        {
            UserRightsInCustomer operationRights = ServerRightsManager.GetUserRightsInCustomer();
            PermissionCheckResult permissionCheckResult = operationRights.AllowConfigureAnyUsers();
            // The response object is built before the check but returned only when the right is
            // granted.
            ManageableUsersWithProjectsAssignments manageableUsersWithProjectsAssignments = new ManageableUsersWithProjectsAssignments();
            if (permissionCheckResult == PermissionCheckResult.Granted)
            {
                manageableUsersWithProjectsAssignments.ProjectNamesById = new Dictionary<int, string>();
                using (new ReadOnlySessionScope())
                {
                    manageableUsersWithProjectsAssignments.ProjectNamesById = ProjectDataManager.GetProjectNamesAndIds(operationRights.CustomerId);
                    List<int> allowedProjectIds = new List<int>();
                    List<int> deniedProjectIds = new List<int>();
                    // Every customer project is split by AllowConfigureUsers; denied projects are
                    // removed from the name map, so the tree loop below covers only manageable
                    // projects.
                    foreach (int projectId in manageableUsersWithProjectsAssignments.ProjectNamesById.Keys)
                    {
                        if (operationRights.AllowConfigureUsers(projectId) != PermissionCheckResult.Granted)
                        {
                            deniedProjectIds.Add(projectId);
                        }
                        else
                        {
                            allowedProjectIds.Add(projectId);
                        }
                    }
                    // remove projects that user cannot manage
                    foreach (int projectId in deniedProjectIds)
                    {
                        manageableUsersWithProjectsAssignments.ProjectNamesById.Remove(projectId);
                    }
                    Dictionary<int, ProjectTreeTransfer> projectTreesTransferByProjectId = new Dictionary<int, ProjectTreeTransfer>();
                    foreach (int projectId in manageableUsersWithProjectsAssignments.ProjectNamesById.Keys)
                    {
                        // Each manageable project's cached tree is converted to its transfer form.
                        ProjectTreeTransfer projectTreeTransfer = ProjectTreeCache.Instance.GetCachedProjectTree(projectId).ToProjectTreeTransfer();
                        projectTreesTransferByProjectId.Add(projectId, projectTreeTransfer);
                    }
                    manageableUsersWithProjectsAssignments.ProjectTressById = projectTreesTransferByProjectId;

                    // users are from customer and are not deleted
                    if (operationRights.AllowViewAllCustomerUsers() == PermissionCheckResult.Granted)
                    {
                        // get users in the customer
                        manageableUsersWithProjectsAssignments.ManagedUsers = UserDataManager.GetUsersByCustomerId(operationRights.CustomerId, false);
                    }
                    else
                    {
                        // get users in the managed projects
                        manageableUsersWithProjectsAssignments.ManagedUsers = UserDataManager.GetUsersByProjectIds(allowedProjectIds, false); // returned users are deleted or not
                    }



                    // now include also the project assignments
                    manageableUsersWithProjectsAssignments.ProjectUserAssignments = RightsManagementDataManager.GetProjectUserAssignmentsForProjectIds(allowedProjectIds); // contains roles from multiple customers for the compare on customer basis

                    // Customer-level assignments are only sent to callers with the customer-role
                    // right; others receive null.
                    if (operationRights.AllowConfigureCustomerRoles() == PermissionCheckResult.Granted)
                    {
                        manageableUsersWithProjectsAssignments.CustomerUserAssignments = RightsManagementDataManager.GetCustomerUserAssignmentsForCustomer(operationRights.CustomerId); // contains roles from multiple customers for the compare on customer basis
                    }
                    else
                    {
                        manageableUsersWithProjectsAssignments.CustomerUserAssignments = null;
                    }

                    // All user profile assignments are loaded, reduced to the managed users and
                    // grouped into one list per user id.
                    HashSet<int> allUsersIds = new HashSet<int>(manageableUsersWithProjectsAssignments.ManagedUsers.Select(u => u.Id));
                    manageableUsersWithProjectsAssignments.UserAssignedProfiles = UserDataManager.GetAllUsersAssignedProfiles().Where(uap => allUsersIds.Contains(uap.User.Id)).GroupBy(uap => uap.User.Id).ToDictionary(grp => grp.Key, grp => (IList<UserAssignedProfile>)grp.ToList());

                    // The license info is read twice, once for the licenses and once for the
                    // profile instances.
                    manageableUsersWithProjectsAssignments.Licenses = ServerLicenseManager.GetLicenseInfoForCustomerReadOnly(operationRights.CustomerId).AquaLicenseInfos;
                    manageableUsersWithProjectsAssignments.LicenseProfileInstances = ServerLicenseManager.GetLicenseInfoForCustomerReadOnly(operationRights.CustomerId).AquaLicenseProfileInstances;
                }
                return manageableUsersWithProjectsAssignments;
            }
            else
            {
                throw new PermissionException(permissionCheckResult);
            }
        }

        public ManageableUserWithProjectsAssignments GetManageableUserWithProjectAssignments(int userId)
        {
            UserRightsInCustomer operationRights = ServerRightsManager.GetUserRightsInCustomer();
            PermissionCheckResult permissionCheckResult = operationRights.AllowConfigureAnyUsers();
            if (permissionCheckResult == PermissionCheckResult.Granted)
            {
                using (new ReadOnlySessionScope())
                {
                    // The user right check covers all users; ServerProjectManager applies the
                    // rights object when building this user's view.
                    return ServerProjectManager.GetManageableUserWithProjectAssignments(operationRights, userId);
                }
            }
            else
            {
                throw new PermissionException(permissionCheckResult);
            }
        }

        public ManageableUsers GetManageableUsers()
        {
            UserRightsInCustomer operationRights = ServerRightsManager.GetUserRightsInCustomer();
            PermissionCheckResult permissionCheckResult = operationRights.AllowConfigureAnyUsers();
            if (permissionCheckResult == PermissionCheckResult.Granted)
            {
                using (new ReadOnlySessionScope())
                {
                    // The rights object is passed on so ServerProjectManager can restrict the
                    // result to what the caller manages.
                    return ServerProjectManager.GetManageableUsers(operationRights);
                }
            }
            else
            {
                throw new PermissionException(permissionCheckResult);
            }
        }

        public ManageableLicenses GetManageableLicenses()
        {
            UserRightsInCustomer operationRights = ServerRightsManager.GetUserRightsInCustomer();
            PermissionCheckResult permissionCheckResult = operationRights.AllowConfigureAnyUsers();
            if (permissionCheckResult == PermissionCheckResult.Granted)
            {
                using (new ReadOnlySessionScope())
                {
                    // Only the license list is filled in; no user or project data is read.
                    ManageableLicenses manageableLicenses = new ManageableLicenses
                    {
                        Licenses = ServerLicenseManager.GetLicenseInfoForCustomerReadOnly(operationRights.CustomerId).AquaLicenseInfos
                    };
                    return manageableLicenses;
                }
            }
            else
            {
                throw new PermissionException(permissionCheckResult);
            }
        }


        /// <summary>
        /// Only users with method reading scenarioPermission can read security settings
        /// </summary>
        public IList<ProjectUserAssignment> GetProjectUserAssignmentsForProject(int _projectId)
        {
            PermissionCheckResult permissionCheckResult = ServerRightsManager.GetUserRightsInCustomer().AllowConfigureUsers(_projectId);
            if (permissionCheckResult == PermissionCheckResult.Granted)
            {
                using (new ReadOnlySessionScope())
                {
                    // Users of the project, deleted ones included, are mapped by id; assignments
                    // whose user is missing or deleted are dropped, and each kept assignment gets
                    // the full User object.
                    IList<User> users = UserDataManager.GetUsersByProjectIds(new List<int> { _projectId }, false);
                    Dictionary<int, User> usersInProjectMap = users.ToDictionary(a => a.Id);

                    IList<ProjectUserAssignment> projectAssignments = RightsManagementDataManager.GetProjectUserAssignmentsForProjectIds(new List<int> { _projectId });
                    List<ProjectUserAssignment> filteredProjectAssignments = new List<ProjectUserAssignment>();
                    foreach (ProjectUserAssignment pua in projectAssignments)
                    {
                        if (usersInProjectMap.ContainsKey(pua.User.Id))
                        {
                            User user = usersInProjectMap[pua.User.Id];
                            if (!user.Deleted)
                            {
                                pua.User = user;
                                filteredProjectAssignments.Add(pua);
                            }
                        }
                    }

                    return filteredProjectAssignments;
                }
            }
            else
            {
                throw new PermissionException(permissionCheckResult);
            }
        }

        public string GetProjectNameById(int _projectId)
        {
            // The rights result is not used; the call matters only through the access check it
            // makes.
            _serverRightsManager.GetUserRightsInProject(_projectId); // check scenarioPermission
            using (_sessionScopeProvider.CreateReadOnlySessionScope())
            {
                return ProjectDataManager.GetProjectNameById(_projectId);
            }
        }

        /// <summary>
        /// Only the source project's rights are resolved; the target id goes directly to the data
        /// manager.
        /// </summary>
        public ConversionConfiguration GetConversionConfiguration(int _sourceProjectId, int _targetProjectId)
        {
            // source project id is implicitly the project owning the folder tree we are copying
            ServerRightsManager.GetUserRightsInProject(_sourceProjectId); // check scenarioPermission
            using (new ReadOnlySessionScope())
            {
                return ProjectDataManager.GetConversionConfiguration(_sourceProjectId, _targetProjectId);
            }
        }


        public IList<UserAssignedProfile> GetUserAssignedProfiles(int _userId)
                {
            UserRightsInCustomer operationRights = ServerRightsManager.GetUserRightsInCustomer();
            // Callers may read their own profiles without the user-configuration right.
            if (operationRights.AllowConfigureAnyUsers() == PermissionCheckResult.Granted || operationRights.UserId == _userId)
            {
                using (new ReadOnlySessionScope())
            {
                    return UserDataManager.GetUserAssignedProfiles(_userId, false);
                }
                }
                        else
                        {
                throw new PermissionException(PermissionCheckResult.Denied);
            }
                    }

        public void SaveUserAssignedProfiles(int _userId, IList<UserAssignedProfile> _profiles)
                {
            UserRightsInCustomer operationRights = ServerRightsManager.GetUserRightsInCustomer();
            // Saving always needs the any-users right, even for the caller's own profiles.
            if (operationRights.AllowConfigureAnyUsers() == PermissionCheckResult.Granted)
                    {
                using (ReadWriteSessionScope session = new ReadWriteSessionScope())
                {
                    User user = session.Session.Get<User>(_userId);
                    if (user == null)
                    {
                        // A missing user is reported as PermissionException rather than
                        // ObjectNotFoundException.
                        throw new PermissionException("User does not exist");
                    }

                    ServerUserManager.SaveUserProfileAssignments(operationRights.CustomerId, user, _profiles);

                    // The license user limit is checked after the profiles are saved and before
                    // Commit, so an exceeded limit aborts the save.
                    ServerUserManager.EnsureMaxUserCount(operationRights.CustomerId, ServerLicenseManager.GetLicenseInfoForCustomer(operationRights.CustomerId, true));

                    session.Commit();
                }
                        }
                        else
                        {
                throw new PermissionException(PermissionCheckResult.Denied);
            }
        }

        public IList<string> GetIdsOfFieldValueSetsWithSubtemplates(int templateId, int ownerProjectId)
        {
            //If a project subtemplate value is deleted, from the Configure Project perspective, then that is considered safe
            PermissionCheckResult permissionCheckResult = ServerRightsManager.GetUserRightsInProjectByProjectTemplate(templateId, ownerProjectId, false).AllowConfigureProject();
            // Rights come from the template and its owner project; the false flag is passed
            // through.
            if (permissionCheckResult == PermissionCheckResult.Granted)
            {
                using (new ReadOnlySessionScope())
                {
                    // Walks every project using the template, its sub-templates and their
                    // base-object sub-templates, collecting the unique id of each value set with
                    // at least one non-deleted value; the HashSet removes repeats across projects.
                    HashSet<string> uniqueValueSetIds = new HashSet<string>();

                    foreach (int projectId in ProjectDataManager.GetProjectsUsedByTemplate(templateId))
                    {
                        foreach (ProjectSubTemplate subTemplate in ProjectSubTemplatesEagerCache.Instance.GetProjectSubTemplatesByProjectId(projectId).SubTemplates)
                        {
                            foreach (BaseObjectSubTemplate baseObject in subTemplate.GetAllBaseObjectSubTemplates())
                            {
                                foreach (SubTemplateFieldValueSet valueSet in baseObject.ValueSets)
                                {
                                    if (valueSet.FieldValues.Any(fv => !fv.Deleted))
                                    {
                                        uniqueValueSetIds.Add(valueSet.UniqueId);
                                    }
                                }
                            }
                        }
                    }

                    return uniqueValueSetIds.ToList();
                }
            }
            else
            {
                throw new PermissionException(Dto.RightsManagement.PermissionCheckResult.Denied);
            }
        }

        public IList<Role> GetProjectRoles()
        {
            // The variant without project permissions is enough, since only the customer id is
            // read.
            var operationRights = _serverRightsManager.GetUserRightsInCustomerWithoutProjectPermissions();
            using (_sessionScopeProvider.CreateReadOnlySessionScope())
            {
                return _rightsManagementDataManager.GetRolesForProjectsInCustomer(operationRights.CustomerId);
            }
        }

        /// <summary>
        /// Always throws NotSupportedException; the project id is not looked at.
        /// </summary>
        public void SyncExternalProjectConfig(int _projectId)
        {
            // external config import functionality was removed 2017-05-25
            throw new NotSupportedException("The external project functionality has been removed.");
        }

        public IList<ProjectPlanActivity> GetUserProjectPlanActivitiesInProject(int _projectId, bool _includePastActivities)
        {
            var operationRights = ServerRightsManager.GetUserRightsInCustomer();

            // Project access is checked before the single-project lookup.
            if (!operationRights.AllowProjectAccess(_projectId))
            {
                throw new PermissionException("Not allwoed to access this project.");
            }

            using (new ReadOnlySessionScope())
            {
                // Reuses the multi-project method and indexes its result by _projectId.
                return ServerProjectManager.GetHomePanelUserActivitiesInProjects(operationRights, _includePastActivities, new[] { _projectId })[_projectId];
            }
        }

        public IDictionary<int, IList<ProjectPlanActivity>> GetUserProjectPlanActivitiesInProjects(IList<int> _projectIds, bool _includePastActivities)
        {
            var operationRights = ServerRightsManager.GetUserRightsInCustomer();

            using (new ReadOnlySessionScope())
            {
                // The caller's rights are passed with the ids; the returned map is keyed by
                // project id.
                return ServerProjectManager.GetHomePanelUserActivitiesInProjects(operationRights, _includePastActivities, _projectIds);
            }
        }

        public IDictionary<int, IList<Sprint>> GetSprintsForMultipleProjects(IList<int> _projectIds, bool _includeDeleted)
        {
            var operationRights = ServerRightsManager.GetUserRightsInCustomer();

            // Projects the caller cannot access are dropped from the list before the query rather
            // than rejected.
            _projectIds = _projectIds.Where(projectId => operationRights.AllowProjectAccess(projectId)).ToList();

            using (new ReadOnlySessionScope())
            {
                return AgileDataManager.GetSprintsForMultipleProjects(_projectIds, _includeDeleted);
            }
        }

        public int SaveSprint(Sprint _sprint)
        {
            UserRightsInCustomer operationRights = ServerRightsManager.GetUserRightsInCustomer();
            // The granted branch is empty; on refusal the right is evaluated a second time to
            // build the exception.
            if (operationRights.AllowAGSprintCreateEditAll(_sprint.ProjectId) == PermissionCheckResult.Granted)
            {
                // ok
            }
            else
            {
                throw new PermissionException(operationRights.AllowAGSprintCreateEditAll(_sprint.ProjectId));
            }
            using (ReadWriteSessionScope readWriteSessionScope = new ReadWriteSessionScope())
            {

                // Name uniqueness is checked only among active sprints of the project, excluding
                // this sprint's own id so re-saving keeps its name; inactive sprints are not
                // checked.
                if (_sprint.Active && AgileDataManager.CheckActiveSprintInProjectByName(_sprint.ProjectId, _sprint.Name, _sprint.Id))
                {
                    throw new ObjectNameNotUniqueException();
                }

                // The id assigned on save is returned after the commit.
                readWriteSessionScope.SaveOrUpdate(_sprint);

                // A sprint-changed SignalR event with this sprint's id is registered before the
                // commit.
                SignalRCachedContentChangedManager signalREvent = SignalRCachedContentChangedManager.GetInstanceInCallContext();
                var cachedContentChangedUserSignalREvent = new CachedContentChangedSprintSignalREvent(operationRights.CustomerId)
                {
                    SprintIds = new[] { _sprint.Id }
                };
                signalREvent.RegisterEvent(cachedContentChangedUserSignalREvent);
                
                readWriteSessionScope.Commit();
            }
            return _sprint.Id;
        }

        public void DeleteSprint(int _sprintId)
        {
            UserRightsInCustomer operationRights = ServerRightsManager.GetUserRightsInCustomer();
            // The permission check runs in a read-only scope; the write scope below loads the
            // sprint again.
            using (ReadOnlySessionScope readOnlySessionScope = new ReadOnlySessionScope())
            {
                Sprint sprint = readOnlySessionScope.Session.Get<Sprint>(_sprintId);
                if (sprint == null)
                {
                    throw new ObjectNotFoundException();
                }

                if (operationRights.AllowAGSprintDeleteAll(sprint.ProjectId) == PermissionCheckResult.Granted)
                {
                    // ok
                }
                else
                {
                    throw new PermissionException(operationRights.AllowAGSprintDeleteAll(sprint.ProjectId));
                }
            }
            using (ReadWriteSessionScope readWriteSessionScope = new ReadWriteSessionScope())
            {
                // Deletion is soft: the sprint goes to the recycle bin and is deactivated, then a
                // sprint event is registered.
                Sprint sprint = readWriteSessionScope.Session.Get<Sprint>(_sprintId);
                sprint.InRecycleBin = true;
                sprint.Active = false;
                readWriteSessionScope.SaveOrUpdate(sprint);

                SignalRCachedContentChangedManager signalREvent = SignalRCachedContentChangedManager.GetInstanceInCallContext();
                var cachedContentChangedUserSignalREvent = new CachedContentChangedSprintSignalREvent(operationRights.CustomerId)
                {
                    SprintIds = new[] { sprint.Id }
                };
                signalREvent.RegisterEvent(cachedContentChangedUserSignalREvent);
                
                readWriteSessionScope.Commit();
            }
        }

        public Sprint GetSprintById(int _sprintId)
        {
            // The sprint is loaded first and access is checked afterwards against its project; a
            // missing sprint returns null without any project check.
            UserRightsInCustomer operationRights = ServerRightsManager.GetUserRightsInCustomer();
            Sprint sprint = null;
            using (ReadOnlySessionScope readOnlySessionScope = new ReadOnlySessionScope())
            {
                sprint = readOnlySessionScope.Session.Get<Sprint>(_sprintId);
            }

            if (sprint == null)
            {
                return null;
            }

            if (!operationRights.AllowProjectAccess(sprint.ProjectId))
            {
                throw new PermissionException(PermissionCheckResult.Denied);
            }

            return sprint;
        }

        public IList<SprintItemData> GetItemsInSprints(IList<int> _sprintIds)
        {
            UserRightsInCustomer operationRights = ServerRightsManager.GetUserRightsInCustomer();
            using (ReadOnlySessionScope readOnlySessionScope = new ReadOnlySessionScope())
            {
                List<SprintItemData> sprintItemDataList = new List<SprintItemData>();
                // Sprints are validated in order; the first missing or forbidden sprint aborts the
                // whole call, so no partial list is returned.
                foreach (var sprintId in _sprintIds)
                {
                    Sprint sprint = readOnlySessionScope.Session.Get<Sprint>(sprintId);
                    if (sprint == null)
                    {
                        throw new ObjectNotFoundException("Sprint not found: " + sprintId);
                    }

                    if (operationRights.AllowAGViewAll(sprint.ProjectId) != PermissionCheckResult.Granted)
                    {
                        throw new PermissionException(operationRights.AllowAGViewAll(sprint.ProjectId));
                    }

                    // Items of all sprints are appended to one list in the order of the ids
                    // passed.
                    sprintItemDataList.AddRange(AgileDataManager.GetItemsInSprint(sprintId));
                }
                return sprintItemDataList;
            }
        }

        public SprintStatistic GetItemStatisticInSprint(int _sprintId)
        {
            UserRightsInCustomer operationRights = ServerRightsManager.GetUserRightsInCustomer();
            using (ReadOnlySessionScope readOnlySessionScope = new ReadOnlySessionScope())
            {
                // A missing sprint throws ObjectNotFoundException here, unlike GetSprintById,
                // which returns null.
                Sprint sprint = readOnlySessionScope.Session.Get<Sprint>(_sprintId);
                if (sprint == null)
                {
                    throw new ObjectNotFoundException("Sprint not found: " + _sprintId);
                }

                if (operationRights.AllowAGViewAll(sprint.ProjectId) != PermissionCheckResult.Granted)
                {
                    throw new PermissionException(operationRights.AllowAGViewAll(sprint.ProjectId));
                }

                return AgileDataManager.GetItemStatisticInSprint(_sprintId);
            }
        }

        public void CopyUserAssignments(int _sourceProjectId, int _targetProjectId)
        {
            UserRightsInCustomer operationRights = ServerRightsManager.GetUserRightsInCustomer();

            // check that projects actually exist and user is allowed to access them?
            PermissionCheckResult permissionCheckResult = operationRights.AllowConfigureUsers(_sourceProjectId);
            // User configuration rights are needed in both the source and the target project.
            if (permissionCheckResult != PermissionCheckResult.Granted)
            {
                throw new PermissionException(permissionCheckResult);
            }
            permissionCheckResult = operationRights.AllowConfigureUsers(_targetProjectId);
            if (permissionCheckResult != PermissionCheckResult.Granted)
            {
                throw new PermissionException(permissionCheckResult);
            }

            List<ProjectUserAssignment> changedUserProjectAssignments = new List<ProjectUserAssignment>();

            using (new ReadOnlySessionScope())
            {
                IList<ProjectUserAssignment> sourceAssignments = RightsManagementDataManager.GetProjectUserAssignmentsForProjectIds(new List<int> { _sourceProjectId });
                IList<ProjectUserAssignment> targetAssignments = RightsManagementDataManager.GetProjectUserAssignmentsForProjectIds(new List<int> { _targetProjectId });

                // Each source assignment is mapped to the target project, either at the root or at
                // the folder with the same path.
                foreach (ProjectUserAssignment sourceAssignment in sourceAssignments)
                {
                    int? targetFolderId = null;
                    // Root assignments map to the target root.
                    if (sourceAssignment.FolderId == 0)
                    {
                        targetFolderId = 0;
                    }
                    else
                    {
                        // The first path segment is replaced by the target project name. For
                        // example "Alpha/Specs/UI" with target "Beta" becomes "Beta/Specs/UI".
                        string sourceFolderPath = ProjectDataManager.GetFolderPath(_sourceProjectId, sourceAssignment.FolderId);
                        string targetFolderPath = ProjectDataManager.GetProjectNameById(_targetProjectId) + "/" + sourceFolderPath.Split(new char[] { '/' }, 2)[1]; // remove project identifier in the path, we have _sourceProject and _targetProject
                        int parentFolder = -1;
                        int targetFolderIdTmp = -1;
                        ProjectDataManager.GetProjectFolderByPath(targetFolderPath, out parentFolder, out targetFolderIdTmp);
                        // A folder id of 0 or below from the lookup means the target has no such
                        // folder, and the assignment is skipped.
                        targetFolderId = targetFolderIdTmp > 0 ? (int?)targetFolderIdTmp : null;
                    }

                    // Assignments the target already has for the same user and folder are skipped;
                    // the role is not compared.
                    if (targetFolderId != null && targetAssignments.FirstOrDefault(a => a.User.Id == sourceAssignment.User.Id && a.FolderId == targetFolderId.Value) == null)
                    {
                        // The clone gets Id 0 so the save treats it as a new assignment in the
                        // target project and folder.
                        ProjectUserAssignment copy = sourceAssignment.Clone<ProjectUserAssignment>();
                        copy.Id = 0;
                        copy.ProjectId = _targetProjectId;
                        copy.FolderId = targetFolderId.Value;
                        changedUserProjectAssignments.Add(copy);
                    }
                }
            }

            // Saved through SaveUsersAndProjectAssignments with no user or role changes, no
            // customer-admin list and notifications off, so all its assignment checks and audit
            // entries apply.
            SaveUsersAndProjectAssignments(new List<UserWithProfile>(), changedUserProjectAssignments, null, null, null, false);
        }

        public IList<ExternalCustomStringPluginDescriptor> GetCustomStringPlugins()
        {
            // just check permission?
            ServerRightsManager.GetUserRightsInCustomer();
            using (new ReadOnlySessionScope())
            {
                // Only the plugin descriptors are returned, not the plugins themselves.
                return ServerProjectTemplateManager.GetExternalCustomStringPlugins().Select(plugin => plugin.GetDescriptor()).ToList(); // load them - they  are needed on client side for "Edit" button
            }
        }

        public IList<object> ExecuteCustomStringPlugins(int _projectId, IList<CustomStringPluginInstanceData> _dataList)
        {
            UserRightsInCustomer operationRights = ServerRightsManager.GetUserRightsInCustomer();
            // Folder 0 is used, so the caller needs view rights for some type somewhere in the
            // project.
            PermissionCheckResult permissionCheckResult = operationRights.AllowViewContentAnySubfolderAnyType(_projectId, 0);
            if (permissionCheckResult != PermissionCheckResult.Granted)
            {
                throw new PermissionException("Access not permitted", permissionCheckResult);
            }
            using (new ReadOnlySessionScope())
            {
                IList<IExternalCustomStringPlugin> plugins = ServerProjectTemplateManager.GetExternalCustomStringPlugins();
                List<object> retVal = new List<object>();
                foreach (CustomStringPluginInstanceData data in _dataList)
                {
                    // Every entry must name the project passed in; one mismatch aborts the whole
                    // batch.
                    if (data.ProjectId != _projectId)
                    {
                        throw new PermissionException("Invalid projectId: " + data.ProjectId + " vs " + _projectId);
                    }

                    // search for the plugin
                    IExternalCustomStringPlugin plugin = plugins.FirstOrDefault(p => p.GetDescriptor().PluginName == data.PluginName);
                    // Plugins are matched by descriptor name, and the first match is used.
                    if (plugin == null)
                    {
                        throw new CustomStringPluginException("Plugin not recognized: " + data.PluginName, data.PluginName);
                    }

                    // Any plugin exception is wrapped into CustomStringPluginException whose
                    // message includes the original exception's text; one failure aborts the whole
                    // batch.
                    try
                    {
                        retVal.Add(plugin.Execute(data, operationRights));
                    }
                    catch (Exception e)
                    {
                        throw new CustomStringPluginException(string.Format("Exception occurred when executing plugin {0}: {1}", plugin.GetDescriptor().PluginName, e), plugin.GetDescriptor().PluginName);
                    }
                }

                // Results are in the same order as the input entries.
                return retVal;
            }
        }

        // uses GetItemsInProject function for projectionType ALL
        public BaseObjectDataFetchResult GetItemsInProject(ObjectType _objectType, CultureInfo _cultureInfo, int _projectId, int _folderId, bool _recursive, bool _includeArchived, String _filter, IList<DataFetchSortInfo> _sort, int? _firstResult, int? _maxResults)
        {
            UserRightsInCustomer operationRights = ServerRightsManager.GetUserRightsInCustomer();
            using (new ReadOnlySessionScope())
            {
                // The caller's rights go into the fetch, which applies them to folder and item
                // access.
                return BaseObjectDataFetchManagerAccessor.GetItemsInProject(_objectType, _cultureInfo, operationRights, _projectId, _folderId, _recursive, _includeArchived, _filter, _sort, _firstResult, _maxResults);
            }
        }

        // uses GetItemsInProject function for projectionType ALL
        public IDictionary<ObjectType, BaseObjectDataFetchResult> GetItemsInProject(IList<ObjectType> _objectTypes, CultureInfo _cultureInfo, int _projectId, int _folderId, bool _recursive, bool _includeArchived, String _filter, IList<DataFetchSortInfo> _sort, int? _firstResult, int? _maxResults)
        {
            // One fetch per requested type with the same folder, filter, sort and paging; a
            // repeated type in _objectTypes makes Dictionary.Add throw ArgumentException.
            IUserRightsInCustomer operationRights = _serverRightsManager.GetUserRightsInCustomer();
            using (_sessionScopeProvider.CreateReadOnlySessionScope())
            {
                Dictionary<ObjectType, BaseObjectDataFetchResult> retVal = new Dictionary<ObjectType, BaseObjectDataFetchResult>();
                foreach (ObjectType objectType in _objectTypes)
                {
                    retVal.Add(objectType, _baseObjectDataFetchManagerAccessor.GetItemsInProject(objectType, _cultureInfo, operationRights, _projectId, _folderId, _recursive, _includeArchived, _filter, _sort, _firstResult, _maxResults));
                }

                return retVal;
            }
        }

        public BaseObjectDataFetchResult GetItemsInProject(BaseObjectDataFetchRequest request)
        {
            IUserRightsInCustomer operationRights = _serverRightsManager.GetUserRightsInCustomer();
            using (ISessionScope session = _sessionScopeProvider.CreateReadOnlySessionScope())
            {
                // The request carries all fetch settings; the reader receives the session and the
                // caller's rights.
                return _baseObjectReader.GetItems(session.Session, operationRights, request);
            }
        }

        public BaseObjectDataFetchResult GetItemsInProjectStatusFiltered(BaseObjectDataFetchRequest request)
        {
            IUserRightsInCustomer operationRights = _serverRightsManager.GetUserRightsInCustomer();
            using (ISessionScope session = _sessionScopeProvider.CreateReadOnlySessionScope())
            {
                // The complete template of the request's project is read from the cache to collect
                // its status values.
                ProjectTemplate template = _cachesAccessor.Projects.GetCompleteProjectTemplateByProject(request.ProjectId);

                // Ids of non-deleted status values flagged AgileStatusHideInBacklog are collected
                // across the defect, requirement and test case templates; Union removes repeated
                // entries.
                int[] showWithStatusIds = template.DefectTemplate.StatusFieldValueSet.FieldValues
                    .Union(template.RequirementTemplate.StatusFieldValueSet.FieldValues)
                    .Union(template.TestCaseTemplate.StatusFieldValueSet.FieldValues)
                    .Where(status => status.AgileStatusHideInBacklog && !status.Deleted)
                    .Select(x => x.Id)
                    .ToArray();

                // The collected ids are passed to the reader as showWithStatusIds together with
                // the request.
                return _baseObjectReader.GetItems(session.Session, operationRights, request, showWithStatusIds);
            }
        }

        // uses GetItemsInProject function for projectionType ALL
        public BaseObjectDataFetchResult GetItemsInProjects(ObjectType _objectType, CultureInfo _cultureInfo, IList<int> _projectIds, bool _includeArchived, String _filter, IList<DataFetchSortInfo> _sort, int? _firstResult, int? _maxResults)
        {
            // let's us the operation rights on customer level, project level gets checked in between
            UserRightsInCustomer operationRights = ServerRightsManager.GetUserRightsInCustomer();

            // Customer-level rights are passed for all projects at once.
            using (new ReadOnlySessionScope())
            {
                return BaseObjectDataFetchManagerAccessor.GetItemsInProjects(_objectType, _cultureInfo, operationRights, _projectIds, _includeArchived, _filter, _sort, _firstResult, _maxResults);
            }
        }

        public DataFetchGroupsResult GetGroupInfosInProject(ObjectType _objectType, CultureInfo _cultureInfo, int _projectId, int _folderId, bool _recursive, bool _includeArchived, string _filter, IList<DataFetchSortInfo> _sort)
        {
            UserRightsInCustomer operationRights = ServerRightsManager.GetUserRightsInCustomer();
            using (new ReadOnlySessionScope())
            {
                // Group information uses the same filter and sort inputs as the item fetch but no
                // paging.
                return BaseObjectDataFetchManagerAccessor.GetGroupInfos(_objectType, _cultureInfo, operationRights, _projectId, _folderId, _recursive, _includeArchived, _filter, _sort);
            }
        }

        public TestJobExecutionDataFetchResult GetExecutionsInProject(int _projectId, int _folderId, bool _recursive, bool _includeArchived, String _filter, IList<DataFetchSortInfo> _sort, int? _firstResult, int? _maxResults)
        {
            UserRightsInCustomer operationRights = ServerRightsManager.GetUserRightsInCustomer();
            using (new ReadOnlySessionScope())
            {
                // Statistics are not requested here; GetExecutionsAndStatisticsInProject sets
                // IncludeStatistics.
                var fetchParams = new TestJobExecutionDataFetchParameters(operationRights, _projectId)
                {
                    FolderId = _folderId,
                    Recursive = _recursive,
                    IncludeArchived = _includeArchived,
                    Filter = _filter,
                    Sort = _sort,
                    FirstResult = _firstResult,
                    MaxResults = _maxResults
                };

                return TestJobExecutionDataFetchManagerAccessor.GetExecutionsInProject(fetchParams);
            }
        }

        public TestJobExecutionDataFetchResult GetExecutionsAndStatisticsInProject(int _projectId, int _folderId, bool _recursive,
            bool _includeArchived, String _filter, IList<DataFetchSortInfo> _sort, int? _firstResult, int? _maxResults)
        {
            UserRightsInCustomer operationRights = ServerRightsManager.GetUserRightsInCustomer();
            using (new ReadOnlySessionScope())
            {
                // Identical to GetExecutionsInProject except that statistics are included.
                var fetchParams = new TestJobExecutionDataFetchParameters(operationRights, _projectId)
                {
                    FolderId = _folderId,
                    Recursive = _recursive,
                    IncludeArchived = _includeArchived,
                    IncludeStatistics = true,
                    Filter = _filter,
                    Sort = _sort,
                    FirstResult = _firstResult,
                    MaxResults = _maxResults
                };

                return TestJobExecutionDataFetchManagerAccessor.GetExecutionsInProject(fetchParams);
            }
        }

        public BaseObjectSearchDataFetchResult GetItemsForGlobalSearch(BaseObjectSearchDataFetchRequest searchRequest)
        {
            List<SearchedAquaBaseObject> totalSearchedObjects = new List<SearchedAquaBaseObject>();

            // Per project: resolve the name, which also checks access, fetch all requested types
            // with the search text and no paging, then flatten them to search results.
            foreach (KeyValuePair<int, IList<ObjectType>> entry in searchRequest.ProjectObjectTypes)
            {
                string projectName = this.GetProjectNameById(entry.Key);
                var projectFetchResults = this.GetItemsInProject(entry.Value, searchRequest.CultureInfo,
                    entry.Key, searchRequest.FolderId, searchRequest.IncludeSubfolders, searchRequest.IncludeArchived, searchRequest.Search,
                    new List<DataFetchSortInfo>(), null, null);

                if (projectFetchResults.Count > 0)
                {
                    foreach (var fetchResult in projectFetchResults.Values)
                    {
                        totalSearchedObjects.AddRange(fetchResult.Items.Select(x => new SearchedAquaBaseObject()
                        {
                            Id = x.Id, Name = x.Name, ObjectType = x.ObjectType, ProjectName = projectName
                        }));
                    }
                }
            }
            
            // Sorting by name and paging happen in memory after all projects were fetched; Count
            // is the page size, not the total. For example 250 hits, StartAt 200 and MaxResults
            // 100 give 50 items and Count 50.
            List<SearchedAquaBaseObject> items = totalSearchedObjects.OrderBy(x => x.Name).Skip(searchRequest.StartAt).Take(searchRequest.MaxResults).ToList();
            BaseObjectSearchDataFetchResult result = new BaseObjectSearchDataFetchResult()
            {
                StartAt = searchRequest.StartAt,
                MaxResults = searchRequest.MaxResults,
                Count = items.Count,
                Items = items
            };

            return result;
        }

        public IList<int> GetProjectFavourites()
        {
            var operationRights = ServerRightsManager.GetUserRightsInCustomer();
            using (new ReadOnlySessionScope())
            {
                // Favourites are always those of the calling user.
                return ProjectDataManager.GetProjectFavourites(operationRights.UserId).Select(pf => pf.ProjectId).ToList();
            }
        }

        public IList<int> AddProjectFavourites(IList<int> projectIds)
        {
            var operationRights = ServerRightsManager.GetUserRightsInCustomer();
            using (ReadWriteSessionScope session = new ReadWriteSessionScope())
            {
                ProjectDataManager.AddProjectFavourites(operationRights.UserId, projectIds);
                // The list is read back in the same scope after the change, so it already contains
                // the additions before Commit.
                var retVal = ProjectDataManager.GetProjectFavourites(operationRights.UserId).Select(pf => pf.ProjectId).ToList();
                session.Commit();
                return retVal;
            }
        }

        public IList<int> DeleteProjectFavourites(IList<int> projectIds)
        {
            var operationRights = ServerRightsManager.GetUserRightsInCustomer();
            using (ReadWriteSessionScope session = new ReadWriteSessionScope())
            {
                ProjectDataManager.DeleteProjectFavourites(operationRights.UserId, projectIds);
                // Read back after the deletion in the same scope, as in AddProjectFavourites.
                var retVal = ProjectDataManager.GetProjectFavourites(operationRights.UserId).Select(pf => pf.ProjectId).ToList();
                session.Commit();
                return retVal;
            }
        }

        public void SaveIntegrationsCustomer(IList<IntegrationConfig> configs)
        {
            var operationRights = ServerRightsManager.GetUserRightsInCustomer();
            // Customer-wide integrations need the customer-role right.
            var permissionCheckResult = operationRights.AllowConfigureCustomerRoles();
            if (permissionCheckResult != PermissionCheckResult.Granted)
            {
                throw new PermissionException(permissionCheckResult);
            }
            using (ReadWriteSessionScope session = new ReadWriteSessionScope())
            {
                NHibernate.ISession nhSession = session.Session;

                // first delete existing instances for this scope
                foreach (IntegrationConfig item in nhSession.QueryOver<IntegrationConfig>().Where(cfg => cfg.CustomerId == operationRights.CustomerId && cfg.ProjectId == null).List())
                {
                    // Replace-all: every customer-wide config (ProjectId null) is deleted before
                    // the incoming list is saved; project-level configs are not touched.
                    nhSession.Delete(item);
                }

                // now save new instances
                foreach (var cfg in configs)
                {
                    // MakeTransient lets Save insert each config as a new row, and the customer is
                    // forced to the caller's.
                    cfg.MakeTransient();
                    cfg.CustomerId = operationRights.CustomerId;
                    nhSession.Save(cfg);
                }

                // An integrations-changed event and an audit entry with the new configs are
                // registered before Commit.
                SignalRCachedContentChangedManager.GetInstanceInCallContext().RegisterEvent(new CachedContentChangedIntegrationsSignalREvent(operationRights.CustomerId));


                //Audit Log.
                ServerOperationLogManager.SaveOperationLog(
                    OperationLog.PrepareLogAdminSystemIntegrationsModify(
                        ServerOperationLogManager.LogUserResolver,
                        operationRights.CustomerId,
                        configs));

                session.Commit();
        }
        }

        public void SaveIntegrationsProject(int projectId, IList<IntegrationConfig> configs)
        {
            var operationRights = ServerRightsManager.GetUserRightsInCustomer();
            // Project integrations need the configure right for that project only.
            var permissionCheckResult = operationRights.AllowConfigureProject(projectId);
            if (permissionCheckResult != PermissionCheckResult.Granted)
            {
                throw new PermissionException(permissionCheckResult);
            }
            using (ReadWriteSessionScope session = new ReadWriteSessionScope())
            {
                NHibernate.ISession nhSession = session.Session;

                // first delete existing instances for this scope
                foreach (IntegrationConfig item in nhSession.QueryOver<IntegrationConfig>().Where(cfg => cfg.CustomerId == operationRights.CustomerId && cfg.ProjectId == projectId).List())
                {
                    // Replace-all within one project: its existing configs are deleted before the
                    // incoming ones are inserted.
                    nhSession.Delete(item);
                }

                // now save new instances
                foreach (var cfg in configs)
                {
                    cfg.MakeTransient();
                    cfg.CustomerId = operationRights.CustomerId;
                    // Customer and project are forced to the caller's customer and the given
                    // project, whatever the incoming configs held.
                    cfg.ProjectId = projectId;
                    nhSession.Save(cfg);
                }

                SignalRCachedContentChangedManager.GetInstanceInCallContext().RegisterEvent(new CachedContentChangedIntegrationsSignalREvent(operationRights.CustomerId));

                //Audit Log.
                ServerOperationLogManager.SaveOperationLog(
                    OperationLog.PrepareLogAdminProjectIntegrationsModify(
                        ServerOperationLogManager.LogUserResolver,
                        operationRights.CustomerId,
                        projectId,
                        configs));

                session.Commit();
        }
        }

        public FieldRules GetFieldRulesByProjectAndObjectType(int _projectId, ObjectType _objectType)
        {
            ServerRightsManager.GetUserRightsInProject(_projectId);
            using (new ReadOnlySessionScope())
            {
                // Field rules belong to the project template, so the project is first mapped to
                // its template id.
                int templateId = ProjectDataManager.GetProjectTemplateIdByProject(_projectId);
                return ProjectDataManager.GetFieldRulesByProjectTemplateAndObjectType(templateId, _objectType);
            }
        }

        public IList<FieldRules> GetFieldRulesByProject(int _projectId)
        {
            ServerRightsManager.GetUserRightsInProject(_projectId);
            using (new ReadOnlySessionScope())
            {
                int templateId = ProjectDataManager.GetProjectTemplateIdByProject(_projectId);
                return ProjectDataManager.GetFieldRulesByProjectTemplateIds(new List<int> { templateId });
            }
        }

        public void SaveFieldRules(int _projectId, IList<FieldRules> _fieldRules)
        {
            UserRightsInProject operationRights = ServerRightsManager.GetUserRightsInProject(_projectId);
            PermissionCheckResult permissionCheckResult = operationRights.AllowConfigureProject();
            if (permissionCheckResult != PermissionCheckResult.Granted)
            {
                throw new PermissionException(permissionCheckResult);
            }
            using (ReadWriteSessionScope session = new ReadWriteSessionScope())
            {
                var projectTemplate = ProjectTemplateEagerCache.Instance.GetBareProjectTemplateByProjectId(_projectId);
                // Field rules of a shared template can only be edited from the project that owns
                // it.
                if (projectTemplate.OwnerProjectId != _projectId)
                {
                    throw new PermissionException("FieldRules can only be edited in scope of the project which owns the project template");
                }
                ServerProjectTemplateManager.SaveFieldRules(operationRights.CustomerId, projectTemplate.Id, _fieldRules);

                session.Commit();
            }
        }

        public void ImportProjectConfig(int _projectId, ProjectConfigTransfer _projectConfigTransfer, ProjectConfigImportSettings _importSettings)
        {
            var permissionCheckResult = ServerRightsManager.GetUserRightsInProject(_projectId).AllowConfigureProject();
            if (permissionCheckResult != PermissionCheckResult.Granted)
            {
                throw new PermissionException(permissionCheckResult);
            }

            // The import runs outside any session scope opened by this method.
            ServerProjectTemplateManager.ImportProjectConfig(_projectId, _projectConfigTransfer, _importSettings);
        }

        public IList<ProjectFolderFavourite> GetProjectFolderFavourities()
        {
            var operationRights = ServerRightsManager.GetUserRightsInCustomer();
            using (new ReadOnlySessionScope())
            {
                return ProjectDataManager.GetProjectFolderFavourites(operationRights.UserId);
            }
        }

        public ProjectFolderFavourite CreateProjectFolderFavourite(ProjectFolderFavourite pff)
        {
            var operationRights = ServerRightsManager.GetUserRightsInCustomer();
            // Only unsaved favourites are accepted, and the project must be accessible to the
            // caller.
            if (pff.Id != 0)
            {
                throw new ArgumentException("Id is expected to be zero");
            }
            if (!operationRights.AllowProjectAccess(pff.ProjectId))
            {
                throw new PermissionException("Project not allowed");
            }
            using (ReadWriteSessionScope session = new ReadWriteSessionScope())
            {
                // verify that folder does not exist
                if (ProjectDataManager.GetProjectFolderFavourites(operationRights.UserId).Any(existingPFF => existingPFF.ProjectId == pff.ProjectId && existingPFF.FolderId == pff.FolderId))
                {
                    // At most one favourite per user, project and folder.
                    throw new ObjectNotUniqueException("There is already a PFF for given project & folder.");
                }
                // The owner is always the caller, whatever the incoming object held.
                pff.UserId = operationRights.UserId;
                session.Session.Save(pff);
                session.Commit();
            }
            return pff;
        }

        public ProjectFolderFavourite UpdateProjectFolderFavourite(ProjectFolderFavourite pff)
        {
            var operationRights = ServerRightsManager.GetUserRightsInCustomer();
            if (pff.Id == 0)
            {
                throw new ArgumentException("Id is expected not to be zero");
            }
            using (ReadWriteSessionScope session = new ReadWriteSessionScope())
            {
                ProjectFolderFavourite persistentObject = session.Session.Get<ProjectFolderFavourite>(pff.Id);
                if (persistentObject == null)
                {
                    throw new ObjectNotFoundException("Item not found");
                }
                if (persistentObject.UserId != operationRights.UserId)
                {
                    throw new PermissionException("Item not allowed");
                }
                // Only Label is taken from the request; the stored project and folder stay
                // unchanged.
                persistentObject.Label = pff.Label;
                session.Commit();
                return persistentObject;
            }
        }

        public void DeleteProjectFolderFavourite(int pffId)
        {
            var operationRights = ServerRightsManager.GetUserRightsInCustomer();
            if (pffId == 0)
            {
                throw new ArgumentException("Id is expected not to be zero");
            }
            using (ReadWriteSessionScope session = new ReadWriteSessionScope())
            {
                ProjectFolderFavourite persistentObject = session.Session.Get<ProjectFolderFavourite>(pffId);
                if (persistentObject == null)
                {
                    throw new ObjectNotFoundException("Item not found");
                }
                // Only the owner may delete a favourite; others get PermissionException.
                if (persistentObject.UserId != operationRights.UserId)
                {
                    throw new PermissionException("Item not allowed");
                }
                session.Session.Delete(persistentObject);
                session.Commit();
            }
        }

        /// <summary>
        /// One logger for the class, used for debug timing and the user-change warnings.
        /// </summary>
        private static log4net.ILog _Log = log4net.LogManager.GetLogger(typeof(ProjectManager));
    }
}
