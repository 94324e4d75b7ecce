/*
 * Decides which users receive a notification for a queued task and turns the task's text into one
 * message per user. Initialize must run first. It gathers folder rules for the old and new folder
 * locations and the rules on the object itself. For state changes it drops folder rules that do
 * not accept the target status. It then matches each rule against the event, extended by owner,
 * assignee and changed-assignee flags. Accepted rule owners go into _Recipients. Owners,
 * assignees, object-rule owners and additional recipients go into _SuperRecipients, which is
 * passed to the final filtering for base-object events. GetNotifications then loads the recipient
 * users and copies subject and body to each one who can still log in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Configuration;
using System.Web;
using aqua.Cache.Folders;
using aqua.DataAccess;
using aqua.DataAccess.Caching;
using aqua.Dto;
using aqua.Dto.Notification;
using aqua.Dto.RightsManagement;
using aqua.Utils;
using aqua.BusinessLogic.ServerSide.Notification.Builder;
using log4net;

namespace aqua.BusinessLogic.ServerSide.Notification
{
    public class NotificationRouter
    {
        #region _Fields
        private static readonly ILog _Log = LogManager.GetLogger(typeof(NotificationRouter));
        /// <summary>
        /// Users passed to FilterUsersToBeNotified as the privileged set; being in this set alone
        /// does not make a user a recipient.
        /// </summary>
        private ISet<int> _SuperRecipients = new HashSet<int>();
        /// <summary>
        /// User ids that will get a notification; a HashSet, so a user matched by several rules is
        /// notified once.
        /// </summary>
        private ISet<int> _Recipients = new HashSet<int>();
        #endregion

        /// <summary>
        /// Set by Initialize and read by GetNotifications, which fails on a null reference if
        /// Initialize was not called first.
        /// </summary>
        NotificationTask _NotificationTask;

        public void Initialize(NotificationTask _notificationTask)
        {
            _NotificationTask = _notificationTask;

            // A task with neither subject nor body collects no recipients; GetNotifications later
            // returns an empty list for it.
            if (string.IsNullOrEmpty(_notificationTask.Subject) && string.IsNullOrEmpty(_notificationTask.Body))
            {
                return;
            }

            IList<NotificationRule> notificationRules = GetNotificationRules(_notificationTask);

            // filter folder notification rules based on target status
            if (_notificationTask.NotificationEventType == NotificationEventTypes.StateChanged && _notificationTask.Data.TargetStatus != null)
            {
                notificationRules = notificationRules
                  .Where(rule =>
                  {
                      bool result = true;

                      if (rule is FolderNotificationRule)
                      {
                          FolderNotificationRule folderRule = rule as FolderNotificationRule;
                          // the rule must have some accepted statuses for a start
                          if (folderRule.AcceptedStatuses != null)
                          {
                              // check whether the user specified one of the statuses we are looking for
                              result = CsvHelper.ParseFromCsv(folderRule.AcceptedStatuses).Any(acceptedStatus => acceptedStatus.Trim().ToLowerInvariant() == _notificationTask.Data.TargetStatus.Trim().ToLowerInvariant());
                          }
                      }

                      return result;
                  }).ToList();
            }

            // Null lists in the task data are treated as empty, and the sets make the membership
            // checks below cheap.
            HashSet<int> hsOwners = new HashSet<int>(_notificationTask.Data.Owners ?? new List<int>());
            HashSet<int> hsAssignees = new HashSet<int>(_notificationTask.Data.Assignees ?? new List<int>());
            HashSet<int> hsChangedAssignees = new HashSet<int>(_notificationTask.Data.ChangedAssignees ?? new List<int>());

            foreach (NotificationRule rule in notificationRules)
            {
                // The mask starts from the task's event type and gains a flag for each role the
                // rule owner holds; for example, a StateChanged event for an owner also matches a
                // ByEvent rule that only selects OwnerChangedObject.
                NotificationEventTypes eventTypeMask = _notificationTask.NotificationEventType;
                if (hsOwners.Contains(rule.OwnerUserId))
                {
                    eventTypeMask |= NotificationEventTypes.OwnerChangedObject;
                }

                if (hsAssignees.Contains(rule.OwnerUserId))
                {
                    eventTypeMask |= NotificationEventTypes.AssigneeChangedObject;
                }

                if (hsChangedAssignees.Contains(rule.OwnerUserId))
                {
                    eventTypeMask |= NotificationEventTypes.ChangedAssigneeChangedObject;
                }

                // The editor's id is passed so that rules set to ignore the owner's own actions
                // can be skipped.
                AcceptRule(rule, eventTypeMask, _notificationTask.Editor.Id);
            }

            // Owners and assignees are privileged for the later filtering, but they are only
            // notified if a rule accepted them or they are additional recipients.
            foreach (int userId in hsOwners)
            {
                SetSuperRecipient(userId);
            }
            foreach (int userId in hsAssignees)
            {
                SetSuperRecipient(userId);
            }

            // Additional recipients bypass the rules: each one is both notified and privileged.
            if (_notificationTask.Data.AdditionalRecipients != null)
            {
                foreach (int additionalRecipientUserId in _notificationTask.Data.AdditionalRecipients)
                {
                    AddAdditionalRecipient(additionalRecipientUserId);
                }
            }

            // Only base-object events go through the project and folder based filtering of
            // recipients.
            if (NotificationEventTypesHelper.IsForBaseObject(_notificationTask.NotificationEventType))
            {
                ProjectFolderHolder oldHolder = null;
                ProjectFolderHolder newHolder = null;

                if (_notificationTask.Data.OldProjectId.HasValue && _notificationTask.Data.OldFolderId.HasValue)
                {
                    oldHolder = new ProjectFolderHolder(_notificationTask.Data.OldProjectId.Value, _notificationTask.Data.OldFolderId.Value);
                }

                if (_notificationTask.Data.NewProjectId.HasValue && _notificationTask.Data.NewFolderId.HasValue)
                {
                    newHolder = new ProjectFolderHolder(_notificationTask.Data.NewProjectId.Value, _notificationTask.Data.NewFolderId.Value);
                }

                // When only one location is known, it serves as both old and new; when neither is,
                // both stay null.
                oldHolder = oldHolder ?? newHolder;
                newHolder = newHolder ?? oldHolder;

                // The recipient set is replaced by the filtered result, and the privileged users
                // are handed to the helper along with it.
                _Recipients = new HashSet<int>(BaseObjectNotificationHelper.FilterUsersToBeNotified(_Recipients.ToList(), newHolder, oldHolder, _notificationTask.ObjectType, _SuperRecipients));
            }
        }

        public IList<Dto.Notification.Notification> GetNotifications()
        {
            NHibernate.ISession session;
            
            List<Dto.Notification.Notification> notifications = new List<Dto.Notification.Notification>();
            // maybe happen before crash while is creating notification..
            if (string.IsNullOrWhiteSpace(_NotificationTask.Subject))
            {
                _Log.Warn(string.Format("Subject is empty for notification event '{0}' {1} {2}", _NotificationTask.NotificationEventType.ToString(), _NotificationTask.ObjectType.ToString(), _NotificationTask.ObjectId));
                return notifications;
            }
            if (_NotificationTask.Body == null)
            {
                _Log.Warn(string.Format("Body is null for notification event '{0}', {1} {2}", _NotificationTask.NotificationEventType.ToString(), _NotificationTask.ObjectType.ToString(), _NotificationTask.ObjectId));
                return notifications;
            }

            // Users are loaded by id in one call and then filtered in memory.
            IList<User> recipients = UserDataManager.GetUsersByIds(_Recipients.ToList());

            session = NHibernateHelper.GetCurrentSession();

            // filter any user that cannot login anymore
            foreach (User user in recipients
                .Select(u => u is UserLazyLoadProxy ? NHibernateHelper.EvictAndReGet(session, u, u.Id) as User : u)
                .ToList()
                .Where(u => !string.IsNullOrWhiteSpace(u.Email))
                .Where(u => !u.Deleted)
                .Where(u => u.UserStatus == UserStatus.Active)
                .ToList()
            )
            {
                // Each recipient gets a separate notification that carries the same subject and
                // body as the task.
                Dto.Notification.Notification notification = new Dto.Notification.Notification();
                notification.Recipient = user;
                notification.Subject = _NotificationTask.Subject;
                notification.Body = _NotificationTask.Body;
                notifications.Add(notification);
            }
            return notifications;
        }

        /// <summary>
        /// Gathers the candidate rules: folder rules from the old and then the new location,
        /// followed by rules on the object itself. A user can therefore appear in several rules.
        /// </summary>
        static IList<NotificationRule> GetNotificationRules(NotificationTask _notificationTask)
        {
            List<NotificationRule> notificationRules = new List<NotificationRule>();

            bool isForBaseObject = NotificationEventTypesHelper.IsForBaseObject(_notificationTask.NotificationEventType);
            bool isForProjectPlan = NotificationEventTypesHelper.IsForProjectPlan(_notificationTask.NotificationEventType);

            // Events that are neither for a base object nor for a project plan have no rules, so
            // only additional recipients can be notified.
            if (!isForBaseObject && !isForProjectPlan)
            {
                return notificationRules;
            }

            // The folder rule scope follows the object type for base objects and is Plan for
            // project plans.
            FolderNotificationScope folderRuleScope = isForBaseObject
                ? NotificationHelper.GetFolderNotificationScopeForType(_notificationTask.ObjectType)
                : FolderNotificationScope.Plan;

            // Folder ids are used only as complete pairs; a project id without a folder id is
            // ignored.
            if (_notificationTask.Data.OldProjectId.HasValue && _notificationTask.Data.OldFolderId.HasValue)
            {
                notificationRules.AddRange(GetFolderRules(_notificationTask.Data.OldProjectId.Value, _notificationTask.Data.OldFolderId.Value, folderRuleScope));
            }

            if (_notificationTask.Data.NewProjectId.HasValue && _notificationTask.Data.NewFolderId.HasValue)
            {
                notificationRules.AddRange(GetFolderRules(_notificationTask.Data.NewProjectId.Value, _notificationTask.Data.NewFolderId.Value, folderRuleScope));
            }

            ItemNotificationScope objectScope = isForBaseObject
                ? ItemNotificationScope.BaseObject
                : ItemNotificationScope.Plan;

            notificationRules.AddRange(GetObjectRules(_notificationTask.ObjectId, objectScope));

            return notificationRules;
        }

        private void AcceptRule(NotificationRule rule, NotificationEventTypes _eventTypeMask, int _editorId)
        {
            // A disabled rule is ignored entirely, so even a disabled object rule does not make
            // its owner privileged.
            if (rule.FilterType == NotificationFilterType.Disabled)
            {
                return;
            }

            // Rules set to ignore the owner's own actions are skipped when the owner is the
            // editor.
            if (rule.IgnoreIfOwnerAction && rule.OwnerUserId == _editorId)
            {
                return;
            }

            // Always matches every event; ByEvent matches when its event flags share at least one
            // bit with the mask.
            if (rule.FilterType == NotificationFilterType.Always ||
                rule.FilterType == NotificationFilterType.ByEvent && (rule.EventType & _eventTypeMask) != 0)
            {
                _Recipients.Add(rule.OwnerUserId);
            }

            // Object rule owners are privileged even when their rule did not match the event.
            if (rule is ObjectNotificationRule)
            {
                SetSuperRecipient(rule.OwnerUserId);
            }
        }

        private void SetSuperRecipient(int _userId)
        {
            _SuperRecipients.Add(_userId);
        }

        private void AddAdditionalRecipient(int _userId)
        {
            SetSuperRecipient(_userId);

            _Recipients.Add(_userId);
        }

        /// <summary>
        /// For each user with rules in the folder's uptree, picks the nearest rule that applies,
        /// then gives a copy of the project default rule to the project's other active users.
        /// </summary>
        private static IList<NotificationRule> GetFolderRules(int _projectId, int _folderId, FolderNotificationScope _scope)
        {
            IList<FolderNotificationRule> assignmentRules = NotificationDataManager.GetFolderNotificationRulesInUptree(_projectId, _folderId, _scope, null);
            Dictionary<int, IDictionary<int, FolderNotificationRule>> rulesPerOwner = new Dictionary<int, IDictionary<int, FolderNotificationRule>>();
            foreach (IGrouping<int, FolderNotificationRule> ownerRuleGroup in assignmentRules.GroupBy(fr => fr.OwnerUserId))
            {
                int ownerId = ownerRuleGroup.Key;

                // Rules are keyed by folder id per owner; ToDictionary throws ArgumentException if
                // one owner has two rules on the same folder.
                rulesPerOwner[ownerId] = ownerRuleGroup.ToDictionary(fnr => fnr.FolderId);
            }

            // Contains every owner with any rule in the uptree, including owners whose rules all
            // turn out not to apply.
            IEnumerable<int> ownersWithRules = rulesPerOwner.Keys;
            List<FolderNotificationRule> notificationRules = new List<FolderNotificationRule>();
            CachedProjectTree cachedProjectTree = ProjectTreeCache.Instance.GetCachedProjectTree(_projectId);
            foreach (int ownerId in ownersWithRules)
            {
                int tmpFolderId = _folderId;
                IDictionary<int, FolderNotificationRule> ownerRuleFolderMap = rulesPerOwner[ownerId];

                // Walks from the target folder up to the root, and the first applicable rule wins.
                while (true)
                {
                    if (ownerRuleFolderMap.ContainsKey(tmpFolderId))
                    {
                        FolderNotificationRule fr = ownerRuleFolderMap[tmpFolderId];

                        // A rule applies to the target folder itself, or to a descendant only if
                        // it is recursive; a non-recursive rule on an ancestor is passed over and
                        // the walk continues upward.
                        if (fr.FolderId == _folderId || fr.Recursive)
                        {
                            notificationRules.Add(fr);
                            break;
                        }
                    }

                    // Folder id 0 is the root, so the walk always ends there.
                    if (tmpFolderId == 0)
                    { //root
                        break;
                    }

                    // A missing parent becomes 0, so an unknown parent leads to the root. For
                    // example, with folder 7 under 3 under 0, a non-recursive rule on 3 and a
                    // recursive rule on 0, the rule on 0 is chosen.
                    tmpFolderId = cachedProjectTree.GetParentFolderId(tmpFolderId).GetValueOrDefault();
                }
            }

            // add default rules if nothing else found (there's no rule assigned to ANY user whose rule is satisfied for the given projectId and folderId)
            bool useDefaultNotificationRules = true;
            // Only the exact string "true" disables default rules; any other value, or no setting
            // at all, leaves them on.
            if (ConfigurationManager.AppSettings["DisableDefaultNotifications"] == "true")
            {
                useDefaultNotificationRules = false;
            }

            if (useDefaultNotificationRules)
            {
                // Users with any rule in the uptree are excluded, so an owner whose only rules
                // were passed over gets neither a rule nor the default.
                IList<int> userIds = UserDataManager.GetActiveUserIdsInProject(_projectId).Except(ownersWithRules).ToList();
                if (userIds.Count > 0)
                {
                    FolderNotificationRule defaultFolderNotificationRule = ServerNotificationManager.GetDefaultFolderNotificationRule(_projectId, _scope);
                    foreach (int userId in userIds)
                    {
                        // Each user gets a transient copy of the default, set to the target folder
                        // and owned by that user, so the shared default itself is not changed.
                        FolderNotificationRule userDefaultRule = defaultFolderNotificationRule.MakeTransientCopy();

                        userDefaultRule.ProjectId = _projectId;
                        userDefaultRule.FolderId = _folderId;
                        userDefaultRule.OwnerUserId = userId;
                        notificationRules.Add(userDefaultRule);
                    }
                }
            }

            return notificationRules.ToList()
                .ConvertAll(fr => (NotificationRule)fr);
        }

        /// <summary>
        /// Returns the rules attached directly to the object, cast to the common base type.
        /// </summary>
        private static IList<NotificationRule> GetObjectRules(int _objectId, ItemNotificationScope _scope)
        {
            IList<ObjectNotificationRule> objectAssignments = NotificationDataManager.GetRuleAssignmentsForObject(_objectId, _scope).ToList();

            return objectAssignments.ToList()
                .ConvertAll(fr => (NotificationRule)fr);
        }
    }
}
