/*
 * Turns changes to base objects and project plans into stored notification tasks, and also stores
 * plain notifications, default folder rules and sync-error mails. Each Notify method first looks
 * up the project's template for its event type, and most of them stop when there is none. It then
 * resolves the editor, collects recipient user ids (owners, assignees, newly assigned users, extra
 * recipients) and lets the matching builder render subject and body from the template. The
 * finished task goes to SaveNotificationTask. Deletions differ: a task without subject or body is
 * still saved when notification rules must be removed. Saving uses the current NHibernate session,
 * except in SaveNotificationsNoSession, and every subject passes through TrimSubject first.
 */
using aqua.BusinessLogic.ServerSide.Notification;
using aqua.BusinessLogic.ServerSide.Notification.Builder;
using aqua.DataAccess;
using aqua.DataAccess.Caching;
using aqua.Dto;
using aqua.Dto.Customization;
using aqua.Dto.History;
using aqua.Dto.History.Elements;
using aqua.Dto.Notification;
using aqua.Dto.ProjectPlan;
using aqua.Dto.Sync;
using aqua.Utils;
using log4net;
using NHibernate;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;

namespace aqua.BusinessLogic.ServerSide {
    /// <summary>
    /// The static members do the work; the instance form exists for IServerNotificationManager,
    /// whose explicit implementations at the end forward to the static overloads.
    /// </summary>
    public class ServerNotificationManager : IServerNotificationManager {

        private static readonly ILog _Log = LogManager.GetLogger(typeof(ServerNotificationManager));

        /// <summary>
        /// Subject length limit, read once from the NotificationSubjectMaxLength app setting by
        /// TrimSubject and kept for the process lifetime; null until the first non-empty subject is
        /// trimmed.
        /// </summary>
        private static int? _SubjectMaxLength;

        /// <summary>
        /// Notify the changes of the elements of a base object
        /// </summary>
        /// <param name="_oldObject">Old object</param>
        /// <param name="_newObject">New object</param>
        /// <param name="_historyEntry">History entry with notification</param>
        /// <param name="_editorId">The user modifying the project plan</param>
        internal static void NotifyBaseObjectChangedProperties(aquaThinBaseObject _oldObject, aquaThinBaseObject _newObject,
            HistoryEntry _historyEntry, int _editorId) {
            // Same as the overload below with no extra recipients, so AdditionalRecipients on the
            // saved tasks is null.
            NotifyBaseObjectChangedProperties(_oldObject, _newObject, _historyEntry, _editorId, null);
        }

        /// <summary>
        /// Notify the changes of the elements of a base object
        /// </summary>
        /// <param name="_oldObject">Old object</param>
        /// <param name="_newObject">New object</param>
        /// <param name="_historyEntry">History entry with notification</param>
        /// <param name="_editorId">The user modifying the project plan</param>
        /// <param name="additionalUsers">Additional users that should receive the notification</param>
        internal static void NotifyBaseObjectChangedProperties(aquaThinBaseObject _oldObject, aquaThinBaseObject _newObject,
            HistoryEntry _historyEntry, int _editorId, IList<int> additionalUsers) {

            // An entry with no changed elements produces nothing, not even a status notification,
            // because status changes are found only in ChangedElements.
            if (_historyEntry.ChangedElements.Count == 0) {
                return;
            }

            var lEditor = UserDataManager.GetUserInfo(_editorId, false);

            // The path comes from the old object's project and folder and is shared by both
            // builders, so if the object moved, the rendered path is the location before the
            // change.
            var folderPath = ProjectDataManager.GetFolderPath(_oldObject.ProjectId, _oldObject.ProjectFolderId);

            BaseObjectChangedPropertiesNotificationBuilder builder = null;

            var changedPropertiesTemplate = NotificationDataManager.GetNotificationTemplate(_oldObject.ProjectId,
                NotificationEventTypes.ObjectPropertyChanged);
            // A missing property-changed template only disables that one notification; the status
            // scan below still runs and may still produce a status task.
            if (changedPropertiesTemplate != null) {

                var projectTemplate = ProjectCache.Instance.GetCompleteProjectTemplateByProject(_oldObject.ProjectId);
                builder = new BaseObjectChangedPropertiesNotificationBuilder(changedPropertiesTemplate,
                    _newObject, folderPath, lEditor.FullName, _historyEntry, projectTemplate);
            }

            string targetStatus = null;
            BaseObjectStatusChangedNotificationBuilder statusChangedBuilder = null;

            // check status change
            foreach (var elem in _historyEntry.ChangedElements) {
                // Looks for a property change named Status, ignoring case. targetStatus is set
                // from each Status element seen, even when no status template exists; the loop
                // stops only once a builder has been made.
                if (elem is HistoryPropertyChanged) {
                    var prop = (HistoryPropertyChanged) elem;
                    if (prop.AttributeName.Equals("Status", StringComparison.InvariantCultureIgnoreCase)) {
                        targetStatus = prop.ValueAfter;
                        var statusChangedTemplate = NotificationDataManager.GetNotificationTemplate(_oldObject.ProjectId,
                            NotificationEventTypes.ObjectStatusChanged);
                        if (statusChangedTemplate != null) {
                            statusChangedBuilder = new BaseObjectStatusChangedNotificationBuilder(statusChangedTemplate,
                                _newObject, folderPath, lEditor.FullName, prop.ValueBefore, prop.ValueAfter);
                            // The first Status element that yields a builder wins, so the status
                            // task describes exactly one before/after pair.
                            break;
                        }
                    }
                }
            }

            // Add responsible users
            var owners = new List<int>();
            // The three recipient lists are filled once and the same list instances are put into
            // both tasks below.
            var assignedusers = new List<int>();
            var changedAssignedusers = new List<int>();
            // Passes both versions, so users assigned before and after the change are both
            // collected, and users new on this version also go into changedAssignedusers.
            AddResponsibleUsersForBaseObject(_oldObject, _newObject, owners, assignedusers, changedAssignedusers);

            if (builder != null) {
                var notificationTask = new NotificationTask {
                    NotificationEventType = NotificationEventTypes.ObjectPropertyChanged,
                    Editor = lEditor,
                    ObjectId = _oldObject.Id,
                    ObjectType = _oldObject.ObjectType,
                    Data = {
                        OldProjectId = _oldObject.ProjectId,
                        OldFolderId = _oldObject.ProjectFolderId,
                        NewProjectId = _newObject.ProjectId,
                        NewFolderId = _newObject.ProjectFolderId,
                        Owners = owners,
                        Assignees = assignedusers,
                        ChangedAssignees = changedAssignedusers,
                        AdditionalRecipients = additionalUsers
                    }
                };
                // GetSubjectAndBody returns the rendered subject as Item1 and the body as Item2;
                // the subject is shortened later in SaveNotificationTask.
                var tuple = builder.GetSubjectAndBody();
                notificationTask.Subject = tuple.Item1;
                notificationTask.Body = tuple.Item2;
                SaveNotificationTask(notificationTask);
            }
            // A single change can save two tasks: the property-changed task first, then this
            // status task, which also carries TargetStatus taken from the Status element's new
            // value.
            if (statusChangedBuilder != null) {
                var notificationTask = new NotificationTask {
                    NotificationEventType = NotificationEventTypes.ObjectStatusChanged,
                    Editor = lEditor,
                    ObjectId = _oldObject.Id,
                    ObjectType = _oldObject.ObjectType,
                    Data = {
                        OldProjectId = _oldObject.ProjectId,
                        OldFolderId = _oldObject.ProjectFolderId,
                        NewProjectId = _newObject.ProjectId,
                        NewFolderId = _newObject.ProjectFolderId,
                        Owners = owners,
                        Assignees = assignedusers,
                        ChangedAssignees = changedAssignedusers,
                        AdditionalRecipients = additionalUsers,
                        TargetStatus = targetStatus
                    }
                };
                var tuple = statusChangedBuilder.GetSubjectAndBody();
                notificationTask.Subject = tuple.Item1;
                notificationTask.Body = tuple.Item2;
                SaveNotificationTask(notificationTask);
            }
        }

        /// <summary>
        /// Notify the creation of a base object
        /// </summary>
        /// <param name="_object">The base object</param>
        /// <param name="_editorId">The user creating the base object</param>
        internal static void NotifyBaseObjectCreated(aquaThinBaseObject _object, int _editorId) {
            // Forwards with no extra recipients, leaving AdditionalRecipients null.
            NotifyBaseObjectCreated(_object, _editorId, null);
        }

        /// <summary>
        /// Notify the creation of a base object
        /// </summary>
        /// <param name="_object">The base object</param>
        /// <param name="_editorId">The user creating the base object</param>
        /// <param name="additionalUsers">Additional users that should receive the notification</param>
        internal static void NotifyBaseObjectCreated(aquaThinBaseObject _object, int _editorId, IList<int> additionalUsers) {

            var template = NotificationDataManager.GetNotificationTemplate(_object.ProjectId, NotificationEventTypes.ObjectCreated);
            // Without an ObjectCreated template for the project, no task is saved and the editor
            // is never looked up.
            if (template == null) {
                return;
            }

            var lEditor = UserDataManager.GetUserInfo(_editorId, false);

            var notificationTask = new NotificationTask();
            notificationTask.NotificationEventType = NotificationEventTypes.ObjectCreated;
            notificationTask.Editor = lEditor;
            notificationTask.ObjectId = _object.Id;
            notificationTask.ObjectType = _object.ObjectType;
            notificationTask.Data.NewProjectId = _object.ProjectId;
            notificationTask.Data.NewFolderId = _object.ProjectFolderId;
            // With no old object, every assignee of the new object also counts as a changed
            // assignee; see GetAssignedUsersByReflection returning an empty map for null.
            AddResponsibleUsersForBaseObject(null, _object, notificationTask);
            // Set after AddResponsibleUsersForBaseObject, which fills only owners, assignees and
            // changed assignees and never touches this field.
            notificationTask.Data.AdditionalRecipients = additionalUsers;
            var builder = new BaseObjectCreatedNotificationBuilder(template,
                _object,
                ProjectDataManager.GetFolderPath(_object.ProjectId, _object.ProjectFolderId),
                lEditor.FullName);
            var tuple = builder.GetSubjectAndBody();
            notificationTask.Subject = tuple.Item1;
            notificationTask.Body = tuple.Item2;
            SaveNotificationTask(notificationTask);
        }

        /// <summary>
        /// Notify the deletion of a base object
        /// </summary>
        /// <param name="_object">The base object</param>
        /// <param name="_editorId">The user deleting the base object</param>
        /// <param name="_deleteRulesForObject">If we must delete notification rules for the base object</param>
        internal static void NotifyBaseObjectDeleted(aquaThinBaseObject _object, int _editorId, bool _deleteRulesForObject) {

            var template = NotificationDataManager.GetNotificationTemplate(_object.ProjectId, NotificationEventTypes.ObjectDeleted);
            // The method goes on without a template when rules must be deleted, so the saved task
            // carries only the DeleteRules flag and no rendered text.
            if (template == null && !_deleteRulesForObject) {
                return;
            }

            var lEditor = UserDataManager.GetUserInfo(_editorId, false);

            var notificationTask = new NotificationTask();
            notificationTask.NotificationEventType = NotificationEventTypes.ObjectDeleted;
            notificationTask.Editor = lEditor;
            notificationTask.ObjectId = _object.Id;
            notificationTask.ObjectType = _object.ObjectType;
            notificationTask.Data.NewProjectId = _object.ProjectId;
            notificationTask.Data.NewFolderId = _object.ProjectFolderId;
            // As in creation, the old object is passed as null, so the deleted object's current
            // assignees are listed both as assignees and as changed assignees.
            AddResponsibleUsersForBaseObject(null, _object, notificationTask);
            notificationTask.Data.DeleteRules = _deleteRulesForObject;
            // When there is no template, Subject and Body stay unset; TrimSubject returns a null
            // or empty subject unchanged.
            if (template != null) {
                var builder = new BaseObjectDeletedNotificationBuilder(template,
                    _object,
                    ProjectDataManager.GetFolderPath(_object.ProjectId, _object.ProjectFolderId),
                    lEditor.FullName);
                var tuple = builder.GetSubjectAndBody();
                notificationTask.Subject = tuple.Item1;
                notificationTask.Body = tuple.Item2;
            }
            SaveNotificationTask(notificationTask);
        }

        /// <summary>
        /// Notify the move of a base object
        /// </summary>
        /// <param name="_object">The base object</param>
        /// <param name="_newProjectId">The new project id</param>
        /// <param name="_newFolderId">The new folder id</param>
        /// <param name="_oldProjectId">The old project id</param>
        /// <param name="_oldFolderId">The old folder id</param>
        /// <param name="_editorId">The user moving the base object</param>
        internal static void NotifyBaseObjectMoved(aquaThinBaseObject _object, int _editorId,
            int _newProjectId, int _newFolderId, int _oldProjectId, int _oldFolderId) {

            var lEditor = UserDataManager.GetUserInfo(_editorId, false);
            // The template is chosen by the object's own ProjectId, not by the old or new project
            // parameters.
            var template = NotificationDataManager.GetNotificationTemplate(_object.ProjectId, NotificationEventTypes.ObjectMoved);
            if (template == null) {
                return;
            }

            var notificationTask = new NotificationTask();
            notificationTask.NotificationEventType = NotificationEventTypes.ObjectMoved;
            notificationTask.Editor = lEditor;
            notificationTask.ObjectId = _object.Id;
            notificationTask.ObjectType = _object.ObjectType;
            // Old and new locations come from the parameters, not from the object, so the caller
            // decides which side _object.ProjectId reflects.
            notificationTask.Data.OldProjectId = _oldProjectId;
            notificationTask.Data.OldFolderId = _oldFolderId;
            notificationTask.Data.NewProjectId = _newProjectId;
            notificationTask.Data.NewFolderId = _newFolderId;
            // Passing null as the old object makes every current assignee a changed assignee here
            // too.
            AddResponsibleUsersForBaseObject(null, _object, notificationTask);
            // The builder gets both locations, each as a project/folder pair plus its resolved
            // folder path, so the message can show source and target.
            var builder = new BaseObjectMovedNotificationBuilder(template, _object,
                lEditor.FullName,
                new ProjectFolderHolder(_oldProjectId, _oldFolderId),
                ProjectDataManager.GetFolderPath(_oldProjectId, _oldFolderId),
                new ProjectFolderHolder(_newProjectId, _newFolderId),
                ProjectDataManager.GetFolderPath(_newProjectId, _newFolderId));
            var tuple = builder.GetSubjectAndBody();
            notificationTask.Subject = tuple.Item1;
            notificationTask.Body = tuple.Item2;
            SaveNotificationTask(notificationTask);
        }

        /// <summary>
        /// Add responsibles for a base object
        /// </summary>
        /// <param name="_oldBaseObject">The old base object (can be NULL in case of creation/deletion)</param>
        /// <param name="_currBaseObject">The current base object</param>
        /// <param name="_ownerUsers">Owners of the base object</param>
        /// <param name="_assignedUsers">Responsible users for task. Usually a collection with one item.</param>
        /// <param name="_changedAssignedUsers">Responsible users on the new version of the object (ex. after changing of assignee)</param>
        private static void AddResponsibleUsersForBaseObject(aquaThinBaseObject _oldBaseObject,
        aquaThinBaseObject _currBaseObject,
        IList<int> _ownerUsers,
        IList<int> _assignedUsers,
        IList<int> _changedAssignedUsers) {

            // The current object must have an Owner; its id is appended to the caller's list,
            // which is added to and never cleared.
            _ownerUsers.Add(_currBaseObject.Owner.Id);

            var oldAssignedUserById = GetAssignedUsersByReflection(_oldBaseObject);
            var currAssignedUserById = GetAssignedUsersByReflection(_currBaseObject);
            // Every property present in either version is visited, so an assignee removed from a
            // field, or a field that vanished, still reaches the recipient lists.
            var usedKeys = oldAssignedUserById.Keys.Union(currAssignedUserById.Keys).ToList();
            foreach (var property in usedKeys) {
                // A property present on only one side counts as empty on the other, so all its
                // users are treated as added (new side only) or only notified (old side only).
                var oldUsersForProperty = oldAssignedUserById.ContainsKey(property) ? oldAssignedUserById[property] : new int[0];
                var currUsersForProperty = currAssignedUserById.ContainsKey(property) ? currAssignedUserById[property] : new int[0];

                // Example: old ids {1,2}, new ids {2,3} for one field gives assignees 1,2,3 and
                // changed 3. Union removes duplicates within one property only, so an id found in
                // two properties is added twice.
                oldUsersForProperty.Union(currUsersForProperty).ToList().ForEach(id => _assignedUsers.Add(id));
                currUsersForProperty.Except(oldUsersForProperty).ToList().ForEach(id => _changedAssignedUsers.Add(id));
            }
        }

        /// <summary>
        /// Add responsibles for a base object
        /// </summary>
        /// <param name="_oldBaseObject">The old base object (can be NULL in case of creation/deletion)</param>
        /// <param name="_currBaseObject">The current base object</param>
        /// <param name="_notificationTask">Notification task to add responsible users, using LAVA tokens</param>
        private static void AddResponsibleUsersForBaseObject(aquaThinBaseObject _oldBaseObject,
            aquaThinBaseObject _currBaseObject,
            NotificationTask _notificationTask) {
            // Fresh lists are made here and then replace whatever recipient lists the task held
            // before.
            var owners = new List<int>();
            var assignedusers = new List<int>();
            var changedAssignedusers = new List<int>();

            AddResponsibleUsersForBaseObject(_oldBaseObject, _currBaseObject, owners, assignedusers, changedAssignedusers);

            _notificationTask.Data.Owners = owners;
            _notificationTask.Data.Assignees = assignedusers;
            _notificationTask.Data.ChangedAssignees = changedAssignedusers;
        }

        /// <summary>
        /// Gets the assigned users of a base object (user properties and tokens from mulit lookups). 
        /// </summary>
        /// <param name="_tbo">Base object</param>
        /// <returns>Dictionary of responsible users (key: LAVA token which can be used to access the user, value: user information)</returns>
        private static IDictionary<string, IList<int>> GetAssignedUsersByReflection(aquaThinBaseObject _tbo){
            // Maps a LAVA token name (the property name, or AssignedTo) to the user ids held in
            // that property.
            var result = new Dictionary<string, IList<int>>();
            // A null object yields an empty map, which is how creation, deletion and move treat
            // every current user as newly assigned.
            if (_tbo == null) {
                return result;
            }
            // The built-in AssignedTo user is always reported under the fixed key AssignedTo,
            // whatever its property attributes say.
            if (_tbo.AssignedTo != null) {
                result.Add("AssignedTo", new[] { _tbo.AssignedTo.Id });
            }
            // we have user lookup properties referenced as attributes and via reflection
            var properties = _tbo.GetType().GetProperties();
            foreach (var pi in properties) {
                // Only the first PropertyAttribute declared on the property is used; inherited
                // attributes are not searched because inherit is false.
                var pa = (PropertyAttribute) pi.GetCustomAttributes(typeof (PropertyAttribute), false).FirstOrDefault();
                if (pa != null) {
                    // pick only managed attributes (custom fields), construct lava token 
                    if (pa.PropertyType.Is(AquaElementPropertyType.User) && pa.IsCustomField) {
                        // A user custom field counts only when its current value is a User object;
                        // a null value adds no key, so an empty field is the same as a missing
                        // one.
                        var value = pi.GetValue(_tbo, null);
                        if (value != null && value is User) {
                            result.Add(pi.Name, new []{((User)value).Id});
                        }
                    }
                    // those tokens are also multi lookups
                    if (pa.PropertyType.Is(AquaElementPropertyType.ListWithMultiEntriesSelection) && pa.IsCustomField) {
                        // Multi-entry list custom fields hold their selection as a string;
                        // ParseMultiValues turns it into the user ids stored under the property
                        // name.
                        var value = pi.GetValue(_tbo, null);
                        if (value != null && value is string) {
                           var ids = ((string)value).ParseMultiValues().ToList();
                           result.Add(pi.Name, ids);
                        }
                    }
                }
            }
            return result;
        }


        /// <summary>
        /// Returns the owner id and the AssignedTo id, with null for the assignee when nothing is
        /// assigned; _baseObject.Owner must be non-null.
        /// </summary>
        private static void GetResponsibleUsersForBaseObject(aquaThinBaseObject _baseObject, out int _ownerUser, out Int32? _assignedUser) {
            _ownerUser = _baseObject.Owner.Id;
            if (_baseObject.AssignedTo != null) {
                _assignedUser = _baseObject.AssignedTo.Id;
            } else {
                _assignedUser = null;
            }
        }

        #region ProjectPlans

        /// <summary>
        /// Notifies a project plan creation.
        /// </summary>
        /// <param name="_pplan">The new project plan.</param>
        /// <param name="_editorId">The user modifying the project plan</param>
        internal static void NotifyProjectPlanCreated(ProjectPlan _pplan, int _editorId) {

            // Project plans only notify owners; unlike base objects, no assignees or changed
            // assignees are collected.
            var eventType = NotificationEventTypes.ProjectPlanCreated;
            var projectId = _pplan.Project.Id;

            var template = NotificationDataManager.GetNotificationTemplate(projectId, eventType);
            if (template == null) {
                return;
            }

            var lEditor = UserDataManager.GetUserInfo(_editorId, false);
            // Empty when the plan has no owner, and the task is then saved with an empty Owners
            // list.
            IList<int> owners = GetOwnersForProjectPlan(_pplan);

            // Only the New location fields are filled, because a created plan has no previous
            // location.
            var notificationTask = new NotificationTask {
                NotificationEventType = eventType, Editor = lEditor,
                ObjectId = _pplan.Id,
                ObjectType = ObjectType.ProjectPlan,
                Data = {
                    NewProjectId = _pplan.Project.Id,
                    NewFolderId = _pplan.ProjectFolderId,
                    Owners = owners
                }
            };

            var builder = new ProjectPlanCreatedNotificationBuilder(template, _pplan,
                ProjectDataManager.GetFolderPath(projectId, _pplan.ProjectFolderId), lEditor.FullName);
            var tuple = builder.GetSubjectAndBody();
            notificationTask.Subject = tuple.Item1;
            notificationTask.Body = tuple.Item2;
            SaveNotificationTask(notificationTask);
        }

        /// <summary>
        /// Notifies a project plan move.
        /// </summary>
        /// <param name="_pplan">The new project plan.</param>
        /// <param name="_editorId">The user modifying the project plan</param>
        /// <param name="_newProjectId">The new project id</param>
        /// <param name="_newFolderId">The new folder id</param>
        /// <param name="_oldProjectId">The old project id</param>
        /// <param name="_oldFolderId">The old folder id</param>
        internal static void NotifyProjectPlanMoved(ProjectPlan _pplan, int _editorId, int _newProjectId, int _newFolderId,
            int _oldProjectId, int _oldFolderId) {

            var eventType = NotificationEventTypes.ProjectPlanMoved;

            // The template is looked up in the plan's current project, not in _oldProjectId or
            // _newProjectId.
            var template = NotificationDataManager.GetNotificationTemplate(_pplan.Project.Id, eventType);
            if (template == null) {
                return;
            }

            var lEditor = UserDataManager.GetUserInfo(_editorId, false);
            IList<int> owners = GetOwnersForProjectPlan(_pplan);

            var notificationTask = new NotificationTask {
                NotificationEventType = eventType, Editor = lEditor,
                ObjectId = _pplan.Id,
                ObjectType = ObjectType.ProjectPlan,
                Data = {
                    OldProjectId = _oldProjectId,
                    OldFolderId = _oldFolderId,
                    NewProjectId = _newProjectId,
                    NewFolderId = _newFolderId,
                    Owners = owners
                }
            };

            // The builder gets both folder paths, resolved from the old and new project/folder
            // pairs passed in, not from the plan.
            var builder = new ProjectPlanMovedNotificationBuilder(template, _pplan,
                lEditor.FullName,
                ProjectDataManager.GetFolderPath(_oldProjectId, _oldFolderId),
                ProjectDataManager.GetFolderPath(_newProjectId, _newFolderId));
            var tuple = builder.GetSubjectAndBody();
            notificationTask.Subject = tuple.Item1;
            notificationTask.Body = tuple.Item2;
            SaveNotificationTask(notificationTask);
        }

        /// <summary>
        /// Notifies a project plan deletion.
        /// </summary>
        /// <param name="_pplan">The new project plan.</param>
        /// <param name="_editorId">The user modifying the project plan</param>
        /// <param name="_deleteRulesForObject">If we must delete notification rules for the project plan</param>
        internal static void NotifyProjectPlanDeleted(ProjectPlan _pplan, int _editorId, bool _deleteRulesForObject) {

            var eventType = NotificationEventTypes.ProjectPlanDeleted;
            var projectId = _pplan.Project.Id;

            var template = NotificationDataManager.GetNotificationTemplate(projectId, eventType);
            // As for base objects, a deletion still saves a task when rules must be deleted, even
            // with no template.
            if (template == null && !_deleteRulesForObject) {
                return;
            }

            var lEditor = UserDataManager.GetUserInfo(_editorId, false);
            IList<int> owners = GetOwnersForProjectPlan(_pplan);

            var notificationTask = new NotificationTask();
            notificationTask.NotificationEventType = eventType;
            notificationTask.Editor = lEditor;
            notificationTask.ObjectId = _pplan.Id;
            notificationTask.ObjectType = ObjectType.ProjectPlan;
            // Deleted plans record their location in the Old fields, whereas
            // NotifyBaseObjectDeleted writes the New fields.
            notificationTask.Data.OldProjectId = _pplan.Project.Id;
            notificationTask.Data.OldFolderId = _pplan.ProjectFolderId;
            notificationTask.Data.Owners = owners;
            notificationTask.Data.DeleteRules = _deleteRulesForObject;
            // Without a template, the task keeps no subject or body and only carries DeleteRules.
            if (template != null) {
                var builder = new ProjectPlanDeletedNotificationBuilder(template, _pplan,
                    ProjectDataManager.GetFolderPath(projectId, _pplan.ProjectFolderId), lEditor.FullName);
                var tuple = builder.GetSubjectAndBody();
                notificationTask.Subject = tuple.Item1;
                notificationTask.Body = tuple.Item2;
            }
            SaveNotificationTask(notificationTask);
        }

        /// <summary>
        /// Notifies a project plan properties changed
        /// </summary>
        /// <param name="_oldObject">old version of the project plan</param>
        /// <param name="_newObject">new version of the project plan</param>
        /// <param name="_historyEntry">history entry of the change</param>
        /// <param name="_editorId">id of the user that change the project plan</param>
        internal static void NotifyProjectPlanChangedProperties(ProjectPlanWithActivities _oldObject,
                        ProjectPlanWithActivities _newObject, HistoryEntry _historyEntry, int _editorId) {

            if (_historyEntry.ChangedElements.Count == 0) {
                return;
            }

            // we drop project plans changed property notifications if the changed properties are just about the progress and work done.
            if (CheckHistoryOnlyWorkDone(_historyEntry)) {
                // CheckHistoryOnlyWorkDone looks at every element of the entry, so even one other
                // change lets the notification through.
                return;
            }

            var oldProjetPlan = _oldObject.ProjectPlan;
            var newProjectPlan = _newObject.ProjectPlan;

            var lEditor = UserDataManager.GetUserInfo(_editorId, false);

            // The folder path of the old plan is passed on to all three notifications raised by
            // this method, including the status and activity ones.
            var folderPath = ProjectDataManager.GetFolderPath(oldProjetPlan.Project.Id, oldProjetPlan.ProjectFolderId);

            ProjectPlanChangedPropertiesNotificationBuilder builder = null;

            var changedPropertiesTemplate = NotificationDataManager.GetNotificationTemplate(oldProjetPlan.Project.Id,
                NotificationEventTypes.ProjectPlanPropertyChanged);
            if (changedPropertiesTemplate != null) {

                var projectTemplate = ProjectCache.Instance.GetCompleteProjectTemplateByProject(oldProjetPlan.Project.Id);
                builder = new ProjectPlanChangedPropertiesNotificationBuilder(changedPropertiesTemplate,
                    newProjectPlan, folderPath, lEditor.FullName, _historyEntry);
            }

            // Owners of both versions are collected; when the owner did not change, the same id
            // appears twice in the list.
            var owners = new List<int>();
            owners.AddRange(GetOwnersForProjectPlan(oldProjetPlan));
            owners.AddRange(GetOwnersForProjectPlan(newProjectPlan));

            // With no property-changed template, only this task is skipped; the status and
            // activity notifications below are still attempted.
            if (builder != null) {
                var notificationTask = new NotificationTask {
                    NotificationEventType = NotificationEventTypes.ProjectPlanPropertyChanged,
                    Editor = lEditor,
                    ObjectId = oldProjetPlan.Id,
                    ObjectType = ObjectType.ProjectPlan,
                    Data = {
                        OldProjectId = oldProjetPlan.Project.Id,
                        OldFolderId = oldProjetPlan.ProjectFolderId,
                        NewProjectId = newProjectPlan.Project.Id,
                        NewFolderId = newProjectPlan.ProjectFolderId,
                        Owners = owners
                    }
                };
                var tuple = builder.GetSubjectAndBody();
                notificationTask.Subject = tuple.Item1;
                notificationTask.Body = tuple.Item2;
                SaveNotificationTask(notificationTask);
            }

            // Runs after the property task is saved, so one change can produce a property task, a
            // status task and one task per changed activity status, in that order.
            NotifyProjectPlanStatusChanged(oldProjetPlan, newProjectPlan, _historyEntry, lEditor, folderPath);

            NotifyProjectPlanActivityStatusChanged(_oldObject, _newObject, _historyEntry, lEditor, folderPath);
        }

        /// <summary>
        /// Same scan as for base objects: the first case-insensitive Status property change for
        /// which a template exists produces the single status task; with no such element or
        /// template nothing is saved.
        /// </summary>
        private static void NotifyProjectPlanStatusChanged(ProjectPlan _oldProjectPlan,
                            ProjectPlan _newProjectPlan, HistoryEntry _historyEntry, User _editor, string _folderPath) {
            ProjectPlanStatusChangedNotificationBuilder builder = null;
            foreach (var elem in _historyEntry.ChangedElements) {
                if (elem is HistoryPropertyChanged) {
                    var prop = (HistoryPropertyChanged)elem;
                    if (prop.AttributeName.Equals("Status", StringComparison.InvariantCultureIgnoreCase)) {
                        var template = NotificationDataManager.GetNotificationTemplate(_oldProjectPlan.Project.Id,
                            NotificationEventTypes.ProjectPlanStatusChanged);
                        if (template != null) {
                            builder = new ProjectPlanStatusChangedNotificationBuilder(template, _newProjectPlan, _folderPath, _editor.FullName, prop.ValueBefore, prop.ValueAfter);
                            break;
                        }
                    }
                }
            }
            // Either no Status change was found or the project has no ProjectPlanStatusChanged
            // template.
            if (builder == null) {
                return;
            }

            // Owners of both versions again, possibly with the same id twice when the owner is
            // unchanged.
            var owners = new List<int>();
            owners.AddRange(GetOwnersForProjectPlan(_oldProjectPlan));
            owners.AddRange(GetOwnersForProjectPlan(_newProjectPlan));

            var notificationTask = new NotificationTask {
                NotificationEventType = NotificationEventTypes.ProjectPlanStatusChanged,
                Editor = _editor,
                ObjectId = _oldProjectPlan.Id,
                ObjectType = ObjectType.ProjectPlan,
                Data = {
                    OldProjectId = _oldProjectPlan.Project.Id,
                    OldFolderId = _oldProjectPlan.ProjectFolderId,
                    NewProjectId = _newProjectPlan.Project.Id,
                    NewFolderId = _newProjectPlan.ProjectFolderId,
                    Owners = owners
                }
            };
            var tuple = builder.GetSubjectAndBody();
            notificationTask.Subject = tuple.Item1;
            notificationTask.Body = tuple.Item2;
            SaveNotificationTask(notificationTask);
        }

        /// <summary>
        /// Saves one task per activity whose ActivityStatus changed, anywhere in the nested history
        /// entry, using the project template looked up once up front.
        /// </summary>
        private static void NotifyProjectPlanActivityStatusChanged(ProjectPlanWithActivities _oldObject,
                ProjectPlanWithActivities _newObject, HistoryEntry _historyEntry, User _editor, string _folderPath) {
            var changedActivityStatusTemplate = NotificationDataManager.GetNotificationTemplate(_newObject.ProjectPlan.Project.Id,
                NotificationEventTypes.ProjectPlanActivityStatusChanged);
            // The template is looked up in the new plan's project; when it is missing no activity
            // is examined.
            if (changedActivityStatusTemplate == null) {
                return;
            }

            // Plan owners of both versions, used as the base recipient list for every activity
            // task.
            var planResponsibleIdList = new List<int>();
            planResponsibleIdList.AddRange(GetOwnersForProjectPlan(_oldObject.ProjectPlan));
            planResponsibleIdList.AddRange(GetOwnersForProjectPlan(_newObject.ProjectPlan));

            // Traverse calls the delegate for each history element together with a stack of
            // elements; the activity is identified from that stack.
            _historyEntry.Traverse(delegate(HistoryEntryElement element, Stack<HistoryEntryElement> stack) {

                var prop = element as HistoryPropertyChanged;
                // Unlike the Status check, this name comparison is exact and case-sensitive.
                if (prop == null || prop.AttributeName != "ActivityStatus") {
                    return;
                }

                // Stack ToArray lists items from top to bottom, so index 1 is the entry just below
                // the top, expected to be the inner element naming the changed activity; without
                // an identifier the change is skipped.
                var parentInnerElement = stack.ToArray()[1] as HistoryInnerElement;
                if (parentInnerElement == null || parentInnerElement.Identifier == null) {
                    return;
                }

                // The activity is matched by comparing its Id as a string with the identifier, for
                // example Id 42 matches the identifier "42".
                var newActivity = _newObject.ProjectPlanActivities.FirstOrDefault(act => act.Id.ToString() == parentInnerElement.Identifier);
                // in cases of xml import the new activity may be null; we simply don't notify about changed activities then
                if (newActivity == null) return;

                var builder = new ProjectPlanActivityStatusChangedNotificationBuilder(changedActivityStatusTemplate, _newObject.ProjectPlan,
                    _folderPath, _editor.FullName, newActivity, prop.ValueBefore, prop.ValueAfter);

                // ToList copies the shared owner list, so each activity's resource is added only
                // to its own task's recipients and does not build up across activities.
                var owners = planResponsibleIdList.ToList();
                owners.AddRange(GetResponsibleUsersForProjectPlanActivity(newActivity));

                // The task is attached to the plan, not to the activity; the activity itself only
                // reaches the message through the builder.
                var notificationTask = new NotificationTask {
                    NotificationEventType = NotificationEventTypes.ProjectPlanActivityStatusChanged,
                    Editor = _editor,
                    ObjectId = _oldObject.ProjectPlan.Id,
                    ObjectType = ObjectType.ProjectPlan,
                    Data = {
                        OldProjectId = _oldObject.ProjectPlan.Project.Id,
                        OldFolderId = _oldObject.ProjectPlan.ProjectFolderId,
                        NewProjectId = _newObject.ProjectPlan.Project.Id,
                        NewFolderId = _newObject.ProjectPlan.ProjectFolderId,
                        Owners = owners
                    }
                };
                var tuple = builder.GetSubjectAndBody();
                notificationTask.Subject = tuple.Item1;
                notificationTask.Body = tuple.Item2;
                SaveNotificationTask(notificationTask);
            });
        }

        /// <summary>
        /// Returns an empty list for a plan with no owner, so callers can always AddRange the
        /// result.
        /// </summary>
        private static IList<int> GetOwnersForProjectPlan(ProjectPlan _pplan) {
            IList<int> owners = new List<int>();
            if (_pplan.Owner != null) {
                owners.Add(_pplan.Owner.Id);
            }
            return owners;
        }

        /// <summary>
        /// The activity's resource is its only responsible user; without one, no extra recipient is
        /// added.
        /// </summary>
        private static IList<int> GetResponsibleUsersForProjectPlanActivity(ProjectPlanActivity _activity) {
            var responsibleList = new List<int>();
            if (_activity.Resource != null) {
                responsibleList.Add(_activity.Resource.Id);
            }

           return responsibleList;
        }

        /// <summary>
        /// Returns true only when every element Traverse visits is a property change whose name is
        /// one of the four work or progress attributes; any other element or name makes it false.
        /// </summary>
        private static bool CheckHistoryOnlyWorkDone(HistoryEntry _historyEntry) {
            bool onlyWorkDone = true;
            // The delegate cannot stop the traversal, so it keeps running after the result turns
            // false; once false it never turns back to true.
            _historyEntry.Traverse(delegate (HistoryEntryElement elem, Stack<HistoryEntryElement> stack) {
                if (!(elem is HistoryPropertyChanged)) {
                    onlyWorkDone = false;
                    return;
                }
                var prop = elem as HistoryPropertyChanged;
                // Example: an entry with only ActivityWorkPerformed and ActivityActualProgress
                // changes returns true and the plan notification is dropped; adding a Name change
                // makes it false.
                if (prop.AttributeName != "ActivityWorkPerformed" && 
                    prop.AttributeName != "ActivityReportedWorkItems" && 
                    prop.AttributeName != "ActivityActualProgress" && 
                    prop.AttributeName != "ActivityActualProgressPercentage") {
                    onlyWorkDone = false;
                }
            });
            return onlyWorkDone;
        }

        #endregion

        /// <summary>
        /// Returns the project-wide default rule, stored with owner 0 and folder 0, creating and
        /// saving it in the current session the first time it is asked for.
        /// </summary>
        internal static FolderNotificationRule GetDefaultFolderNotificationRule(int _projectId, FolderNotificationScope _scope) {
            FolderNotificationRule rule = null;

            var session = NHibernateHelper.GetCurrentSession();
            // Owner id 0 and folder id 0 mark the project default rather than a rule of one user
            // on one folder.
            rule = NotificationDataManager.GetFolderNotificationRule(0, _projectId, 0, _scope);
            if (rule == null) {
                // New defaults apply recursively to the whole project, use the Own filter and set
                // IgnoreIfOwnerAction.
                rule = new FolderNotificationRule();
                rule.ProjectId = _projectId;
                rule.OwnerUserId = 0;
                rule.FolderId = 0;
                rule.CreatedByUserId = null;
                rule.Recursive = true;
                rule.FilterType = NotificationFilterType.Own;
                // Base object scopes get all base object events, the project plan scope gets all
                // plan events, and any other scope throws before anything is saved.
                if (NotificationHelper.IsBaseObjectNotificationScope(_scope)) {
                    rule.EventType = NotificationEventTypes.BaseObjectAllEvents;
                } else if (_scope == FolderNotificationScope.ProjectPlan) {
                    rule.EventType = NotificationEventTypes.ProjectPlanAllEvents;
                } else {
                    throw new ArgumentException("Invalid scope: " + _scope.ToString());
                }
                rule.IgnoreIfOwnerAction = true;
                rule.Scope = _scope;
                // The rule is only queued in the current session; it reaches the database when the
                // caller's session commits or flushes.
                session.SaveOrUpdate(rule);
            }
            return rule;
        }

        /// <summary>
        /// Saves a collection of notifications. 
        /// </summary>
        /// <param name="_notifications">Notifications to save</param>
        public static void SaveNotifications(IList<aqua.Dto.Notification.Notification> _notifications) {
            // A null collection is ignored; an empty one is still passed to the data layer.
            if (_notifications != null) {
                foreach (var notification in _notifications) {
                    // Subjects are shortened in place on the caller's objects before saving.
                    notification.Subject = TrimSubject(notification.Subject);
                }
                NotificationDataManager.SaveNotifications(_notifications);
            }
        }

        /// <summary>
        /// Saves a collection of notifications in a new nhibernate session. 
        /// </summary>
        /// <param name="_notifications">Notifications to save</param>
        public static void SaveNotificationsNoSession(IList<aqua.Dto.Notification.Notification> _notifications) {
            // Opens its own read-write session scope so callers without a current session can
            // save; the scope commits only if SaveNotifications returns normally.
            using (var scope = new aqua.DataAccess.NHibernateSupport.ReadWriteSessionScope()) {
                SaveNotifications(_notifications);
                scope.Commit();
            }
        }

        /// <summary>
        /// Sends notifications about sync errors over email.
        /// </summary>
        /// <param name="_syncModuleConfiguration">The sync configuration</param>
        /// <param name="_recipient">The target users to send the notification to</param>
        public static void SendEmailNotificationsForSyncModle(SyncModuleConfiguration _syncModuleConfiguration, User _recipient) {
            // Fetches this module's sync history entries that have not been notified yet, using
            // the current session.
            var syncHistoryEntries = NHibernateHelper.GetCurrentSession().QueryOver<SyncHistoryEntry>()
                .Where(she => she.SyncModuleId == _syncModuleConfiguration.Id)
                .Where(she => !she.Notified).List();

            // When there are no pending entries, nothing is saved and no entry is marked.
            if (syncHistoryEntries != null && syncHistoryEntries.Count > 0) {
                SaveNotifications(SyncErrorNotificationHelper.CreateSyncErrorNotifications(_syncModuleConfiguration, syncHistoryEntries, _recipient));
                foreach (var she in syncHistoryEntries) {
                    // Each entry is marked after its notifications are queued; the flag is saved
                    // with the session, so the same entries are not notified again.
                    she.Notified = true;
                }
            }
        }

        /// <summary>
        /// All Notify methods end here; the task is trimmed, then saved or updated in the current
        /// session, and written when that session commits.
        /// </summary>
        public static void SaveNotificationTask(NotificationTask _notificationTask) {
            var session = NHibernateHelper.GetCurrentSession();
            _notificationTask.Subject = TrimSubject(_notificationTask.Subject);
            session.SaveOrUpdate(_notificationTask);
        }

        /// <summary>
        /// Returns null and empty subjects unchanged; longer subjects are cut so that, with the
        /// "..." suffix, they are exactly the limit long.
        /// </summary>
        public static string TrimSubject(string _subject) {
            if (string.IsNullOrEmpty(_subject)) {
                return _subject;
            }
            // The limit is read on the first non-empty call and cached; a missing setting gives
            // 4000, and an unparsable one resets to 4000 after TryParse sets it to 0.
            if (_SubjectMaxLength == null) {
                int maxLength = 4000;
                var value = ConfigurationManager.AppSettings["NotificationSubjectMaxLength"];
                if (value != null) {
                    if (!Int32.TryParse(value, out maxLength)) { maxLength = 4000; }
                }
                _SubjectMaxLength = maxLength;
            }
            // Example: with the default limit of 4000, a 4005-character subject becomes its first
            // 3997 characters plus "...", 4000 in all, and a 4000-character subject is kept as is.
            if (_subject.Length <= _SubjectMaxLength.Value) {
                return _subject;
            } else {
                return _subject.Substring(0, _SubjectMaxLength.Value - 3) + "...";
            }
        }

        /// <summary>
        /// Each recipient gets its own Notification with the same subject and body; they go through
        /// SaveNotifications, so subjects are trimmed and the current session is used.
        /// </summary>
        public static void SaveCustomEmailNotification(IList<User> _recipients, string subjectPlainText, string bodyPlainText) {
            SaveNotifications(_recipients.Select(r => new aqua.Dto.Notification.Notification { Body = bodyPlainText, Subject = subjectPlainText, Recipient = r }).ToList());
        }

        public static void RemoveNotificationRulesInFolder(int userId, int _projectId, int _folderId, FolderNotificationScope _scope, bool _includeSubfolders) {
            var session = NHibernateHelper.GetCurrentSession();
            // With subfolders, every matching rule of this user and scope in the folder's subtree
            // is deleted; otherwise only the rules on the folder itself are.
            if (_includeSubfolders) {
                var rules = NotificationDataManager.GetFolderNotificationRulesInSubtree(_projectId,
                    _folderId, userId, _scope);
                foreach (var rule in rules) {
                    session.Delete(rule);
                }
            } else {
                var rules = NotificationDataManager.GetFolderNotificationRules(_projectId, _folderId, userId, _scope);
                foreach (var rule in rules) {
                    session.Delete(rule);
                }
            }
        }

        /// <summary>
        /// Both interface members forward to the static overloads, so instance and static callers
        /// go through the same code.
        /// </summary>
        void IServerNotificationManager.NotifyBaseObjectCreated(aquaThinBaseObject obj, int editorId) {
            NotifyBaseObjectCreated(obj, editorId);
        }

        void IServerNotificationManager.NotifyBaseObjectCreated(aquaThinBaseObject obj, int editorId,IList<int> additionalUsers) {
            NotifyBaseObjectCreated(obj, editorId,additionalUsers);
        }
    }
}
