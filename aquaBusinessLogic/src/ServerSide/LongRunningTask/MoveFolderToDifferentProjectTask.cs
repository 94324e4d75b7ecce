/*
 * Execute works in phases, each inside its own ReadWriteSessionScope. First it registers both
 * folders with LongRunningTaskDeleteFolderBlocker under the task Guid. It then copies the tree,
 * folder descriptions and subtemplates in one committed transaction and moves objects folder by
 * folder through IServerBaseObjectManager. Finally it logs the operation and deletes the source
 * folder. Progress counts processed folders against the size of the source-to-copy folder map. The
 * abort, failure and delete paths all release the blocker entries for the Guid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using aqua.CrossProject;
using aqua.DataAccess;
using aqua.DI;
using aqua.LongRunningTask;
using aqua.DataAccess.Caching;
using aqua.DataAccess.NHibernateSupport;
using aqua.Dto;
using aqua.Dto.Log;
using aqua.BusinessLogic.ServerSide.Objects;
using aqua.BusinessLogic.ServerSide.Util;
using log4net;
using Microsoft.Extensions.DependencyInjection;

namespace aqua.BusinessLogic.ServerSide.LongRunningTask
{
    /// <summary>
    /// Moves a folder subtree into another project. It copies the folder structure under the
    /// destination folder, moves each folder's objects into its copy, then deletes the source
    /// folder. Both source and destination folders stay blocked until the source folder is deleted.
    /// </summary>
    public class MoveFolderToDifferentProjectTask : LongRunningTask
    {
        private static readonly ILog _Log = LogManager.GetLogger(typeof(MoveFolderToDifferentProjectTask));

        private readonly IBaseObjectDataManager _baseObjectDataManager;
        private readonly IServerBaseObjectManager _serverBaseObjectManager;

        /// <summary>
        /// This constructor takes the managers directly. The id-based constructor resolves them
        /// from ServiceLocator and chains here.
        /// </summary>
        public MoveFolderToDifferentProjectTask(IBaseObjectDataManager baseObjectDataManager, IServerBaseObjectManager serverBaseObjectManager)
        {
            _baseObjectDataManager = baseObjectDataManager;
            _serverBaseObjectManager = serverBaseObjectManager;
        }

        /// <summary>
        /// _CustomerId is passed only to CopyTreeStructure. The source folder deletion uses the
        /// customer id of the cached source project instead.
        /// </summary>
        private int _CustomerId;
        
        private int _InitiatorUserId;

        private int _SrcProjectId;
        
        private int _SrcFolderId;
        
        private int _DstProjectId;

        private int _DstFolderId;

        private IList<int> _LockedObjectIds;
        
        /// <summary>
        /// The parameters are copied into the underscore-prefixed fields that Execute reads, and
        /// _LockedObjectIds starts as an empty list.
        /// </summary>
        public MoveFolderToDifferentProjectTask(int _customerId, int _srcProjectId, int _srcFolderId, int _dstProjectId, int _dstFolderId, 
            int _initiatorUserId)
            : this(ServiceLocator.ServiceProvider.GetRequiredService<IBaseObjectDataManager>(),
                   ServiceLocator.ServiceProvider.GetRequiredService<IServerBaseObjectManager>())
        {
            _CustomerId = _customerId;
            _SrcProjectId = _srcProjectId;
            _SrcFolderId = _srcFolderId;
            _DstProjectId = _dstProjectId;
            _DstFolderId = _dstFolderId;
            _InitiatorUserId = _initiatorUserId;
            _LockedObjectIds = new List<int>();
        }

        public override aqua.LongRunningTask.LongRunningTaskType TaskType
        {
            get { return LongRunningTaskType.MoveFolderToDifferentProject; }
        }
        
        public override void Execute()
        {
            _Log.DebugFormat("{0}: Going to move folder {1} in project {2} into folder {3} in project {4}", Guid, _SrcFolderId, _SrcProjectId, _DstFolderId, _DstProjectId);

            // Both counters start at 0, so the first progress report reads 0 of 0 until the tree
            // copy reveals the folder count.
            int tasksCompleted = default(int);
            int tasksTotal = default(int);

            // I have to have a progress message in such case
            GetTaskInfo().UpdateProgress(_TasksCompleted: tasksCompleted,
                                        _TasksTotal: tasksTotal,
                                        _TasksFailed: 0,
                                        LongRunningTaskMessageId.Progress__Copying_F);

            try
            {
                // If either registration throws, the catch block marks the task Failed and calls
                // RemoveFolder, so a source folder registered before a failing destination is
                // released too.
                LongRunningTaskDeleteFolderBlocker.Instance.AddFolder(_SrcProjectId, _SrcFolderId, Guid);
                LongRunningTaskDeleteFolderBlocker.Instance.AddFolder(_DstProjectId, _DstFolderId, Guid);

                IDictionary<int, int> convertedSubTreeFoldersMap;
                aqua.CrossProject.ConversionConfiguration conversionConfiguration;
                bool isSrcFolderDeleted;

                using (var ss = new ReadWriteSessionScope())
                {
                    // The map keys are source folder ids, including _SrcFolderId itself, and the
                    // values are the ids of their copies. Later lines index it with _SrcFolderId
                    // to reach the copied root.
                    convertedSubTreeFoldersMap = ProjectDataManager.CopyTreeStructure(_CustomerId, _SrcProjectId, _SrcFolderId, _DstProjectId, _DstFolderId, isCopyingBetweenProjects: true);

                    // How many subfolders don't matter, as assigning into folders is not recursive
                    tasksTotal = convertedSubTreeFoldersMap.Count;

                    // I have to have a progress message in such case
                    GetTaskInfo().UpdateProgress(_TasksCompleted: tasksCompleted,
                                                _TasksTotal: tasksTotal,
                                                _TasksFailed: 0,
                                                LongRunningTaskMessageId.Progress__Copying_F);

                    // Descriptions and subtemplates are keyed by the same folder map, and they run
                    // in the same transaction as the tree copy, so one commit covers all three.
                    ServerItemDescriptionManager.CopyProjectFolderDescriptionsFromProject(_DstProjectId, _SrcProjectId, convertedSubTreeFoldersMap);
                    ServerProjectManager.CopyProjectFolderSubTemplatesFromProject(_DstProjectId, _SrcProjectId, convertedSubTreeFoldersMap);

                    ss.Commit();
                }

                _Log.DebugFormat("{0}: Tree structure copied. Copy of source folder is {1}", Guid, convertedSubTreeFoldersMap[_SrcFolderId]);

                conversionConfiguration = new ConversionConfiguration();

                foreach (var subTreeFolderId in convertedSubTreeFoldersMap.Keys)
                {
                    // Abort is checked before each folder. With three folders and an abort before
                    // the third, the task ends Aborted at 2 of 3. The copied tree and objects
                    // already moved remain where they are.
                    if (IsAbortRequested())
                    {
                        LongRunningTaskDeleteFolderBlocker.Instance.RemoveFolder(Guid);
                        _Log.DebugFormat("{0}: Aborting as abort has been requested", Guid);
                        GetTaskInfo().SetFinalStatus(LongRunningTaskStatus.Aborted, tasksCompleted, tasksTotal, tasksCompleted);
                        // Rollback (nothing to do) and return.
                        return;
                    }

                    int convertedSubTreeFolderId = convertedSubTreeFoldersMap[subTreeFolderId];
                    _Log.DebugFormat("{0}: Going to move contents of folder {1} to folder {2}", Guid, subTreeFolderId, convertedSubTreeFolderId);

                    List<int> unconvertedOriginalFolderObjectsIds;
                    using (new ReadWriteSessionScope())
                    {
                        // Ids are read in a scope that is never committed, and they are sorted
                        // ascending so objects are moved in id order.
                        unconvertedOriginalFolderObjectsIds = _baseObjectDataManager.GetBaseObjectIdsForFolder(_SrcProjectId, subTreeFolderId,
                                            ObjectTypeHelper.AllVisibleObjectTypes).OrderBy(id => id).ToList();
                    }

                    // The single conversionConfiguration instance is reused for every folder in
                    // the loop rather than rebuilt per folder.
                    _serverBaseObjectManager.MoveBaseObjects(unconvertedOriginalFolderObjectsIds,
                        _SrcProjectId, null, _DstProjectId, convertedSubTreeFolderId, null /*To the folder's end */, _InitiatorUserId,
                        true, conversionConfiguration);

                    // One folder's contents count as one completed task, regardless of how many
                    // objects it held.
                    ++tasksCompleted;
                    GetTaskInfo().UpdateProgress(_TasksCompleted: tasksCompleted,
                                                 _TasksTotal: tasksTotal,
                                                 _TasksFailed: 0,
                                                 LongRunningTaskMessageId.Progress__Copying_F);

                    _Log.DebugFormat("{0}: Movd contents of folder {1} to folder {2}", Guid, subTreeFolderId, convertedSubTreeFolderId);
                }

                using (var ss = new ReadWriteSessionScope())
                {
                    // Each log name is the project name followed by the flattened folder path.
                    // dstProject is the copy of the source folder, not the folder at _DstFolderId.
                    var srcProject = ProjectDataManager.GetProjectFolder(_SrcFolderId);
                    var srcSrcProject = ProjectCache.Instance.GetProjectById(srcProject.ProjectId);
                    var srcName = srcSrcProject.Name +
                                  ServiceLocator.ServiceProvider.GetRequiredService<aqua.Services.FolderTree.IFolderTreeService>()
                                      .GetFolderPathFlatten(srcProject.ProjectId, srcProject.Id);

                    var dstProject = ProjectDataManager.GetProjectFolder(convertedSubTreeFoldersMap[_SrcFolderId]);
                    var dstSrcProject = ProjectCache.Instance.GetProjectById(dstProject.ProjectId);
                    var dstName = dstSrcProject.Name +
                                  ServiceLocator.ServiceProvider.GetRequiredService<aqua.Services.FolderTree.IFolderTreeService>()
                                      .GetFolderPathFlatten(dstProject.ProjectId, dstProject.Id);


                    // The log entry is recorded under the destination project's customer and
                    // project ids.
                    ServerOperationLogManager.SaveOperationLog(
                        OperationLog.PrepareLogAdminProjectFolderMove(new ServerOperationLogManager.StaticOperationLogUserResolver(_InitiatorUserId),
                            dstSrcProject.CustomerId, dstSrcProject.Id, dstProject.Id, dstName, srcName));

                    // The task releases its own registration before deleting the source folder,
                    // which refuses any blocked folder.
                    LongRunningTaskDeleteFolderBlocker.Instance.RemoveFolder(Guid);
                    // A false result, which leads to CompletedWithIssues with the warning that the
                    // source folder still has elements, is still committed along with the
                    // operation log.
                    isSrcFolderDeleted = ServerProjectManager.DeleteProjectFolder(_SrcFolderId, srcSrcProject.CustomerId, null, true);

                    ss.Commit();
                }                

                if (isSrcFolderDeleted)
                {
                    // One main task, no sub tasks
                    GetTaskInfo().SetFinalStatus(LongRunningTaskStatus.Succeeded, tasksCompleted, tasksTotal, _TasksFailed: default(int), LongRunningTaskMessageId.Progress__Copying_F);
                    _Log.DebugFormat("{0}: Successfully moved folder {1} from project {2} into folder {3} in project {4}", Guid, _SrcFolderId, _SrcProjectId, _DstFolderId, _DstProjectId);
                }
                else
                {
                    // One main task, no sub tasks
                    GetTaskInfo().SetFinalStatus(LongRunningTaskStatus.CompletedWithIssues, tasksCompleted, tasksTotal, _TasksFailed: default(int), LongRunningTaskMessageId.Warning__SourceFolderStillHasElements_T);
                    _Log.DebugFormat("{0}: Successfully moved folder {1} from project {2} into folder {3} in project {4} but the source folder still contains items and has not been deleted", Guid, _SrcFolderId, _SrcProjectId, _DstFolderId, _DstProjectId);
                }
            }
            catch (Exception ex)
            {
                // One main task, no sub tasks
                GetTaskInfo().SetFinalStatus(LongRunningTaskStatus.Failed,
                                            tasksCompleted: tasksCompleted,
                                            tasksTotal: tasksTotal,
                                            _TasksFailed: tasksCompleted,
                                            LongRunningTaskMessageId.Failure__Moved_F_of_T,
                                            ex);

                string message = String.Format("{0}: Failed to move folder {1} from project {2} into folder {3} in project {4}", Guid, _SrcFolderId, _SrcProjectId, _DstFolderId, _DstProjectId);
                _Log.Error(message, ex);
                // Releasing here covers failures at any stage, including those raised after the
                // release that precedes the delete.
                LongRunningTaskDeleteFolderBlocker.Instance.RemoveFolder(Guid);
            }
        }

    }
}
