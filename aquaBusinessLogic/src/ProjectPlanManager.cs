/*
 * Serves project-plan reads, saves, edit-mode locking and batch delete, move and copy to remote
 * callers. Each public method first resolves the caller's rights through ServerRightsManager and
 * checks one permission, then opens a read-only or read-write session scope and hands the work to
 * ProjectPlanDataManager, ServerProjectPlanManager or ProjectPlanLockingManager. Write scopes call
 * Commit only as their last step, after every change and check has passed. The batch methods walk
 * a list of plan ids, sort problem plans into lists, act on the rest inside one shared scope, and
 * then either commit or throw ProjectPlanBatchOperationException, depending on the batch option.
 */
using System;
using System.Collections.Generic;
using aqua.BusinessLogic.ServerSide;
using aqua.BusinessLogic.ServerSide.Objects;
using aqua.DataAccess;
using aqua.Dto;
using aqua.Dto.History;
using aqua.Dto.ProjectPlan;
using aqua.Dto.ProjectPlan.Analysis.Collector;
using aqua.Dto.ProjectPlan.Analysis.Evaluator;
using aqua.Dto.RightsManagement;
using aqua.DataAccess.NHibernateSupport;
using aqua.Exceptions;
using aqua.Interfaces;
using aqua.Remoting;
using log4net;

namespace aqua.BusinessLogic
{
    /// <summary>
    /// The SoapUrl names the remoting endpoint. Deriving from MarshalByRefObject lets clients hold
    /// a proxy, so these calls run in the server process.
    /// </summary>
    [ExposeRemoting( SoapUrl = "ProjectPlanManager.soap" )]
    public class ProjectPlanManager : MarshalByRefObject, IProjectPlanManager
    {
        /// <summary>
        /// Static, so all instances share one logger. Only GetProjectPlansForCalculations writes to
        /// it.
        /// </summary>
        private static readonly
            ILog _log = LogManager.GetLogger(typeof(ProjectPlanManager));

        public IList<ProjectPlan> GetProjectPlansInFolder(
            int _projectId, int _projectFolderId, bool _recursive )
        {

            // Rights are resolved by project id. Viewing content is the only permission this
            // listing requires.
            PermissionCheckResult permissionCheckResult =
                ServerRightsManager.
                    GetUserRightsInProject( _projectId ).
                    AllowPPViewContent();

            // Any result other than AllowAccess falls through to the throw below, and the
            // exception carries that result.
            if ( permissionCheckResult == PermissionCheckResult.AllowAccess )
            {
                using ( new ReadOnlySessionScope() )
                {
                    // The recursive flag is passed straight through to the data manager. The last
                    // argument is always null here.
                    return ProjectPlanDataManager.
                        GetProjectPlansInFolder(
                        _projectId, _projectFolderId, _recursive, null);
                }
            }
            throw new
                PermissionException( permissionCheckResult );
        }

        public int GetProjectPlansCountInFolder(
            int _projectId, int _projectFolderId, bool _recursive )
        {

            // Uses the same view check as the list method, but denial is handled differently
            // below.
            PermissionCheckResult permissionCheckResult =
               ServerRightsManager.
                   GetUserRightsInProject(_projectId).
                   AllowPPViewContent();

            if ( permissionCheckResult == PermissionCheckResult.AllowAccess )
            {
                using ( new ReadOnlySessionScope() )
                {
                    return
                        ProjectPlanDataManager.
                            GetProjectPlansCountInFolder(
                                _projectId, _projectFolderId, _recursive );
                }
            }
            else
            {
                // Here denial returns -1 instead of throwing, so callers must treat -1 as "no
                // access", not as a count.
                return -1;
            }
        }

        public ProjectPlan GetProjectPlan( int _projectPlanId, bool _startEditMode )
        {
            // The project is found from the plan id. The same rights object later supplies the
            // session and user ids for locking.
            UserRightsInProject userRights =
                ServerRightsManager.
                    GetUserRightsInProjectByProjectPlan(_projectPlanId);

            PermissionCheckResult permissionCheckResult =
                userRights.
                    AllowPPViewContent();


            if ( permissionCheckResult == PermissionCheckResult.AllowAccess )
            {
                // The edit lock is taken and committed in its own write scope before the plan is
                // read. The read then runs in a separate read-only scope.
                if ( _startEditMode )
                {
                    using ( ReadWriteSessionScope scope = new ReadWriteSessionScope() )
                    {
                        // The lock is keyed by both the caller's session id and user id.
                        new ProjectPlanLockingManager()
                            .StartEditMode( _projectPlanId, userRights.SessionId, userRights.UserId );
                        scope.Commit();
                    }
                }

                using ( new ReadOnlySessionScope() )
                {
                    ProjectPlan result = ProjectPlanDataManager.GetProjectPlan(_projectPlanId);
    
                    // A plan in the recycle bin counts as deleted. It raises
                    // ObjectDeletedException instead of being returned.
                    if( result.InRecycleBin)
                    {
                        throw new ObjectDeletedException("Project plan is deleted and can not be loaded.");
                    }
                    return result;
                }
            }
            throw new
                PermissionException(permissionCheckResult);
        }

        public IList<ProjectPlanActivity> GetProjectPlanActivities(int _projectPlanId)
        {
            // Rights are resolved through the plan's project. Only view permission is needed to
            // read the activities.
            PermissionCheckResult permissionCheckResult =
                ServerRightsManager.
                    GetUserRightsInProjectByProjectPlan(_projectPlanId).
                    AllowPPViewContent();

            if (permissionCheckResult == PermissionCheckResult.AllowAccess)
            {
                using (new ReadOnlySessionScope())
                {
                    return ProjectPlanDataManager.GetProjectPlanActivities(_projectPlanId);
                }
            }
            throw new
                PermissionException(permissionCheckResult);
        }

        public int SaveProjectPlanWithActivities(
            ProjectPlanWithActivities _projectPlanWithActivities,
            bool _finishEditMode )
        {
            // Rights come from the project on the DTO's own plan, so ProjectPlan.Project must be
            // set on the incoming object.
            UserRightsInProject userRights =
                ServerRightsManager.GetUserRightsInProject(
                    _projectPlanWithActivities.ProjectPlan.Project.Id);


            // Saving needs create/edit/delete permission, not just view.
            PermissionCheckResult permissionCheckResult =
                userRights.
                    AllowPPCreateEditDelete();

            if ( permissionCheckResult == PermissionCheckResult.AllowAccess )
            {
                using ( ReadWriteSessionScope scope = new ReadWriteSessionScope() )
                {
                    // The plan and its activities are saved in one write scope. The
                    // finish-edit-mode flag, user id and session id are forwarded so edit mode can
                    // be ended as part of the same save.
                    ProjectPlan projectPlan =
                        ServerProjectPlanManager.
                            SaveProjectPlanWithActivitiesReacquire(
                                _projectPlanWithActivities,
                                _finishEditMode,
                                userRights.UserId,
                                userRights.SessionId );
                    scope.Commit();
                    // The id is taken from the plan that the save call returned, after Commit has
                    // run.
                    return projectPlan.Id;
                }
            }
            throw new
                PermissionException( permissionCheckResult );
        }

        public void CancelEditModeProjectPlan( int _projectPlanId )
        {
            UserRightsInProject userRights =
                ServerRightsManager.
                    GetUserRightsInProjectByProjectPlan(_projectPlanId);

            // Cancelling edit mode needs create/edit/delete permission, the same as saving.
            PermissionCheckResult permissionCheckResult =
                userRights.
                    AllowPPCreateEditDelete();

            if ( permissionCheckResult == PermissionCheckResult.AllowAccess )
            {
                using ( ReadWriteSessionScope scope = new ReadWriteSessionScope() )
                {
                    // The lock is released for the matching session and user inside a write scope,
                    // and that scope is committed right away.
                    new ProjectPlanLockingManager()
                        .CancelEditMode( _projectPlanId, userRights.SessionId, userRights.UserId );
                    scope.Commit();
                }
            }
            else
            {
                throw new PermissionException( permissionCheckResult );
            }
        }

        public void DeleteProjectPlans(
            IList<int> _projectPlansToBeDeleted, ProjectPlanBatchOperationOptions _batchOptions)
        {
            // Only the two proceed/abort options are accepted. Any other value, such as
            // ProceedIgnoreLockedPlans, fails with ArgumentException before any work starts.
            if (_batchOptions != ProjectPlanBatchOperationOptions.AbortIfProblemOccurs &&
                _batchOptions != ProjectPlanBatchOperationOptions.ProceedIfProblemOccurs)
            {
                throw new ArgumentException(
                    "Batch operation option: " + _batchOptions + " is not supported");
            }

            // Rights are taken at customer level, so permission can be checked against each plan's
            // own project inside the loop.
            UserRightsInCustomer userRights = ServerRightsManager.GetUserRightsInCustomer();
            List<int> deletedPlansIds = new List<int>();
            List<ProjectPlanWithUser> lockedPlans = new List<ProjectPlanWithUser>();
            List<ProjectPlan> plansWithInsufficientPermissions = new List<ProjectPlan>();
            List<ProjectPlan> plansInRecycleBin = new List<ProjectPlan>();

            // An empty id list returns at once, without opening a scope.
            if (_projectPlansToBeDeleted.Count > 0)
            {
                using (ReadWriteSessionScope scope = new ReadWriteSessionScope())
                {
                    foreach (int projectPlanId in _projectPlansToBeDeleted)
                    {
                        ProjectPlan projectPlan;
                        try
                        {
                            projectPlan = ProjectPlanDataManager.GetProjectPlan(projectPlanId);
                        }
                        catch (ObjectNotFoundException)
                        {
                            // Ids with no stored plan are skipped silently and do not appear in
                            // any problem list.
                            continue;
                        }

                        // Checks run in this order: recycle bin, then permission, then lock. Each
                        // plan therefore lands in at most one problem list.
                        if (projectPlan.InRecycleBin)
                        {
                            plansInRecycleBin.Add(projectPlan);
                        }
                        else if (userRights.AllowPPCreateEditDelete(projectPlan.Project.Id) !=
                                 PermissionCheckResult.AllowAccess)
                        {
                            plansWithInsufficientPermissions.Add(projectPlan);
                        }
                        else
                        {
                            // A non-null result means some user holds edit mode on the plan.
                            var projectLock = new ProjectPlanLockingManager()
                                .GetExistingLock(projectPlan.Id);

                            if (projectLock != null)
                            {
                                // The same id listed twice is recorded only once, because the
                                // lookup matches on the lock's plan id.
                                if (lockedPlans.Find(p => p.Plan.Id == projectLock.ProjectPlanId) == null)
                                {
                                    lockedPlans.Add(new ProjectPlanWithUser(
                                                        projectPlan, projectLock.Owner));
                                }
                                // Locked plans are left untouched; only unlocked plans reach
                                // deletion.
                                continue;
                            }
                            else
                            {
                                // Deletion runs inside the shared scope, so it is persisted only
                                // if the Commit below is reached.
                                ServerProjectPlanManager.DeleteProjectPlan(projectPlan);
                                ServerNotificationManager.NotifyProjectPlanDeleted(
                                    projectPlan, userRights.UserId, false );
                                deletedPlansIds.Add(projectPlanId);
                            }
                        }
                    }

                    // With AbortIfProblemOccurs, any problem skips Commit and throws. With
                    // ProceedIfProblemOccurs, the scope is always committed and problems are not
                    // reported. Example: ids 1, 2 and 3, where plan 2 is locked. Abort throws with
                    // plan 2 in the locked list, and the deletes of 1 and 3 are not committed.
                    // Proceed commits the deletes of 1 and 3 and throws nothing.
                    if ((lockedPlans.Count == 0 && plansWithInsufficientPermissions.Count == 0
                         && plansInRecycleBin.Count == 0) ||
                        _batchOptions == ProjectPlanBatchOperationOptions.ProceedIfProblemOccurs)
                    {
                        scope.Commit();
                    }
                    else
                    {
                        // For deletion, the second list holds plans the caller has no right to
                        // delete.
                        throw new ProjectPlanBatchOperationException(
                            "Some project plans cannot be removed",
                            lockedPlans, plansWithInsufficientPermissions, plansInRecycleBin);
                    }
                }
            }
        }

        public IList<ProjectPlanWithActivities> GetProjectPlansForCalculations(int _projectId, bool _fromAllProjects)
        {
            // The view permission is checked against _projectId, whichever value _fromAllProjects
            // has.
            PermissionCheckResult permissionCheckResult =
                ServerRightsManager.
                    GetUserRightsInProject(_projectId).
                    AllowPPViewContent();

            if( permissionCheckResult == PermissionCheckResult.AllowAccess )
            {
                using( new ReadOnlySessionScope() )
                {
                    _log.DebugFormat( "GetProjectPlansForCalculations: going to load plans" );

                    // When _fromAllProjects is true, the project id passed on is null; otherwise
                    // it is _projectId as int?.
                    int? projectIdForPlans = _fromAllProjects ? null : (int?) _projectId;

                    IList<ProjectPlanWithActivities> result = 
                        ServerProjectPlanManager.GetProjectPlansForCalculations( projectIdForPlans );

                    _log.DebugFormat("GetProjectPlansForCalculations: finishing" );

                    return result;
                } //using session
            }
            else
            {
                throw new
                    PermissionException(permissionCheckResult);
            }
        }

        /// <summary>
        /// Returns the user holding edit mode on the activity's plan, or null. Null also comes back
        /// when the activity is not found.
        /// </summary>
        public User CheckActivityIsLocked(int _projectPlanActivityId)
        {
            ServerRightsManager.GetUserRightsInCustomerWithoutProjectPermissions();
            using (new ReadOnlySessionScope())
            {
                ProjectPlanActivity activity =
                    ProjectPlanDataManager.GetActivity(_projectPlanActivityId);
                if (activity == null)
                {
                    return null;
                }
                // IsObjectEditModeFree signals a lock by throwing ProjectPlanLockedException. The
                // locking user is read from that exception, and a normal return means the plan is
                // free.
                try
                {
                    new ProjectPlanLockingManager().
                        IsObjectEditModeFree(activity.ProjectPlan.Id);
                }
                catch(ProjectPlanLockedException ex)
                {
                    return ex.LockingUser;
                }
                return null;
            }
        }

        /**
         * Planning by resource does not allow adding or deleting.
         * Can be used only in the same customer as activity exists.
         */
        public ProjectPlanActivity SaveActivityByResource(
            ProjectPlanActivity _activity)
        {
            // Only customer-level rights are fetched. Access is granted by being the activity's
            // assigned resource, not by project permission.
            UserRightsInCustomer userRights =
                ServerRightsManager.
                    GetUserRightsInCustomerWithoutProjectPermissions();

            // The activity is loaded and validated in a read-only scope first. This same instance
            // is then changed and merged in the later write scope.
            ProjectPlanActivity projectPlanActivity;

            using ( new ReadOnlySessionScope() )
            {
                projectPlanActivity =
                    ProjectPlanDataManager.GetActivity( _activity.Id );

                // A missing activity yields null, not an exception.
                if (projectPlanActivity == null)
                {
                    return null;
                }

                // An activity with no resource is refused, the same as one assigned to someone
                // else.
                if (projectPlanActivity.Resource == null ||
                    projectPlanActivity.Resource.Id != userRights.UserId)
                {
                    throw new PermissionException(PermissionExceptionType.Other);
                }

                // This is an optimistic check. Example: the client loaded version 4 and another
                // save has since made it 5, so the versions differ and
                // ObjectModifiedInBetweenException is thrown.
                if (projectPlanActivity.Version != _activity.Version)
                {
                    throw new ObjectModifiedInBetweenException("Activity has been modified");
                }

                // This throws ProjectPlanLockedException if anyone holds edit mode on the plan,
                // which stops saves while the plan is being edited.
                new ProjectPlanLockingManager().IsObjectEditModeFree(projectPlanActivity.ProjectPlan.Id);
            }

            using ( ReadWriteSessionScope scope = new ReadWriteSessionScope() )
            {
                // The plan and its activities are cloned so the "before" snapshot is not touched
                // by the merge below. The history diff needs the unchanged copy.
                ProjectPlan projectPlan =
                    ProjectPlanDataManager.GetProjectPlan( projectPlanActivity.ProjectPlan.Id )
                        .Clone<ProjectPlan>();

                // The activity clones are attached to the cloned plan, so the snapshot holds
                // together on its own.
                IList<ProjectPlanActivity> activities =
                    ProjectPlanActivity.CloneActivities(
                        ProjectPlanDataManager.GetProjectPlanActivities( projectPlanActivity.ProjectPlan.Id ), projectPlan );

                ProjectPlanWithActivities planBefore = new ProjectPlanWithActivities(projectPlan, activities);

                // now set the corresponding fields
                projectPlanActivity.Notes = _activity.Notes;
                // Only the notes, progress, work performed and reported items are taken from the
                // client. All other fields on _activity are ignored, which keeps resource planning
                // from changing the plan's structure.
                projectPlanActivity.ActualProgress = _activity.ActualProgress;
                projectPlanActivity.WorkPerformed = _activity.WorkPerformed;
                projectPlanActivity.ReportedWorkItems = _activity.ReportedWorkItems;

                // Merge brings the object loaded in the earlier scope into this session. The
                // merged instance replaces the local reference for everything after this line.
                projectPlanActivity = scope.Merge( projectPlanActivity ) as ProjectPlanActivity;

                // Activities are reloaded after the merge, so planAfter shows the updated values.
                // It pairs them with the same cloned plan object as planBefore.
                IList<ProjectPlanActivity> projectPlanActivities =
                    ProjectPlanDataManager.GetProjectPlanActivities( projectPlanActivity.ProjectPlan.Id );

                ProjectPlanWithActivities planAfter = new ProjectPlanWithActivities(projectPlan, projectPlanActivities);

                // The history entry is built by comparing planAfter with planBefore for this user.
                HistoryEntry entry =
                    ServerHistoryManager.CreateHistoryEntryForModifiedProjectPlan(
                        userRights.UserId,
                        0,
                        planAfter,
                        planBefore,
                        false);

                // Subscribers are notified only when a history entry was returned.
                if (entry != null)
                {
                    ServerNotificationManager.
                       NotifyProjectPlanChangedProperties(
                        planBefore, planAfter, entry, userRights.UserId);
                }

                // A lazy-load proxy base object is removed from the session and replaced by a
                // freshly loaded thin base object. The returned activity then carries a loaded
                // object instead of the proxy.
                if( projectPlanActivity.BaseObject != null &&
                    projectPlanActivity.BaseObject is aquaThinBaseObjectLazyLoadProxy)
                {
                    scope.Session.Evict(projectPlanActivity.BaseObject);
                    // and update lazy-load proxy..
                    projectPlanActivity.BaseObject =
                        BaseObjectDataManager.GetThinBaseObject(projectPlanActivity.BaseObject.Id);
                }               

                scope.Commit();
            }

            // This returns the merged instance, which is still usable after the scope is disposed.
            return projectPlanActivity;
        }

        /**
         * Planning by resource does not allow adding or deleting.
         * Can be used only in the same customer as activity exists.
         */
        public ProjectPlanActivity GetActivityByResource(
            int _activityId)
        {
            // No project permission is checked; the only gate is that the caller is the activity's
            // assigned resource.
            UserRightsInCustomer userRights =
                ServerRightsManager.
                    GetUserRightsInCustomerWithoutProjectPermissions();

            using ( new ReadOnlySessionScope() )
            {
                // The activity is loaded more eagerly than with GetActivity, so the returned
                // object carries more loaded data.
                ProjectPlanActivity projectPlanActivity =
                    ProjectPlanDataManager.GetActivityMoreEager( _activityId );

                // A null resource or another user's id leads to the PermissionException below.
                if (projectPlanActivity.Resource != null &&
                    projectPlanActivity.Resource.Id == userRights.UserId)
                {
                    return projectPlanActivity;
                }
                else
                {
                    throw new PermissionException(
                        PermissionExceptionType.Other);
                }
            }
        }

        public void MoveProjectPlansInTree(
            IList<int> _projectPlansToBeMoved,
            int _targetProjectFolderId,
            int _targetProjectId,
            ProjectPlanBatchOperationOptions _batchOptions)
        {
            // This applies the same option check as deletion, so ProceedIgnoreLockedPlans is
            // rejected here too.
            if (_batchOptions != ProjectPlanBatchOperationOptions.AbortIfProblemOccurs &&
                _batchOptions != ProjectPlanBatchOperationOptions.ProceedIfProblemOccurs)
            {
                throw new ArgumentException(
                    "Batch operation option: " + _batchOptions + " is not supported");
            }

            UserRightsInProject userRights = null;

            // A folder id of 0 means the target is the project itself, so rights are resolved by
            // project id. Otherwise the folder decides the project, and _targetProjectId is not
            // used for rights.
            if (_targetProjectFolderId == 0)
            {
                userRights =
                    ServerRightsManager.GetUserRightsInProject(_targetProjectId);
            }
            else
            {
                // _targetProjectId is not needed, so we can skip it
                userRights =
                    ServerRightsManager.GetUserRightsInProjectByProjectFolder(_targetProjectFolderId);
            }

            // Permission is checked once, on the target project, before any plan is loaded.
            PermissionCheckResult permissionCheckResult =
                userRights.AllowPPCreateEditDelete();

            if (permissionCheckResult != PermissionCheckResult.AllowAccess)
            {
                throw new
                    PermissionException(permissionCheckResult);
            }

            List<int> movedPlansIds = new List<int>();
            List<ProjectPlanWithUser> lockedPlans = new List<ProjectPlanWithUser>();
            List<ProjectPlan> plansWithDifferentProjectId = new List<ProjectPlan>();
            List<ProjectPlan> plansInRecycleBin = new List<ProjectPlan>();
            
            // Unlike deletion, an empty id list still opens the scope; with no problems recorded,
            // it commits nothing.
            using (ReadWriteSessionScope scope = new ReadWriteSessionScope())
            {
                foreach (int projectPlanId in _projectPlansToBeMoved)
                {
                    ProjectPlan projectPlan;
                    try
                    {
                        projectPlan = ProjectPlanDataManager.GetProjectPlan(projectPlanId);
                    }
                    catch (ObjectNotFoundException)
                    {
                        continue;
                    }
                    if (projectPlan.InRecycleBin)
                    {
                        plansInRecycleBin.Add(projectPlan);

                    }
                    else if (projectPlan.Project.Id != userRights.ProjectId)
                    {
                        plansWithDifferentProjectId.Add(projectPlan);
                    }
                    else
                    {
                        var projectLock = new ProjectPlanLockingManager()
                            .GetExistingLock(projectPlan.Id);

                        if (projectLock != null)
                        {
                            if (lockedPlans.Find(p => p.Plan.Id == projectLock.ProjectPlanId) == null)
                            {
                                lockedPlans.Add(new ProjectPlanWithUser(
                                                    projectPlan, projectLock.Owner));
                            }
                            continue;
                        }
                        else
                        {
                            // The old project and folder ids are captured before the move, so the
                            // notification can report both source and target.
                            int oldProjectId = projectPlan.Project.Id;
                            int oldProjectFolderId = projectPlan.ProjectFolderId;
                            ServerProjectPlanManager.MoveProjectPlanToFolder(
                                projectPlan, _targetProjectFolderId);
                            ServerNotificationManager.NotifyProjectPlanMoved(
                                projectPlan, userRights.UserId,
                                _targetProjectId, _targetProjectFolderId,
                                oldProjectId, oldProjectFolderId );
                            movedPlansIds.Add(projectPlanId);
                        }
                    }
                }

                // The commit rule is the same as for deletion: abort throws if any list is
                // non-empty, and proceed commits regardless.
                if ((lockedPlans.Count == 0 && plansWithDifferentProjectId.Count == 0
                     && plansInRecycleBin.Count == 0) ||
                        _batchOptions == ProjectPlanBatchOperationOptions.ProceedIfProblemOccurs)
                {
                    scope.Commit();
                }
                else 
                {
                    throw new ProjectPlanBatchOperationException(
                        "Some project plans cannot be moved",
                        lockedPlans, plansWithDifferentProjectId, plansInRecycleBin);
                }
            }
        }

        public void CopyProjectPlans(
            IList<int> _projectPlansToBeCopied,
            int _targetProjectFolderId,
            int _targetProjectId,
            ProjectPlanBatchOperationOptions _batchOptions)
        {
            // Unlike move and delete, the batch option is not checked. Every value except the two
            // proceed options behaves like abort at the commit step.
            UserRightsInProject userRights = null;

            if (_targetProjectFolderId == 0)
            {
                userRights =
                    ServerRightsManager.GetUserRightsInProject(_targetProjectId);
            }
            else
            {
                // _targetProjectId is not needed, so we can skip it
                userRights =
                    ServerRightsManager.GetUserRightsInProjectByProjectFolder(_targetProjectFolderId);
            }

            PermissionCheckResult permissionCheckResult =
                userRights.
                    AllowPPCreateEditDelete();

            if (permissionCheckResult != PermissionCheckResult.AllowAccess)
            {
                throw new
                    PermissionException(permissionCheckResult);
            }

            List<int> copiedPlansIds = new List<int>();
            List<ProjectPlanWithUser> lockedPlans = new List<ProjectPlanWithUser>();
            List<ProjectPlan> plansWithDifferentProjectId = new List<ProjectPlan>();
            List<ProjectPlan> plansInRecycleBin = new List<ProjectPlan>();

            using (ReadWriteSessionScope scope = new ReadWriteSessionScope())
            {
                // The copying user is loaded once and passed to every copy.
                User userWhoCopies =
                    UserDataManager.GetUserInfo(userRights.UserId, false);

                foreach (int projectPlanId in _projectPlansToBeCopied)
                {
                    ProjectPlan projectPlan;
                    try
                    {
                        projectPlan = ProjectPlanDataManager.GetProjectPlan(projectPlanId);
                    }
                    catch (ObjectNotFoundException)
                    {
                        continue;
                    }
                    // Plans are classified in the same order as in move: recycle bin, other
                    // project, then lock.
                    if (projectPlan.InRecycleBin)
                    {
                        plansInRecycleBin.Add(projectPlan);
                    }
                    else if (projectPlan.Project.Id != userRights.ProjectId)
                    {
                        plansWithDifferentProjectId.Add(projectPlan);
                    }
                    else
                    {
                        var projectLock = new ProjectPlanLockingManager()
                            .GetExistingLock(projectPlan.Id);

                        if (projectLock != null)
                        {
                            if (lockedPlans.Find(p => p.Plan.Id == projectLock.ProjectPlanId) == null )
                            {
                                lockedPlans.Add(new ProjectPlanWithUser(projectPlan, projectLock.Owner));
                            }

                            // With ProceedIgnoreLockedPlans, a locked plan is still recorded in
                            // lockedPlans but is copied anyway. With other options it is skipped.
                            if(_batchOptions != ProjectPlanBatchOperationOptions.ProceedIgnoreLockedPlans )
                            {
                                continue;
                            }
                        }

                        ServerProjectPlanManager.CopyProjectPlanToFolder(
                            projectPlan, _targetProjectFolderId, _targetProjectId, userWhoCopies );
                        copiedPlansIds.Add(projectPlanId);
                    }
                }

                // Either proceed option commits even when problems were recorded. Example: plan 1
                // is locked and plan 2 belongs to another project. ProceedIgnoreLockedPlans copies
                // plan 1, skips plan 2 and commits. AbortIfProblemOccurs copies nothing that is
                // committed and throws.
                if ((lockedPlans.Count == 0 && plansWithDifferentProjectId.Count == 0 
                    && plansInRecycleBin.Count == 0 ) ||
                    _batchOptions == ProjectPlanBatchOperationOptions.ProceedIfProblemOccurs ||
                    _batchOptions == ProjectPlanBatchOperationOptions.ProceedIgnoreLockedPlans ) 
                {
                    scope.Commit();
                }
                else
                {
                    throw new ProjectPlanBatchOperationException(
                        "Some project plans cannot be copied",
                        lockedPlans, plansWithDifferentProjectId, plansInRecycleBin);
                }
            }
        }

        public IList<ProjectPlanAnalysis> GetProjectPlanAnalyses(
            IList<int> _projectIds)
        {
            // Every project is checked before anything is loaded. The first denied project throws,
            // and an empty list skips checking entirely.
            foreach (int projectId in _projectIds)
            {
                PermissionCheckResult permissionCheckResult =
                    ServerRightsManager.GetUserRightsInProject( projectId).
                        AllowPPViewContent();
                if (permissionCheckResult != PermissionCheckResult.AllowAccess)
                {
                    throw new PermissionException(
                        permissionCheckResult);
                }
            }

            using (new ReadOnlySessionScope())
            {
                // Analyses for all the listed projects are gathered in one read-only scope.
                return ServerProjectPlanManager.GetProjectPlanAnalyses(_projectIds);
            }
        }


        public IList<ProjectPlanAnalysisEvaluated> GetProjectPlanAnalysesEvaluated(
            IList<int> _projectIds)
        {
            // This reuses GetProjectPlanAnalyses, so the same per-project view checks apply here.
            IList<ProjectPlanAnalysis> projectPlanAnalyses = 
                GetProjectPlanAnalyses(_projectIds);
            IProjectPlanAnalysisEvaluator evaluator = 
                new DefaultProjectPlanAnalysisEvaluator();
            IList<ProjectPlanAnalysisEvaluated> result =
                new List<ProjectPlanAnalysisEvaluated>();
            
            // Each analysis is evaluated separately by the default evaluator. The result keeps the
            // input's order and count.
            foreach(ProjectPlanAnalysis projectPlanAnalysis in projectPlanAnalyses)
            {        
                result.Add( 
                    evaluator.EvaluateProjectPlanAnalysis(
                        projectPlanAnalysis));
            }

            return result;
        }
    }
}
