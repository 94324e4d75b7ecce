using System;
using System.Collections.Generic;
using aqua.Dto;
using aqua.Dto.ProjectPlan;
using aqua.DataAccess;
using log4net;
using aqua.Exceptions;
using aqua.Dto.History;
using aqua.Dto.ProjectPlan.Analysis.Collector;
using aqua.LazyLoadSupport;
using System.Linq;

namespace aqua.BusinessLogic.ServerSide
{
   /// <summary>
   /// Server-side save, recycle, move, copy and analysis of project plans, with edit-mode checks,
   /// history entries and notifications.
   /// </summary>
   public class ServerProjectPlanManager
   {
        private static readonly ILog _Log = LogManager.GetLogger(typeof(ServerProjectPlanManager));

        /// <summary>
        /// Save the projectplan/activities, create history entry and return project plan with up-to-date version
        /// </summary>
        /// <param name="_projectPlanWithActivities"></param>
        /// <param name="_finishEditMode"></param>
        /// <param name="_userId"></param>
        /// <param name="_sessionId"></param>
        /// <returns></returns>
        /// <exception cref="aqua.Exceptions.ObjectModifiedInBetweenException"></exception>
        public static ProjectPlan SaveProjectPlanWithActivitiesReacquire(ProjectPlanWithActivities _projectPlanWithActivities, bool _finishEditMode, int _userId, string _sessionId)
        {
            aqua.Dto.ProjectPlan.ProjectPlan projectPlan = _projectPlanWithActivities.ProjectPlan;
            ProjectPlan newProjectPlan;
            try
            {
                    newProjectPlan = SaveProjectPlan(_projectPlanWithActivities, _finishEditMode, _userId, _sessionId);
            }
            catch (ProjectPlanLockedException ex)
            {
                // Rethrow
                throw ex;
            }
            catch (ObjectNotFoundException ex)
            {
                // Rethrow
                throw ex;
            }
            catch (ObjectLockExpiredException)
            {
            
                // A matching Version means nobody, including the server-side item synchronization,
                // has saved the plan since the client loaded it.
                if (ProjectPlanDataManager.GetProjectPlan(projectPlan.Id).Version == projectPlan.Version)
                {
                    ProjectPlanLockingManager locker = new ProjectPlanLockingManager();
                    locker.StartEditMode(projectPlan.Id, _sessionId, _userId);

                    newProjectPlan = SaveProjectPlan(_projectPlanWithActivities, _finishEditMode, _userId, _sessionId);
                }
                else
                {
                    throw new ObjectModifiedInBetweenException("Project plan " + projectPlan.Id.ToString() + " has been modified in between.");
                }
            }

            #region Save Project Plan Activities
            // Activities are saved against the returned plan on both paths, so a newly created
            // plan already has its database id here.
            DataAccess.ProjectPlanDataManager.SaveProjectPlanActivities(newProjectPlan, _projectPlanWithActivities.ProjectPlanActivities);
            #endregion

            return newProjectPlan;
        }

        /// <summary>
        /// Sets the InRecycleBin flag on the project plan instead of actually deleting it
        /// </summary>
        /// <param name="_projectPlan"></param>
        public static void DeleteProjectPlan(ProjectPlan _projectPlan)
        {
            ProjectPlanLockingManager locker = new ProjectPlanLockingManager();
            // Only the flag and folder are changed on the object. SaveProjectPlan refuses later
            // saves of a recycled plan with ObjectDeletedException, and item synchronization skips
            // it.
            locker.IsObjectEditModeFree(_projectPlan.Id);

            _projectPlan.InRecycleBin = true;
            _projectPlan.ProjectFolderId = 0;
        }

        /// <summary>
        /// Sets the InRecycleBin flag on the project plan instead of actually deleting it
        /// </summary>
        /// <param name="_projectPlanId"></param>
        public static void DeleteProjectPlan(int _projectPlanId)
        {
            ProjectPlanLockingManager locker = new ProjectPlanLockingManager();
            locker.IsObjectEditModeFree(_projectPlanId);

            ProjectPlan projectPlan = ProjectPlanDataManager.GetProjectPlan(_projectPlanId);
            projectPlan.InRecycleBin = true;
            projectPlan.ProjectFolderId = 0;
        }

        /// <summary>
        /// A null project id is passed on as a null array rather than an empty one. Only ACTIVE
        /// plans are loaded, with one activity query per plan.
        /// </summary>
        public static IList<ProjectPlanWithActivities> GetProjectPlansForCalculations(int? _projectId)
        {
            _Log.DebugFormat("ServerProjectPlanManager.GetProjectPlansForCalculations is starting for projectid={0}", _projectId);
            List<ProjectPlanWithActivities> projectPlansWithActivities = new List<ProjectPlanWithActivities>();
            IList<ProjectPlan> projectPlans = ProjectPlanDataManager.GetProjectPlansInProjects(_projectId == null ? null : new[] { _projectId.Value },
                new[] { ProjectPlanStatus.ACTIVE });
            _Log.DebugFormat("ServerProjectPlanManager.GetProjectPlansForCalculations: loaded {0} plans", projectPlans.Count);
            foreach (ProjectPlan plan in projectPlans)
            {
                IList<ProjectPlanActivity> actives = ProjectPlanDataManager.GetProjectPlanActivities(plan.Id);
                projectPlansWithActivities.Add(new ProjectPlanWithActivities(plan, actives));
            }
            _Log.DebugFormat("ServerProjectPlanManager.GetProjectPlansForCalculations: loaded activities");
            return projectPlansWithActivities;
        }

        /// <summary>
        /// A single ProjectPlan (= one row in the table ProjectPlan) can be moved.
        /// The paired activities (table ProjectPlanActicity) are not affected by this move process.
        /// Only the P.P. (name) are moved/relinked .
        /// </summary>
        /// <param name="_projectPlan">the P.P. (row in table ProjectPlan) to be moved</param>
        /// <param name="_targetFolderId"></param>
        public static void MoveProjectPlanToFolder(ProjectPlan _projectPlan, int _targetFolderId)
        {
            // Only ProjectFolderId changes; the activities keep referencing the same plan id.
            ProjectPlanLockingManager locker = new ProjectPlanLockingManager();
            locker.IsObjectEditModeFree(_projectPlan.Id);

            _projectPlan.ProjectFolderId = _targetFolderId;
        }

        /// <summary>
        /// Copy a P.P. and its activities into a target folder.
        /// </summary>
        /// <param name="_projectPlan"></param>
        /// <param name="_targetFolderId"></param>
        /// <param name="_targetProjectId"></param>
        /// <param name="_user"></param>
        public static void CopyProjectPlanToFolder(ProjectPlan _projectPlan, int _targetFolderId, int _targetProjectId, User _user)
        {
            // The use case (target-project different from the P.P.'s home project) is so imprecisely defined
            // and involves so many possibilities for lost or corrupted data, that it is safer to just ban the possibility.
            // Any P.P. can be copied into some other folder within the same project (=target-project and home project are identical),
            //  and later the user can move that copy into the target project anytime, if the user has the necessary rights, means as a Manager.
            if (_targetProjectId != _projectPlan.Project.Id)
            {
                throw new TargetProjectDifferentException();
            }

            // Read before the copy is saved, so the new name is only checked against plans already
            // in the target folder.
            IList<ProjectPlan> existingProjectPlans = ProjectPlanDataManager.GetProjectPlansInFolder(_targetProjectId, _targetFolderId, false, null);

            // 1. Save the P.P.(clone) and method return the P.P.(clone) with the Id from the DB
            ProjectPlan projectPlanCopy = _projectPlan.GetTransientCopy();
            projectPlanCopy.Project = _projectPlan.Project;
            projectPlanCopy.ProjectFolderId = _targetFolderId;
            projectPlanCopy.Owner = _user;

            // Two separate DateTime.Now calls, so LastModified and DateCreated can differ by a few
            // ticks.
            projectPlanCopy.LastModified = System.DateTime.Now;
            projectPlanCopy.DateCreated = System.DateTime.Now;
            // We don't need to lock the source or target project plans since all we're going to do is to
            // fetch their list of children and copy them. Other users may lock the original project plans while 
            //  we're at it.
            projectPlanCopy.Name = Dto.Utils.GenericHelper.GetNextAvailableObjectName(projectPlanCopy.Name, existingProjectPlans);

            // The returned id is written back because each activity copy below references
            // projectPlanCopy and must carry the new plan id when batch-inserted.
            int projectPlanCopyId = ProjectPlanDataManager.SaveProjectPlan(projectPlanCopy);

            projectPlanCopy.Id = projectPlanCopyId;

            // 2. Save the activities (=clones) referencing the plan's id
            IList<ProjectPlanActivity> planActivities = ProjectPlanDataManager.GetProjectPlanActivities(_projectPlan.Id);
            List<ProjectPlanActivity> planActivitiesCopies = new List<ProjectPlanActivity>();

            foreach (var activity in planActivities)
            {
                // Copies are re-pointed at the new plan, so the source plan's activities are never
                // modified.
                ProjectPlanActivity planActivityCopy = activity.GetTransientCopy();
                planActivityCopy.ProjectPlan = projectPlanCopy;

                planActivitiesCopies.Add(planActivityCopy);
            }

                // 2b. batch-insert the activities
            ProjectPlanDataManager.SaveProjectPlanActivities(projectPlanCopy, planActivitiesCopies);

            // 3. Save history entry
            ServerHistoryManager.CreateHistoryEntryForCopiedProjectPlan(_user.Id, projectPlanCopy, _projectPlan);
        }

        /// <summary>
        /// Saves a project plan, checks edit mode before and records history
        /// </summary>
        /// <param name="_projectPlanWithActivities">The project plan with activities</param>
        /// <param name="_finishEditMode">
        /// If true, edit mode is finished for the project plan (handled within same database transaction), 
        /// if false, remains the project plan in edit mode
        /// </param>
        /// <param name="_userId">The id of the user performing the project plan save and edit mode action</param>
        /// <param name="_sessionId">The session id of the user saving the session flag</param>
        /// <returns>The saved project plan</returns>
        private static ProjectPlan SaveProjectPlan(ProjectPlanWithActivities _projectPlanWithActivities, bool _finishEditMode, int _userId, string _sessionId)
        {
            // An Id of 0 marks a plan that has never been saved. Existing plans go through the
            // recycle, edit-mode and history steps below.
            ProjectPlan projectPlan = _projectPlanWithActivities.ProjectPlan;
            ProjectDataManager.CheckExistenceOfProjectFolder(projectPlan.ProjectFolderId);
            
            // Save 
            bool isNew = projectPlan.Id == 0;
            if (!isNew)
            {
                // Check if project plan was deleted
                if (ProjectPlanDataManager.GetProjectPlan(projectPlan.Id).InRecycleBin)
                    throw new ObjectDeletedException("Project Plan " + projectPlan.Id + " has been deleted and cannot be saved");

                // We always require an edit mode to be started first.
                if (_finishEditMode)
                {
                    ProjectPlanLockingManager locker = new ProjectPlanLockingManager();
                    // When finishing, the lock is released here, before the merge below.
                    locker.FinishEditMode(projectPlan.Id, _sessionId, _userId);
                }
                else
                {
                    // Make sure we and only we are in edit mode
                    ProjectPlanLockingManager locker = new ProjectPlanLockingManager();
                    locker.CheckEditMode(projectPlan.Id, _sessionId, _userId);
                }

                projectPlan.LastModified = System.DateTime.Now;

                #region Create History Item
                // Old state is read from the database and compared with the incoming plan before
                // Merge applies the changes.
                ProjectPlan oldProjectPlan = ProjectPlanDataManager.GetProjectPlan(projectPlan.Id);
                IList<ProjectPlanActivity> oldActivities = ProjectPlanDataManager.GetProjectPlanActivities(projectPlan.Id);
                ProjectPlanWithActivities oldProjectPlanWithActivities = new ProjectPlanWithActivities(oldProjectPlan, oldActivities);

                HistoryEntry historyEntry;
                historyEntry = ServerHistoryManager.CreateHistoryEntryForModifiedProjectPlan(_userId, 0, _projectPlanWithActivities, oldProjectPlanWithActivities, false);

                // A null entry produces no notification.
                if (historyEntry != null)
                    ServerNotificationManager.NotifyProjectPlanChangedProperties(oldProjectPlanWithActivities, _projectPlanWithActivities, historyEntry, _userId);
                #endregion
            }
            else
            {
                User user = UserDataManager.GetUserInfo(_userId, false);
                projectPlan.Owner = user;
                projectPlan.DateCreated = projectPlan.LastModified = System.DateTime.Now;
            }

            // Save the changes to the project plan
            projectPlan = NHibernateHelper.GetCurrentSession().Merge(projectPlan);

            #region Create History Item
            if (isNew)
            {
                ServerHistoryManager.CreateHistoryEntryForCreatedProjectPlan(_userId, projectPlan);

                ServerNotificationManager.NotifyProjectPlanCreated(projectPlan, _userId);

                // Needs the Id assigned by Merge, which is why a new plan enters edit mode only
                // after it has been saved.
                if (!_finishEditMode)
                {
                    // Acquire update lock (do not block anybody else from updating it)
                    ProjectPlanLockingManager locker = new ProjectPlanLockingManager();
                    locker.StartEditMode(projectPlan.Id, _sessionId, _userId);
                }
            }
            #endregion

            return projectPlan;
        }


        /// <summary>
        /// Gets the analyses of the specified projects project plans
        /// </summary>
        /// <param name="_projectIds"></param>
        /// <returns></returns>
        public static IList<ProjectPlanAnalysis> GetProjectPlanAnalyses(IList<int> _projectIds)
        {
            List<ProjectPlanAnalysis> analyses = new List<ProjectPlanAnalysis>();

            List<ProjectPlan> plans = ProjectPlanDataManager.GetProjectPlansInProjects(_projectIds.ToArray(), new[] { ProjectPlanStatus.ACTIVE }).ToList();
            // Names are sorted case-insensitively. Together with the outer loop over _projectIds,
            // the output follows the caller's project order and then plan name. For example, ids
            // [7, 3] list all of project 7's plans first. A duplicated project id yields
            // duplicated analyses.
            plans.Sort((ProjectPlan p1, ProjectPlan p2) => { return string.Compare(p1.Name, p2.Name, true); });
            // A single timestamp is shared, so every analysis in one call is computed against the
            // same moment.
            DateTime now = DateTime.Now;
            foreach (int projectId in _projectIds)
                foreach (ProjectPlan plan in plans)
                    if (plan.Project.Id == projectId)
                    {
                        IList<ProjectPlanActivity> actives = ProjectPlanDataManager.GetProjectPlanActivities(plan.Id);
                        ProjectPlanWithActivities pwa = new ProjectPlanWithActivities(plan, actives);
                        IProjectPlanAnalysisCollector collector = new DefaultProjectPlanAnalysisCollector();
                        ProjectPlanAnalysis analysis = collector.CollectProjectPlanAnalysis(pwa, now);
                        analyses.Add(analysis);
                    }

            return analyses;
        }
   }
}
