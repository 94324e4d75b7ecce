/*
 * Builds operation log records for administrative actions. Each public Prepare method fixes a
 * category string and chooses which ids go into the typed columns and which values go into an
 * anonymous details object. All of them go through Create, which stamps the acting user from the
 * resolver and the current UTC time, and serializes the details to JSON with Newtonsoft.Json. The
 * methods only build the record and return it; storing it is left to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using aqua.Dto.Integrations;
using aqua.Dto.RightsManagement;

namespace aqua.Dto.Log
{
    [Serializable]
    public class OperationLog
    {
        /// <summary>
        /// An administrative operation (users, projects, folders, agents, ...) for the operation log.
        /// Category is a dotted path (e.g. "Admin.Users.User.Delete"), searched by prefix.
        /// </summary>
        public virtual int Id { get; set; }
        public virtual int CustomerId { get; set; }
        public virtual int? ProjectId { get; set; }
        public virtual int? FolderId { get; set; }
        public virtual string FolderPath { get; set; }
        public virtual int? OperationUserId { get; set; }
        public virtual DateTime OperationDateUTC { get; set; }
        public virtual string Category { get; set; }
        /// <summary>Operation specific values as JSON.</summary>
        public virtual string Details { get; set; }

        /// <summary>
        /// A null resolver leaves OperationUserId null instead of throwing, and null details store
        /// null, not the JSON text "null". The time is read when the record is prepared, not when
        /// it is saved. Example: details new { UserId = 5 } become {"UserId":5}; property names of
        /// the anonymous object become the JSON keys, so renaming one changes the stored text.
        /// </summary>
        private static OperationLog Create(IOperationLogUserResolver _resolver, string _category, int _customerId, int? _projectId = null, int? _folderId = null, string _folderPath = null, object _details = null)
        {
            return new OperationLog
            {
                CustomerId = _customerId,
                ProjectId = _projectId,
                FolderId = _folderId,
                FolderPath = _folderPath,
                OperationUserId = _resolver?.GetUserId(),
                OperationDateUTC = DateTime.UtcNow,
                Category = _category,
                Details = _details == null ? null : JsonConvert.SerializeObject(_details),
            };
        }

        #region Users
        /// <summary>
        /// User operations fill only the customer column; the affected user id goes into the
        /// details, so ProjectId, FolderId and FolderPath stay null.
        /// </summary>
        public static OperationLog PrepareLogAdminUsersUserCreate(IOperationLogUserResolver _resolver, int _customerId, int _userId)
        {
            return Create(_resolver, "Admin.Users.User.Create", _customerId, _details: new { UserId = _userId });
        }

        /// <summary>
        /// Keeps the user name before and after the change, so a rename can be read from the
        /// record. Either user may be null, which yields a null name. ChangedProperties is written
        /// as a JSON array, in the order given.
        /// </summary>
        public static OperationLog PrepareLogAdminUsersUserUpdate(IOperationLogUserResolver _resolver, User _previous, User _user, int _customerId, int _userId, IList<string> _changedProperties)
        {
            return Create(_resolver, "Admin.Users.User.Update", _customerId, _details: new { UserId = _userId, UserName = _user?.UserName, PreviousUserName = _previous?.UserName, ChangedProperties = _changedProperties });
        }

        /// <summary>
        /// Deletion, activation and deactivation each record only the user id, under their own
        /// category.
        /// </summary>
        public static OperationLog PrepareLogAdminUsersUserDelete(IOperationLogUserResolver _resolver, int _customerId, int _userId)
        {
            return Create(_resolver, "Admin.Users.User.Delete", _customerId, _details: new { UserId = _userId });
        }

        public static OperationLog PrepareLogAdminUsersUserActivate(IOperationLogUserResolver _resolver, int _customerId, int _userId)
        {
            return Create(_resolver, "Admin.Users.User.Activate", _customerId, _details: new { UserId = _userId });
        }

        public static OperationLog PrepareLogAdminUsersUserDeactivate(IOperationLogUserResolver _resolver, int _customerId, int _userId)
        {
            return Create(_resolver, "Admin.Users.User.Deactivate", _customerId, _details: new { UserId = _userId });
        }

        /// <summary>
        /// The project id goes into the ProjectId column and the folder path into FolderPath, while
        /// FolderId stays null. The project name, role id and role name go into the details.
        /// </summary>
        public static OperationLog PrepareLogAdminUsersUserAssignProject(IOperationLogUserResolver _resolver, int _customerId, int _userId, int _projectId, string _projectName, int _roleId, string _roleName, string _folderPath)
        {
            return Create(_resolver, "Admin.Users.User.AssignProject", _customerId, _projectId, null, _folderPath, new { UserId = _userId, ProjectName = _projectName, RoleId = _roleId, RoleName = _roleName });
        }

        /// <summary>
        /// Same shape as the assignment record above; only the category differs, so the category is
        /// the only way to tell them apart.
        /// </summary>
        public static OperationLog PrepareLogAdminUsersUserUnassignProject(IOperationLogUserResolver _resolver, int _customerId, int _userId, int _projectId, string _projectName, int _roleId, string _roleName, string _folderPath)
        {
            return Create(_resolver, "Admin.Users.User.UnassignProject", _customerId, _projectId, null, _folderPath, new { UserId = _userId, ProjectName = _projectName, RoleId = _roleId, RoleName = _roleName });
        }

        /// <summary>
        /// Same fields as assignment and unassignment, under a category for a changed role or
        /// folder on an existing assignment.
        /// </summary>
        public static OperationLog PrepareLogAdminUsersUserProjectAssignmentUpdate(IOperationLogUserResolver _resolver, int _customerId, int _userId, int _projectId, string _projectName, int _roleId, string _roleName, string _folderPath)
        {
            return Create(_resolver, "Admin.Users.User.ProjectAssignmentUpdate", _customerId, _projectId, null, _folderPath, new { UserId = _userId, ProjectName = _projectName, RoleId = _roleId, RoleName = _roleName });
        }

        /// <summary>
        /// Assigning or dismissing the admin role logs only the user id; the role itself is implied
        /// by the category.
        /// </summary>
        public static OperationLog PrepareLogAdminUsersUserAdminRoleAssignment(IOperationLogUserResolver _resolver, int _customerId, int _userId)
        {
            return Create(_resolver, "Admin.Users.User.AdminRoleAssignment", _customerId, _details: new { UserId = _userId });
        }

        public static OperationLog PrepareLogAdminUsersUserAdminRoleDismiss(IOperationLogUserResolver _resolver, int _customerId, int _userId)
        {
            return Create(_resolver, "Admin.Users.User.AdminRoleDismiss", _customerId, _details: new { UserId = _userId });
        }

        /// <summary>
        /// Password reset and set record just the user id; no password text is passed in or placed
        /// in the details.
        /// </summary>
        public static OperationLog PrepareLogAdminUsersUserResetPassword(IOperationLogUserResolver _resolver, int _customerId, int _userId)
        {
            return Create(_resolver, "Admin.Users.User.ResetPassword", _customerId, _details: new { UserId = _userId });
        }

        public static OperationLog PrepareLogAdminUsersUserSetPassword(IOperationLogUserResolver _resolver, int _customerId, int _userId)
        {
            return Create(_resolver, "Admin.Users.User.SetPassword", _customerId, _details: new { UserId = _userId });
        }

        /// <summary>
        /// Only the profile codes are kept, in list order. A null list becomes JSON null, an empty
        /// one []. Example: before ["A"] and after ["A","B"] shows one added profile.
        /// </summary>
        public static OperationLog PrepareLogAdminUsersUserLicenseAssignmentUpdate(IOperationLogUserResolver _resolver, int _customerId, int _userId, IList<UserAssignedProfile> _previousProfiles, IList<UserAssignedProfile> _assignedProfiles)
        {
            return Create(_resolver, "Admin.Users.User.LicenseAssignmentUpdate", _customerId, _details: new
            {
                UserId = _userId,
                PreviousProfiles = _previousProfiles?.Select(p => p.ProfileCode).ToList(),
                AssignedProfiles = _assignedProfiles?.Select(p => p.ProfileCode).ToList(),
            });
        }

        /// <summary>
        /// The category lies under Admin.Users.User, so a prefix search on that path also finds
        /// token creation.
        /// </summary>
        public static OperationLog PrepareLogAdminAddNewToken(IOperationLogUserResolver _resolver, int _customerId, int _userId)
        {
            return Create(_resolver, "Admin.Users.User.AddNewToken", _customerId, _details: new { UserId = _userId });
        }
        #endregion

        #region Projects
        /// <summary>
        /// Project categories start with Admin.Project. Creation records only the customer and
        /// project ids, so Details stays null.
        /// </summary>
        public static OperationLog PrepareLogAdminProjectCreate(IOperationLogUserResolver _resolver, int _customerId, int _projectId)
        {
            return Create(_resolver, "Admin.Project.Create", _customerId, _projectId);
        }

        public static OperationLog PrepareLogAdminProjectRename(IOperationLogUserResolver _resolver, int _customerId, int _projectId, string _oldName, string _newName)
        {
            // Old and new names both go into the details; the record holds no folder data.
            return Create(_resolver, "Admin.Project.Rename", _customerId, _projectId, _details: new { OldName = _oldName, NewName = _newName });
        }

        /// <summary>
        /// Project and folder ids are read from the item, so the item must not be null. ItemType is
        /// stored as the enum name text, for example "TestCase", not as its number. The project
        /// name is passed in separately because the item does not supply it.
        /// </summary>
        public static OperationLog PrepareLogAdminProjectItemDelete(IOperationLogUserResolver _resolver, int _customerId, aquaThinBaseObject _item, string _projectName)
        {
            return Create(_resolver, "Admin.Project.Item.Delete", _customerId, _item.ProjectId, _item.ProjectFolderId, null, new { ItemId = _item.Id, ItemType = _item.ObjectType.ToString(), ItemName = _item.Name, ProjectName = _projectName });
        }

        public static OperationLog PrepareLogAdminProjectNotificationUpdateDefaults(IOperationLogUserResolver _resolver, int _customerId, int _projectId)
        {
            // Notification defaults and workflow changes record only which project changed,
            // without details.
            return Create(_resolver, "Admin.Project.Notification.UpdateDefaults", _customerId, _projectId);
        }

        public static OperationLog PrepareLogAdminProjectWorkflowUpdate(IOperationLogUserResolver _resolver, int _customerId, int _projectId)
        {
            return Create(_resolver, "Admin.Project.Workflow.Update", _customerId, _projectId);
        }

        public static OperationLog PrepareLogAdminProjectIntegrationsModify(IOperationLogUserResolver _resolver, int _customerId, int _projectId, IList<IntegrationConfig> _configs)
        {
            // Only the config ids are logged, not their settings; a null list gives
            // IntegrationConfigIds null.
            return Create(_resolver, "Admin.Project.Integrations.Modify", _customerId, _projectId, _details: new { IntegrationConfigIds = _configs?.Select(c => c.Id).ToList() });
        }

        public static OperationLog PrepareLogAdminSystemIntegrationsModify(IOperationLogUserResolver _resolver, int _customerId, IList<IntegrationConfig> _configs)
        {
            // System-wide, so ProjectId stays null and only the customer and config ids are
            // recorded.
            return Create(_resolver, "Admin.System.Integrations.Modify", _customerId, _details: new { IntegrationConfigIds = _configs?.Select(c => c.Id).ToList() });
        }
        #endregion

        #region Folders
        public static OperationLog PrepareLogAdminProjectFolderCreate(IOperationLogUserResolver _resolver, int _customerId, int _projectId, int _folderId, string _folderPath)
        {
            // Both the FolderId and FolderPath columns are filled from the arguments.
            return Create(_resolver, "Admin.Project.Folder.Create", _customerId, _projectId, _folderId, _folderPath);
        }

        public static OperationLog PrepareLogAdminProjectFolderBatchCreate(IOperationLogUserResolver _resolver, int _customerId, int _projectId, int _parentFolderId, string _folderPath)
        {
            // FolderId holds the parent folder id passed in, not the ids of the folders created
            // below it.
            return Create(_resolver, "Admin.Project.Folder.BatchCreate", _customerId, _projectId, _parentFolderId, _folderPath);
        }

        public static OperationLog PrepareLogAdminProjectFolderRename(IOperationLogUserResolver _resolver, int _customerId, int _projectId, int _folderId, string _newName, string _oldName)
        {
            // The new name, not a full path, goes into the FolderPath column; both names also go
            // into the details.
            return Create(_resolver, "Admin.Project.Folder.Rename", _customerId, _projectId, _folderId, _newName, new { OldName = _oldName, NewName = _newName });
        }

        public static OperationLog PrepareLogAdminProjectFolderMove(IOperationLogUserResolver _resolver, int _customerId, int _projectId, int _folderId, string _newPath, string _oldPath)
        {
            // FolderPath receives the new path, so a search by path finds the folder where it now
            // is; both paths are kept in the details.
            return Create(_resolver, "Admin.Project.Folder.Move", _customerId, _projectId, _folderId, _newPath, new { OldPath = _oldPath, NewPath = _newPath });
        }

        public static OperationLog PrepareLogAdminProjectFolderCopy(IOperationLogUserResolver _resolver, int _customerId, int _projectId, int _folderId, string _destinationPath, string _sourcePath)
        {
            // FolderPath receives the destination path, and _folderId is stored as passed; the
            // source path is kept only in the details.
            return Create(_resolver, "Admin.Project.Folder.Copy", _customerId, _projectId, _folderId, _destinationPath, new { SourcePath = _sourcePath, DestinationPath = _destinationPath });
        }

        public static OperationLog PrepareLogAdminProjectFolderDelete(IOperationLogUserResolver _resolver, int _customerId, int _projectId, int _folderId, string _folderPath)
        {
            // Deletion keeps the id and path as they were given, so the record still shows where
            // the folder was.
            return Create(_resolver, "Admin.Project.Folder.Delete", _customerId, _projectId, _folderId, _folderPath);
        }
        #endregion

        #region Automation agents
        public static OperationLog PrepareLogAdminProjectAutomationAgentCreate(IOperationLogUserResolver _resolver, int _customerId, int _projectId, int _agentId, string _agentName, bool _isPool)
        {
            // Agent records fill only the customer and project columns. The agent id, name and the
            // IsPool flag go into the details, so one category covers both agents and pools.
            return Create(_resolver, "Admin.Project.Automation.Agent.Create", _customerId, _projectId, _details: new { AgentId = _agentId, AgentName = _agentName, IsPool = _isPool });
        }

        public static OperationLog PrepareLogAdminProjectAutomationAgentRename(IOperationLogUserResolver _resolver, int _customerId, int _projectId, int _agentId, string _newName, string _oldName, bool _isPool)
        {
            // The arguments take the new name before the old one; both are written into the
            // details under their own keys.
            return Create(_resolver, "Admin.Project.Automation.Agent.Rename", _customerId, _projectId, _details: new { AgentId = _agentId, NewName = _newName, OldName = _oldName, IsPool = _isPool });
        }

        public static OperationLog PrepareLogAdminProjectAutomationAgentDelete(IOperationLogUserResolver _resolver, int _customerId, int _projectId, int _agentId, string _agentName, bool _isPool)
        {
            return Create(_resolver, "Admin.Project.Automation.Agent.Delete", _customerId, _projectId, _details: new { AgentId = _agentId, AgentName = _agentName, IsPool = _isPool });
        }

        public static OperationLog PrepareLogAdminProjectAutomationPoolAddAgent(IOperationLogUserResolver _resolver, int _customerId, int _projectId, int _poolId, string _poolName, string _agentName)
        {
            // The pool is recorded by id and name, the agent by name only.
            return Create(_resolver, "Admin.Project.Automation.Pool.AddAgent", _customerId, _projectId, _details: new { PoolId = _poolId, PoolName = _poolName, AgentName = _agentName });
        }

        public static OperationLog PrepareLogAdminProjectAutomationPoolRemoveAgent(IOperationLogUserResolver _resolver, int _customerId, int _projectId, int _poolId, string _poolName, string _agentName)
        {
            // Same shape as adding an agent to a pool, under the RemoveAgent category.
            return Create(_resolver, "Admin.Project.Automation.Pool.RemoveAgent", _customerId, _projectId, _details: new { PoolId = _poolId, PoolName = _poolName, AgentName = _agentName });
        }
        #endregion
    }
}
