/*
 * Exposes notification settings over remoting: per-user folder notification rules, project-wide
 * default rules, notification templates, per-object CC lists and custom emails. Before any data
 * work, the methods resolve the calling operator's rights through ServerRightsManager, check that
 * they cover the requested project, customer or object, and throw PermissionException otherwise.
 * Only then is a session scope opened. Changes run in a read-write scope that is committed once,
 * after all changes in the call. Queries and persistence are delegated to NotificationDataManager
 * and ServerNotificationManager, and CC-list changes also create a history entry and send change
 * notifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Dto;
using aqua.Dto.Notification;
using aqua.Exceptions;
using aqua.Dto.Log;
using aqua.Dto.RightsManagement;
using aqua.Remoting;
using aqua.Dto.History;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess;
using aqua.Utils;
using aqua.BusinessLogic.ServerSide;

namespace aqua.BusinessLogic
{
    /// <summary>
    /// Published through the ExposeRemoting attribute at the given SOAP URL; deriving from
    /// MarshalByRefObject lets remote clients call it by reference instead of receiving a copy.
    /// </summary>
    [ExposeRemoting(SoapUrl = "NotificationManager.soap")]
    public class NotificationManager : MarshalByRefObject, aqua.Interfaces.INotificationManager
    {
        /// <summary>
        /// Save the folder notification rules of the current user to the manager database.
        /// </summary>
        public void SaveFolderNotificationRules(int projectId, int folderId, IList<FolderNotificationRule> _rules)
        {
            // Every rule must target exactly the projectId and folderId passed in. One mismatching
            // rule rejects the whole list before any rights lookup or database work; an empty list
            // passes.
            if (_rules.Any((FolderNotificationRule rule) => { return rule.ProjectId != projectId || rule.FolderId != folderId; }))
            {
                throw new System.ArgumentException("Invalid project or folder id");
            }

            ServerSide.Objects.UserRightsInProject operatorRights;
            // A non-zero folderId resolves rights through the folder, so the returned ProjectId is
            // that of the project owning the folder; for folderId 0 the rights come from projectId
            // directly.
            if (folderId != 0)
            {
                operatorRights = ServerSide.ServerRightsManager.GetUserRightsInProjectByProjectFolder(folderId);
            }
            else
            {
                operatorRights = ServerSide.ServerRightsManager.GetUserRightsInProject(projectId);
            }

            int operatorId = operatorRights.UserId;

            // Catches a folder that belongs to another project: projectId 5 with a folder of
            // project 7 yields operatorRights.ProjectId 7 and the PermissionException below.
            if (operatorRights.ProjectId == projectId)
            {
                using (var session = new ReadWriteSessionScope())
                {
                    foreach (var rule in _rules)
                    {
                        // The client's id, project and owner values are discarded and replaced
                        // from the server-side rights, so each saved rule belongs to the calling
                        // operator. Together with the deletions below, saving replaces the
                        // operator's rule for this folder and scope rather than editing one by id.
                        rule.Id = 0;
                        rule.ProjectId = operatorRights.ProjectId;
                        rule.OwnerUserId = operatorId;
                        rule.CreatedByUserId = operatorId;

                        //delete existing
                        var existingRules = NotificationDataManager.GetFolderNotificationRules(rule.ProjectId, rule.FolderId, rule.OwnerUserId, rule.Scope);
                        foreach (var existing in existingRules)
                        {
                            session.Session.Delete(existing);
                        }

                        // A recursive rule also deletes the operator's rules of the same scope in
                        // the folder's subtree, so no separate subfolder rules of that scope
                        // remain for the operator. A non-recursive rule leaves subfolder rules in
                        // place.
                        if (rule.Recursive)
                        {
                            //prefetch and delete any rule in the subtree
                            var existingRulesInSubtree = NotificationDataManager.GetFolderNotificationRulesInSubtree(rule.ProjectId, rule.FolderId, operatorId, rule.Scope);

                            foreach (var existing in existingRulesInSubtree)
                            {
                                session.Session.Delete(existing);
                            }
                        }

                        session.SaveOrUpdate(rule);
                    }

                    // Commit is reached only after every rule has been processed; an exception
                    // inside the loop leaves it unreached.
                    session.Commit();
                }
            }
            else
            {
                throw new PermissionException("Mismatching ProjectId for ProjectFolder.", PermissionCheckResult.Undefined);
            }
        }

        /// <summary>
        /// Each request is applied for operatorRights.UserId, not a client-supplied user, together
        /// with its scope and IncludeSubfolders flag. Rights are resolved and the project is
        /// matched the same way as in SaveFolderNotificationRules.
        /// </summary>
        public void RemoveFolderNotificationRules(int _projectId, int _folderId, IList<RemoveFolderNotificationsRequest> _removeRequests)
        {
            ServerSide.Objects.UserRightsInProject operatorRights;
            if (_folderId != 0)
            {
                operatorRights = ServerSide.ServerRightsManager.GetUserRightsInProjectByProjectFolder(_folderId);
            }
            else
            {
                operatorRights = ServerSide.ServerRightsManager.GetUserRightsInProject(_projectId);
            }

            if (operatorRights.ProjectId == _projectId)
            {
                using (var session = new ReadWriteSessionScope())
                {
                    // An empty request list still opens and commits the session, with no changes.
                    foreach (var removeRequest in _removeRequests)
                    {
                        ServerSide.ServerNotificationManager.RemoveNotificationRulesInFolder(operatorRights.UserId, _projectId, _folderId, removeRequest.Scope,  removeRequest.IncludeSubfolders);
                    }

                    session.Commit();
                }
            }
            else
            {
                throw new PermissionException("Mismatching ProjectId for ProjectFolder.", PermissionCheckResult.Undefined);
            }
        }

        public IList<EffectiveFolderNotificationRulesResponse> GetEffectiveFolderNotificationRulesForUser(int _projectId, int _folderId)
        {

            ServerSide.Objects.UserRightsInProject operatorRights;
            if (_folderId != 0)
            {
                operatorRights = ServerSide.ServerRightsManager.GetUserRightsInProjectByProjectFolder(_folderId);
            }
            else
            {
                operatorRights = ServerSide.ServerRightsManager.GetUserRightsInProject(_projectId);
            }


            IList<EffectiveFolderNotificationRulesResponse> result;

            if (operatorRights.ProjectId == _projectId)
            {
                using (var session = new ReadOnlySessionScope())
                {
                    // One response per scope from GetAllFolderNotificationScopes, each holding the
                    // operator's effective rules for that folder. ToList forces the lazy Select to
                    // run its queries while the read-only session is still open.
                    result = NotificationHelper.GetAllFolderNotificationScopes().Select(scope => new EffectiveFolderNotificationRulesResponse()
                    {
                        Scope = scope,
                        EffectiveFolderNotificationRules = NotificationDataManager.GetEffectiveFolderNotificationRulesForUser(_projectId, _folderId, operatorRights.UserId, scope)
                    }).ToList();
                }
            }
            else
            {
                throw new PermissionException(PermissionCheckResult.Undefined);
            }

            return result;
        }

        public void SaveDefaultFolderNotificationRules(int projectId, IList<FolderNotificationRule> _rules)
        {
            ServerSide.Objects.UserRightsInProject operatorRights = ServerSide.ServerRightsManager.GetUserRightsInProject(projectId);

            // Each rule must name projectId. FolderId is not checked here because it is
            // overwritten with 0 below.
            if (_rules.Any((FolderNotificationRule r) => { return r.ProjectId != projectId; }))
            {
                throw new System.ArgumentException("Invalid ProjectId");
            }

            // Besides a matching project, defaults require project configuration rights. Any other
            // outcome, including a project mismatch, gives the same PermissionException.
            if (operatorRights.ProjectId == projectId && operatorRights.AllowConfigureProject() == PermissionCheckResult.Allowed)
            {
                using (var session = new ReadWriteSessionScope())
                {
                    foreach (var rule in _rules)
                    {
                        rule.ProjectId = operatorRights.ProjectId;
                        // OwnerUserId 0 and FolderId 0 mark the project-wide default. The lookup
                        // below uses the same zeros to find and delete the previous default of
                        // this scope.
                        rule.OwnerUserId = 0;
                        rule.FolderId = 0;
                        rule.CreatedByUserId = operatorRights.UserId;
                        rule.Id = 0;

                        //delete existing
                        var existingRules = NotificationDataManager.GetFolderNotificationRules(rule.ProjectId, 0, 0, rule.Scope);
                        foreach (var existing in existingRules)
                        {
                            session.Session.Delete(existing);
                        }

                        var transientRule = rule.MakeTransientCopy();

                        session.SaveOrUpdate(transientRule);

                        // One "update defaults" operation log entry is written per rule in the
                        // list, inside the same session.
                        ServerSide.ServerOperationLogManager.SaveOperationLog(OperationLog.PrepareLogAdminProjectNotificationUpdateDefaults(ServerSide.ServerOperationLogManager.LogUserResolver, operatorRights.CustomerId, operatorRights.ProjectId));
                    }

                    session.Commit();
                }
            }
            else
            {
                throw new PermissionException("Permission denied for project configuration.", PermissionCheckResult.Undefined);
            }
        }

        public IList<FolderNotificationRule> GetDefaultFolderNotificationRules(int _projectId)
        {
            var rights = ServerSide.ServerRightsManager.GetUserRightsInProject(_projectId);

            IList<FolderNotificationRule> result;
            // Reading defaults only needs a matching project, whereas saving them also needs
            // configuration rights.
            if (rights.ProjectId == _projectId)
            {
                using (var session = new ReadWriteSessionScope())
                {
                    // Builds one default rule per scope. ToList materialises the results before
                    // the session scope is disposed.
                    result = NotificationHelper.GetAllFolderNotificationScopes().Select(scope => ServerNotificationManager.GetDefaultFolderNotificationRule(_projectId, scope)).ToList();
                }
            }
            else
            {
                throw new PermissionException(PermissionCheckResult.Undefined);
            }

            return result;
        }

        public IList<NotificationTemplate> GetNotificationTemplates(int _projectId)
        {
            // Access is checked at customer level: the project must belong to the operator's
            // customer, and this method checks no project assignment.
            var rights = ServerSide.ServerRightsManager.GetUserRightsInCustomer();
            using (var session = new ReadOnlySessionScope() )
            {
                if (ProjectDataManager.GetProjectById(_projectId, false).CustomerId != rights.CustomerId)
                {
                    throw new PermissionException("project is not in user's customer");
                }
                return NotificationDataManager.GetNotificationTemplates(_projectId);
            }
        }

        public IList<NotificationTemplate> GetNotificationTemplatesByProjectTemplateId(int _projectTemplateId)
        {
            var rights = ServerSide.ServerRightsManager.GetUserRightsInCustomer();
            using (var session = new ReadOnlySessionScope())
            {
                // Every project that uses the template must belong to the operator's customer. If
                // no project uses it, nothing is checked and the templates are returned.
                foreach (var projectId in ProjectDataManager.GetProjectsUsedByTemplate(_projectTemplateId))
                {
                    if (ProjectDataManager.GetProjectById(projectId, false).CustomerId != rights.CustomerId)
                    {
                        throw new PermissionException("project is not in user's customer");
                    }
                }
                return NotificationDataManager.GetNotificationTemplateByProjectTemplateId(_projectTemplateId);
            }
        }

        public IList<NotificationTemplate> GetDefaultNotificationTemplates()
        {
            // Default templates need the right to configure any project; a denial passes its
            // result into the exception.
            var result = ServerSide.ServerRightsManager.GetUserRightsInCustomer().AllowConfigureAnyProject();
            IList<NotificationTemplate> list;
            if (result == PermissionCheckResult.Allowed)
            {
                using (var session = new ReadOnlySessionScope())
                {
                    list = NotificationDataManager.GetDefaultNotificationTemplates();
                }
            }
            else
            {
                throw new PermissionException(result);
            }
            return list;
        }

        public IList<ObjectNotificationRule> GetBaseObjectNotificationRules(int _baseObjectId)
        {
            // Id 0 returns null without a rights check or a query.
            if (_baseObjectId != 0)
            {
                PermissionCheckResult result = ServerSide.ServerRightsManager.GetUserRightsForBaseObjectById(_baseObjectId).AllowViewContent();
                if (result == PermissionCheckResult.Allowed)
                {
                    using (var session = new ReadOnlySessionScope())
                        return NotificationDataManager.GetObjectNotificationRules(_baseObjectId, ItemNotificationScope.AllItem);
                }
                else
                {
                    throw new PermissionException(result);
                }
            }
            return null;
        }

        /// <summary>
        /// Change CC list for the bases object specified by baseObjectIds for users list. The users will be added or removed from the CC list. Users with the right to edit the specified object
        /// can change any entry; other users can only add or remove themselves. The modification log and email will be generated.
        /// </summary>
        /// <param name="_usersToAdd">The users will be added to the CC list of the object</param>
        /// <param name="_usersToRemove">The users will be removed to the CC list of the object</param>
        public void ModifyCCListForBaseObjects(IList<int> _baseObjectIds, IList<int> _usersToAdd, IList<int> _usersToRemove)
        {
            // Rights for all objects are fetched before the session opens. A duplicate id in
            // _baseObjectIds makes Dictionary.Add throw ArgumentException.
            var operatorRights = new Dictionary<int, ServerSide.Objects.UserRightsForBaseObject>();
            foreach (var objectId in _baseObjectIds)
            {
                var UserRightsForBaseObject = ServerSide.ServerRightsManager.GetUserRightsForBaseObjectById(objectId);
                operatorRights.Add(objectId, UserRightsForBaseObject);
            }

            using (var sessionScope = new ReadWriteSessionScope())
            {
                // All objects share one session. A permission failure on a later object throws
                // before Commit, after earlier objects' changes have already been made in the
                // session.
                foreach (var objectId in _baseObjectIds)
                {
                    var operatorRight = operatorRights[objectId];

                    PermissionCheckResult result = operatorRight.AllowViewContent();
                    if (operatorRight.AllowViewContent() != PermissionCheckResult.Allowed)
                    {
                        throw new PermissionException(result);
                    }
                    // isUserInCCList holds whether the operator may edit the item. Without that
                    // right, the operator may only add or remove their own entry.
                    bool isUserInCCList = operatorRight.AllowEditItem() == PermissionCheckResult.Allowed;
                    var affectedBaseObject = BaseObjectDataManager.GetThinBaseObject(objectId);

                    // ccList is loaded once, before removals, and is not updated afterwards. A
                    // user in both the add and the remove list is therefore removed and then not
                    // re-added, because ccList still contains their rule.
                    var ccList = NotificationDataManager.GetObjectNotificationRules(objectId, ItemNotificationScope.AllItem).ToList();

                    var usersTrullyRemoved = new List<int>();
                    var usersTrullyAdded = new List<int>();

                    if (_usersToRemove != null)
                    {
                        // For an operator without edit rights, any other user id in the removal
                        // list is rejected, even if that user has no entry on the CC list.
                        foreach (int userToRemove in _usersToRemove)
                        {
                            if (userToRemove != operatorRight.UserId && !isUserInCCList)
                            {
                                throw new PermissionException(PermissionCheckResult.Undefined);
                            }
                        }

                        // Only users who actually had a rule are recorded as removed; ids without
                        // a rule are ignored.
                        var usersTrullyRemovedRules = ccList.Where(rule => _usersToRemove.Contains(rule.OwnerUserId)).ToList();
                        usersTrullyRemovedRules.ForEach(rule =>
                        {
                            usersTrullyRemoved.Add(rule.OwnerUserId);

                            sessionScope.Session.Delete(rule);
                        });
                    }

                    if (_usersToAdd != null)
                    {
                        foreach (var userId in _usersToAdd)
                        {
                            // Users already on the list are skipped without a permission check, so
                            // re-adding an existing entry changes nothing.
                            if (ccList.FirstOrDefault(rule => rule.OwnerUserId == userId) == null)
                            {
                                if (userId != operatorRight.UserId && !isUserInCCList)
                                {
                                    throw new PermissionException(PermissionCheckResult.Undefined);
                                }

                                usersTrullyAdded.Add(userId);

                                var newRule = new ObjectNotificationRule(objectId, userId, operatorRight.UserId);

                                sessionScope.SaveOrUpdate(newRule);
                            }
                        }
                    }

                    // Added ids come before removed ids in the list of users passed to the
                    // notification.
                    var allChangedUserIds = new List<int>();
                    allChangedUserIds.AddRange(usersTrullyAdded);
                    allChangedUserIds.AddRange(usersTrullyRemoved);

                    // A history entry and a notification are produced even when nothing changed,
                    // for example when every requested user was already on the list.
                    HistoryEntry entry = ServerSide.ServerHistoryManager.CreateHistoryEntryForChangedCCList(operatorRight.UserId, affectedBaseObject, usersTrullyAdded, usersTrullyRemoved);
                    
                    ServerNotificationManager.NotifyBaseObjectChangedProperties(affectedBaseObject, affectedBaseObject, entry, operatorRight.UserId, allChangedUserIds?.ToArray());
                    // The operation number is increased for every processed object, whether or not
                    // its list changed.
                    BaseObjectDataManager.IncreaseBaseObjectOperationNumber(objectId);
                }
                sessionScope.Commit();
            }
        }

        public IList<ObjectNotificationRule> GetBaseObjectNotificationRules(IList<int> _objectIds)
        {
            // Every object must grant view rights before the session opens. The first denial
            // throws with its result and nothing is read.
            foreach (int objectId in _objectIds)
            {
                PermissionCheckResult result = ServerSide.ServerRightsManager.GetUserRightsForBaseObjectById(objectId).AllowViewContent();
                if (result != PermissionCheckResult.Allowed)
                {
                    throw new PermissionException(result);
                }
            }

            using (var session = new ReadOnlySessionScope())
                return NotificationDataManager.GetObjectNotificationRules(_objectIds, ItemNotificationScope.AllItem);
        }

        public void SendCustomEmailNotification(IList<int> _recipientUserIds, string subjectPlaintText, string bodyPlainText)
        {
            var rights = ServerSide.ServerRightsManager.GetUserRightsInCustomer();
            using (var sessionScope = new ReadWriteSessionScope())
            {
                var usersInMyProjects = new Dictionary<int, User>();
                // Collects the users of each distinct project the operator is assigned to, keyed
                // by user id, so a user in several projects appears once.
                rights.ProjectAssignments.Select(pa => pa.ProjectId).Distinct().ToList().ForEach(projectId =>
                {
                    foreach (var user in UserDataManager.GetProjectUsers(projectId, false))
                    {
                        usersInMyProjects[user.Id] = user;
                    }
                });

                // Every recipient must be in that set. One unknown id rejects the whole send
                // before anything is saved.
                foreach (var recipientUserId in _recipientUserIds)
                {
                    if (!usersInMyProjects.ContainsKey(recipientUserId))
                    {
                        throw new PermissionException("Cannot send email to not existing users or users from projects where you are not assigned.");
                    }
                }

                // Ids map back to User objects in the order given; a repeated id yields the same
                // user twice in the recipient list.
                ServerSide.ServerNotificationManager.SaveCustomEmailNotification(_recipientUserIds.Select(rId => usersInMyProjects[rId]).ToList(), subjectPlaintText, bodyPlainText);

                sessionScope.Commit();
            }
        }

    }
}
