using log4net;
using System;
using System.Collections.Generic;
using aqua.Dto.ProjectPlan.Synchronization;
using aqua.DataAccess;
using aqua.Dto.History;
using aqua.Dto.ProjectPlan;
using aqua.Utils;
using aqua.Dto.History.Elements;
using aqua.Dto;

namespace aqua.BusinessLogic.ServerSide
{
    /// <summary>
    /// Turns item changes recorded in history into updates of the project plan activities that
    /// reference the item. Work goes through a queue, and a plan that is locked at the time is
    /// queued again as a per-plan item.
    /// </summary>
    internal class ServerProjectPlanItemSynchronizationManager
    {
        private static readonly ILog _Log =
            LogManager.GetLogger(typeof(ServerProjectPlanItemSynchronizationManager));

        /// <summary>
        /// Queues any history entry with at least one property change. Filtering down to Status and
        /// Name happens later in SynchronizeItem, so entries changing only other properties are
        /// queued and then dropped there.
        /// </summary>
        public static void ItemChanged(HistoryEntry _historyEntry)
        {
            // Are there elements that are relevant for us?
            bool someRelevant = false;
            foreach (HistoryEntryElement he in _historyEntry.ChangedElements)
            {
                if (he is HistoryPropertyChanged)
                    someRelevant = true;
            }

            if (someRelevant)
            {
                // Schedule new item synchronization
                DataAccess.ProjectPlanDataManager.SaveSynchronizationQueueItem(new ProjectPlanSynchronizationQueueItem
                {
                    HistoryEntryId = _historyEntry.Id
                });
            }
        }

        /**
         * Synchronizes changes in an item with project plan activities
         * Returns false when lock information was not found
         */
        public static bool SynchronizeItem(ProjectPlanSynchronizationQueueItem _item)
        {
            HistoryEntry history = HistoryDataManager.GetHistoryEntry(_item.HistoryEntryId);
            if (history == null)
            {
                _Log.Error($"Cannot find history entry {_item.HistoryEntryId} for synchronization with project plan");
                // Returns true because only a locked plan yields false, and a missing history
                // entry would not be found on a later attempt either.
                return true;
            }
            int? editorId = history.UserId;
            
            int? newStatus = GetNewItemStatus(history);
            string newName = GetNewItemName(history);
            if (newStatus == null && newName == null)
            {
                // Status/name in the _history has not changed no need to update the Project plans
                return true;
            }

            // Items without a plan id come from ItemChanged. Each plan that turns out to be locked
            // gets its own queue item below, and this call still returns true. So one history
            // entry can fan out into one retry item per locked plan.
            if (_item.ProjectPlanId == null)
            {
                // No project plan ID, so synchronize for all project plans
                IList<ProjectPlanActivity> activities = DataAccess.ProjectPlanDataManager.GetActivitiesForBaseObject(history.ObjectId);

                _Log.DebugFormat($"Synchronizing all activities for object {history.ObjectId}. Found {activities.Count} activities to potentially synchronize with item's change");

                // Groups activities by plan so each plan is locked, versioned and saved once. For
                // example, A1 and A2 in plan 5 plus A3 in plan 7 give two calls, not three.
                ListDictionary<int, ProjectPlanActivity> activitiesByProjectPlan = new ListDictionary<int, ProjectPlanActivity>();
                foreach (ProjectPlanActivity activity in activities)
                    activitiesByProjectPlan.AddToList(activity.ProjectPlan.Id, activity);

                foreach (int projectPlanId in activitiesByProjectPlan.Keys)
                {
                    bool projectPlanAvailable = SynchronizeItemWithProjectPlan(projectPlanId, activitiesByProjectPlan[projectPlanId], newStatus, newName, editorId);
                    if (!projectPlanAvailable)
                        DataAccess.ProjectPlanDataManager.SaveSynchronizationQueueItem(new ProjectPlanSynchronizationQueueItem
                        {
                            ProjectPlanId = projectPlanId,
                            HistoryEntryId = _item.HistoryEntryId
                        });
                }
                return true;
            }
            else
            {
                IList<ProjectPlanActivity> activities = DataAccess.ProjectPlanDataManager.GetActivitiesForBaseObject(history.ObjectId, _item.ProjectPlanId.Value);

                _Log.DebugFormat($"Synchronizing activities from project {_item.ProjectPlanId} for object {history.ObjectId}. Found {activities.Count} activities to potentially synchronize with item's change");

                return SynchronizeItemWithProjectPlan(_item.ProjectPlanId.Value, activities, newStatus, newName, editorId);
            }
        }

        /// <summary>
        /// Synchronizes changes in an item with the activities of a project plan
        /// Returns false when lock information was not found
        /// </summary>
        /// <param name="projectPlanId">Project plan id</param>
        /// <param name="_activities">Activities from the project plan referencing the item</param>
        /// <param name="newStatus">New status</param>
        /// <param name="newName">New name</param>
        /// <param name="editorId">The user id of the editor</param>
        protected static bool SynchronizeItemWithProjectPlan(int projectPlanId, IList<ProjectPlanActivity> _activities, int? newStatus, string newName, int? editorId)
        {
            ProjectPlanLockingManager locker = new ProjectPlanLockingManager();

            try
            {
                ProjectPlan projectPlan = DataAccess.ProjectPlanDataManager.GetProjectPlan(projectPlanId);

                // Make sure we do not reuse data in NHibernate caches and are up-to-date
                if (projectPlan is aqua.LazyLoadSupport.ILazyLoadProxy)
                {
                    // Evicting the proxy and reading again forces a fresh load, so InRecycleBin
                    // and Version below come from the database rather than the session.
                    NHibernateHelper.GetCurrentSession().Evict(projectPlan);
                    projectPlan = DataAccess.ProjectPlanDataManager.GetProjectPlan(projectPlanId);
                }

                // If P.P. has been deleted, no need to update activities counters
                if (projectPlan.InRecycleBin)
                    return true;

                // A ProjectPlanLockedException raised anywhere in this try block makes the method
                // return false, so the caller can queue the plan again.
                locker.StartEditMode(projectPlanId, "pplan-sync-server-side", null);

                // Updating (cloning and updating should happen in here)
                ProjectPlan clone = projectPlan.Clone<ProjectPlan>();

                // Clones are taken before any activity is touched, so the history entry can
                // compare the state before the update against the state after it.
                IList<ProjectPlanActivity> cloneActivities = ProjectPlanActivity.CloneActivities(
                        DataAccess.ProjectPlanDataManager.GetProjectPlanActivities(clone.Id), clone);

                ProjectPlanWithActivities projectPlanWithActivitiesClone = new ProjectPlanWithActivities(clone, cloneActivities);

                // The version bump makes a client holding the previous version fail the version
                // comparison in SaveProjectPlanWithActivitiesReacquire if its lock has expired.
                projectPlan.Version++;

                foreach(ProjectPlanActivity _activity in _activities)
                {
                    // Do not update inner nodes
                    if (!ProjectPlan.HasActivityChildren(_activities, _activity))
                        _activity.SynchronizationInfo.SynchronizeOnItemChange(newStatus, newName, _activity);
                }

                // Read after the updates above, to be compared against the clones taken before
                // them.
                IList<ProjectPlanActivity> activitiesForHistory = DataAccess.ProjectPlanDataManager.GetProjectPlanActivities(projectPlan.Id);
                ProjectPlanWithActivities _projectPlanWithActivitiesForHistory = new ProjectPlanWithActivities(projectPlan, activitiesForHistory);
            
                // Unlike a client save, the first user argument is 0 and the editor goes in the
                // second position. A history entry without a user id records editor 0.
                ServerHistoryManager.CreateHistoryEntryForModifiedProjectPlan(0, editorId.GetValueOrDefault(), _projectPlanWithActivitiesForHistory, projectPlanWithActivitiesClone, false);

                // Save changes
                DataAccess.ProjectPlanDataManager.SaveProjectPlan(projectPlan);

                locker.FinishEditMode(projectPlanId, "pplan-sync-server-side", null);
            }
            catch (Exceptions.ProjectPlanLockedException)
            {
                _Log.InfoFormat($"Project plan {projectPlanId} was locked");

                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Gets the new status of an item from the history.
        /// </summary>
        /// <param name="_history">History item</param>
        /// <returns>New status of the item. Null if status has not changed.</returns>
        protected static int? GetNewItemStatus(HistoryEntry _history)
        {
            foreach (HistoryEntryElement element in _history.ChangedElements)
            {
                HistoryPropertyChanged pc = element as HistoryPropertyChanged;
                if (pc == null)
                    continue;

                // Use OriginalValueAfter here: the status value from the database
                // When the user modifies the item and changes status on the fly that can mess up this value
                // A better but more complicated solution would be to store the status directly in the history item
                if (pc.AttributeName == "Status")
                {
                    // Only a present, integer OriginalValueAfter is used. A null or non-integer
                    // value is logged and the scan continues with the remaining elements, so a
                    // later Status element can still supply the value.
                    if (pc.OriginalValueAfter == null)
                    {
                        _Log.ErrorFormat($"No OriginalValueAfter for status change for history entry {_history.Id}. Won't be able to synchronize PP activities");
                    }
                    else
                    {
                        _Log.InfoFormat($"Item {_history.ObjectId} has changed status to {pc.ValueAfter} with original value {pc.OriginalValueAfter}, synchronizing project plan activities");

                        if (Int32.TryParse(pc.OriginalValueAfter, out int originalValue))
                            return originalValue;
                        
                        _Log.ErrorFormat($"OriginalValueAfter is not an integer for status change for history entry {_history.Id}. Won't be able to synchronize PP activities");
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the new name of an item but only if the new name has been changed
        /// </summary>
        /// <param name="_history">History item</param>
        /// <returns>New name of the item. Null if name has not changed.</returns>
        protected static string GetNewItemName(HistoryEntry _history)
        {
            foreach (HistoryEntryElement element in _history.ChangedElements)
            {
                HistoryPropertyChanged pc = element as HistoryPropertyChanged;
                if (pc == null)
                    continue;

                if (pc.AttributeName == "Name")
                {
                    if (pc.OriginalValueAfter == null)
                    {
                        _Log.ErrorFormat($"No OriginalValueAfter for name change for history entry {_history.Id}. Won't be able to synchronize PP activities");
                    }
                    else
                    {
                        _Log.InfoFormat($"Item {_history.ObjectId} has changed name to {pc.ValueAfter}, synchronizing project plan activities");

                        // The returned name is built from ValueAfter plus the object id and type.
                        // OriginalValueAfter only has to be non-null here.
                        return aquaThinBaseObject.GetFullName(_history.ObjectId, _history.ObjectType, pc.ValueAfter);
                    }
                }
            }

            return null;
        }
    }
}
