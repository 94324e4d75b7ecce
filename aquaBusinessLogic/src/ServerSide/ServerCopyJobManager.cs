/*
 * Copies project folder trees and their objects between projects as persistent jobs that are
 * processed in chunks. CreateCopyJob copies the folder structure at once, logs the operation,
 * copies folder descriptions and sub-templates, and saves an Active job that holds the
 * source-to-target folder mapping. A background caller runs ExecuteCopyJobs repeatedly. Each run
 * copies at most chunkSize objects per job and saves its progress into the job's ProcessingState.
 * Once every folder is finished, dependencies, utility script references, requirement hierarchy
 * and test references are rebuilt from the accumulated id mappings, and the job is deleted. Any
 * error marks the job as Failure and stores its progress along with the exception.
 */
using aqua.BusinessLogic.ServerSide.Objects.CopyJob;
using aqua.CrossProject;
using aqua.Dto;
using aqua.DataAccess;
using aqua.DataAccess.Caching;
using aqua.DataAccess.NHibernateSupport;
using aqua.BusinessLogic.ServerSide.Util;
using aqua.Dto.BaseObject;
using aqua.Dto.Requirements;
using aqua.Dto.Tree;
using aqua.Dto.Log;
using log4net;
using NHibernate;

using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate.Criterion;
using aqua.Services.FolderTree;
using Microsoft.Extensions.DependencyInjection;
using aqua.DI;

namespace aqua.BusinessLogic.ServerSide {
    // Used for interactive copy, clipboard copy and export.
    
    internal class ServerCopyJobManager : IServerCopyJobManager {
        /// <summary>
        /// Injected collaborators. The instance methods use them to list folder contents, copy the
        /// objects and adjust utility script references; the static methods do not use them.
        /// </summary>
        private readonly IBaseObjectDataManager _baseObjectDataManager;
        private readonly IServerBaseObjectManager _serverBaseObjectManager;
        private readonly IServerScriptManager _serverScriptManager;

        public ServerCopyJobManager(
            IBaseObjectDataManager baseObjectDataManager, 
            IServerBaseObjectManager serverBaseObjectManager, 
            IServerScriptManager serverScriptManager) 
        {
            _baseObjectDataManager = baseObjectDataManager;
            _serverBaseObjectManager = serverBaseObjectManager;
            _serverScriptManager = serverScriptManager;
        }
        
        private static readonly ILog _Log = LogManager.GetLogger(typeof(ServerCopyJobManager));

        // _srcFolderId == 0 (AQUA_ID_ROOT) means copy of the whole project
        // _dstFolderId == 0 (AQUA_ID_ROOT) means copy to project root
        internal static int CreateCopyJob(int _customerId,
                                          User _initiator,
                                          int _srcProjectId,
                                          int _srcFolderId,
                                          int _dstProjectId,
                                          int _dstFolderId,
                                          bool _createDstFolder) {
            // CreateCopyJob runs in the caller's current session; the new job is only saved
            // through that session, never committed here.
            ISession session = NHibernateHelper.GetCurrentSession();
            var copyJob = new Objects.CopyJob.CopyJob(_initiator, _srcProjectId, _srcFolderId, _dstProjectId, _dstFolderId);
            // FolderMapping maps each source folder id to its newly created target folder id.
            // Every later step, including ExecuteCopyJob, walks this mapping.
            copyJob.FolderMapping = ProjectDataManager.CopyTreeStructure(_customerId,
                                                           _srcProjectId,
                                                           _srcFolderId,
                                                           _dstProjectId,
                                                           _dstFolderId,
                                                           _createDstFolder);

            // Source folder 0 means the whole project, and the operation log entry is written only
            // when a single folder is copied.
            if (_srcFolderId != 0) {
                // Id of the copied root folder; it is loaded below to get the name it received in
                // the target.
                int targetFolderId = copyJob.FolderMapping[_srcFolderId];
                var folderTreeService = ServiceLocator.ServiceProvider.GetRequiredService<IFolderTreeService>();
                string sourceFolderPath = folderTreeService.GetFolderPathFlatten(_srcProjectId, _srcFolderId);
                string sourceProjectPath =
                    ProjectCache.Instance.GetProjectById(_srcProjectId).Name + sourceFolderPath;
                ProjectFolder newFolder = session.Get<ProjectFolder>(targetFolderId);
                // When the destination is the project root, the folder path part is empty and the
                // log path is just ProjectName/NewFolderName.
                string destinationFolderPath = (_dstFolderId == 0) ? "" : folderTreeService.GetFolderPathFlatten(_dstProjectId, _dstFolderId);
                Project destinationProject = ProjectCache.Instance.GetProjectById(_dstProjectId);
                string destinationProjectPath =  destinationProject.Name + destinationFolderPath + "/" + newFolder.Name;

                OperationLog copyFolderLog = OperationLog.PrepareLogAdminProjectFolderCopy(new ServerOperationLogManager.StaticOperationLogUserResolver(_initiator.Id),
                    destinationProject.CustomerId,
                    destinationProject.Id, 
                    targetFolderId, 
                    destinationProjectPath,
                    sourceProjectPath);
                // The log records the destination project's customer and id, together with both
                // the source and target paths.
                ServerOperationLogManager.SaveOperationLog(copyFolderLog);
                
            }

            // Descriptions and sub-templates are copied right away for every mapped folder; only
            // the objects inside the folders are deferred to the job.
            ServerItemDescriptionManager.CopyProjectFolderDescriptionsFromProject(_dstProjectId, _srcProjectId, copyJob.FolderMapping);
            ServerProjectManager.CopyProjectFolderSubTemplatesFromProject(_dstProjectId, _srcProjectId, copyJob.FolderMapping);
            // The job's Id is returned only after SaveOrUpdate, so the caller receives the id of
            // the saved job.
            session.SaveOrUpdate(copyJob);
            return copyJob.Id;
        }

        /// <summary>
        /// Entry point for the periodic runner. chunkSize applies separately to each job, so one
        /// call can copy up to chunkSize objects for every active job.
        /// </summary>
        public void ExecuteCopyJobs(int chunkSize) {
            IList<Objects.CopyJob.CopyJob> jobs;
            using (var scope = new ReadOnlySessionScope()) {
                // Only Active jobs are loaded. Failed jobs are never retried here, and finished
                // jobs no longer exist because they are deleted.
                jobs = scope.Session.CreateCriteria(typeof(Objects.CopyJob.CopyJob))
                       .Add(Restrictions.Eq("Status", CopyJobStatus.Active))
                       .List<Objects.CopyJob.CopyJob>();
            }

            if (jobs.Count > 0) {
                _Log.DebugFormat("ExecuteCopyJobs (chunkSize: {0}) Executing {1} copy jobs", chunkSize, jobs.Count);
            }

            foreach (var job in jobs) {
                ExecuteCopyJob(job, chunkSize);
            }
        }

        internal void ExecuteCopyJob(Objects.CopyJob.CopyJob _copyJob, int _chunkSize) {
            // Progress from earlier runs: the source ids already copied and the three id mappings.
            // They start from the job's saved ProcessingState and are reassigned after each copied
            // chunk, so both the save and the failure path store everything done so far.
            var processedItemsList = _copyJob.ProcessingState.GetProcessedItemsList();
            var objectMapping = _copyJob.ProcessingState.GetTargetToSourceObjectMappingDict();
            var requirementParentMapping = _copyJob.ProcessingState.GetTargetReqToSourceParentMappingDict();
            var sourceIdToSourceUtilScriptIdsMapping = _copyJob.ProcessingState.GetSourceIdToSourceUtilScriptIdsMappingDict();

            _Log.DebugFormat("ExecuteCopyJob (chunkSize: {0}) JobId: {1} ProcesedItems: {2}", _chunkSize, _copyJob.Id, processedItemsList.Count);
            try {
                ConversionConfiguration conversion = new ConversionConfiguration();
                // copiedItemsTotal counts objects copied in this call only. batchLimitExceeded
                // decides whether this call finishes the job or saves progress for the next call.
                int copiedItemsTotal = 0;
                bool batchLimitExceeded = false;
                // Folders are processed in FolderMapping order. A folder whose objects are all in
                // processedItemsList yields nothing, so later calls skip quickly past finished
                // folders.
                foreach (KeyValuePair<int, int> pair in _copyJob.FolderMapping) {
                    _Log.DebugFormat("ExecuteCopyJob - processing source folder {0} (target folder {1}). Number of items already copied in this invokation: {2}", pair.Key, pair.Value, copiedItemsTotal);
                    int folderIdSrc = pair.Key;
                    int folderIdTgt = pair.Value;

                    List<int> toBeCopiedObjectsIds;
                    using (new ReadOnlySessionScope()) {
                        // Collects every visible object type in the source folder, then sorts the
                        // ids ascending so that copies are created in source id order.
                        toBeCopiedObjectsIds = _baseObjectDataManager.GetBaseObjectIdsForFolder(_copyJob.SourceProjectId, folderIdSrc, ObjectTypeHelper.AllVisibleObjectTypes).ToList();
                        
                        // NOTE: This is here so that copied reqs get their ids in the same order as the source. Something in requirement copy seems not to work if this is not done. 
                        toBeCopiedObjectsIds.Sort();
                        _Log.DebugFormat("ExecuteCopyJob - number of items in folder {0}: {1}", pair.Key, toBeCopiedObjectsIds.Count);

                        // Exclude items that were already processed
                        toBeCopiedObjectsIds = new List<int>(toBeCopiedObjectsIds.Except(processedItemsList));
                        _Log.DebugFormat("ExecuteCopyJob - number of items in folder {0} after removing processed: {1}", pair.Key, toBeCopiedObjectsIds.Count);

                        // _chunkSize is relevant for the background pacification only
                        if ((copiedItemsTotal + toBeCopiedObjectsIds.Count) > _chunkSize) {
                            batchLimitExceeded = true;
                            // If the chunk is already exactly full when a folder is reached,
                            // Take(0) leaves nothing. The break below is then not reached, and the
                            // remaining folders are only scanned.
                            toBeCopiedObjectsIds = toBeCopiedObjectsIds.Take(_chunkSize - copiedItemsTotal).ToList();
                        }
                        _Log.DebugFormat("ExecuteCopyJob - number of items in folder {0} after limiting by chunk size: {1}", pair.Key, toBeCopiedObjectsIds.Count);
                    }

                    // We create base objects and have to store the mapping of new ids to existing ids ...
                    // But also we have to create requirements in the correct order, and also store the mapping of new ids to existing ids.
                    
                    if (toBeCopiedObjectsIds.Count > 0) {
                        IDictionary<int, int> objectMappingForChunk;
                        IDictionary<int, int> reqParentMappingForChunk;
                        IDictionary<int, IList<int>> sourceIdToSourceUtilScriptIdsMappingForChunk;
                        // Copies the chunk into the target folder with tags preserved and returns
                        // three per-chunk mappings. These mappings are merged into the job totals
                        // below so the final rebuild steps can cover every chunk.
                        _serverBaseObjectManager.CopyObjects(toBeCopiedObjectsIds,
                                                             null,                             
                                                             _copyJob.SourceProjectId,
                                                             null,                             
                                                             folderIdTgt,                             
                                                             _copyJob.TargetProjectId,
                                                             CopyOptions.PreserveTagsReference,
                                                             conversion,
                                                             _copyJob.Initiator,
                                                             false,
                                                             false,
                                                             out objectMappingForChunk,
                                                             out reqParentMappingForChunk,
                                                             out sourceIdToSourceUtilScriptIdsMappingForChunk);
                        _Log.DebugFormat("ExecuteCopyJob - folder {0} copied ({1} objects).", pair.Key, toBeCopiedObjectsIds.Count);

                        // Update processed items record
                        copiedItemsTotal += toBeCopiedObjectsIds.Count;
                        // The totals are rebuilt as new collections. Union followed by
                        // ToDictionary keeps one entry per key-value pair, so the same key
                        // arriving with a different value would make ToDictionary throw.
                        processedItemsList = processedItemsList.Union(toBeCopiedObjectsIds).ToList();
                        objectMapping = objectMapping.Union(objectMappingForChunk).ToDictionary(entry => entry.Key, entry => entry.Value);
                        requirementParentMapping = requirementParentMapping.Union(reqParentMappingForChunk).ToDictionary(entry => entry.Key, entry => entry.Value);
                        sourceIdToSourceUtilScriptIdsMapping = sourceIdToSourceUtilScriptIdsMapping.Union(sourceIdToSourceUtilScriptIdsMappingForChunk).ToDictionary(entry => entry.Key, entry => entry.Value);

                        // The break comes only after the chunk's mappings are merged, so the
                        // progress saved below includes the objects just copied.
                        if (batchLimitExceeded) {
                            break;
                        }
                    }
                }

                _Log.DebugFormat("ExecuteCopyJob - loop over folders finished. batchLimitExceeded: {0}", batchLimitExceeded);

                // All folders are done, so the remaining steps run once per job, in order. Each
                // step uses its own read-write scope and commit, so a failure in a later step
                // leaves the earlier steps committed.
                if (!batchLimitExceeded) {

                    // We copied everything we had in 'mapping'. This means we can start recreating other structures:
                    // dependencies, requirements hierarchy and utility script refences.
                    // These structures are created based on 'mapping'.

                    _Log.DebugFormat("ExecuteCopyJob - going to copy dependencies...", processedItemsList.Count);

                    // The keys of objectMapping are every id copied over the whole job, collected
                    // across all calls.
                    var originalIds_ForTheWholeJob = new List<int>(objectMapping.Keys);

                    using (var scope = new ReadWriteSessionScope()) {

                        // Each loaded object is filed in the map under objectMapping's value for
                        // its id. The dependency rebuild therefore sees every original object
                        // keyed by the id it maps to.
                        var allOriginalSrcObjects = BaseObjectDataManager.GetThinBaseObjects(originalIds_ForTheWholeJob);
                        Dictionary<int, aquaThinBaseObject> map = new Dictionary<int, aquaThinBaseObject>();
                        foreach (var o in allOriginalSrcObjects) {
                            map.Add(objectMapping[o.Id], o);
                        }

                        ServerDependencyManager.RecreateDependencies(map);
                        scope.Commit();
                    }

                    _Log.DebugFormat("ExecuteCopyJob - dependencies copied.", processedItemsList.Count);


                    _Log.DebugFormat("ExecuteCopyJob - going to adjust utility script references...", processedItemsList.Count);

                    // Same keying as above, using full base objects together with the accumulated
                    // utility script id mapping.
                    using (var scope = new ReadWriteSessionScope()) {
                        IList<aquaBaseObject> allOriginalSrcObjects = BaseObjectDataManager.GetBaseObjects(originalIds_ForTheWholeJob);
                        Dictionary<int, aquaBaseObject> map = new Dictionary<int, aquaBaseObject>();
                        foreach (var o in allOriginalSrcObjects) {
                            map.Add(objectMapping[o.Id], o);
                        }
                        _serverScriptManager.AdjustReferencesToUtilityScripts(map, sourceIdToSourceUtilScriptIdsMapping, true);
                        scope.Commit();
                    }

                    _Log.DebugFormat("ExecuteCopyJob - utility script references adjusted.", processedItemsList.Count);


                    _Log.DebugFormat("ExecuteCopyJob - going to recreate hierarchy...", processedItemsList.Count);

                    using (var scope = new ReadWriteSessionScope()) {
                        // The empty case is handled without a query. Only objects that load as
                        // requirements take part, and they are keyed like the other maps so that
                        // the hierarchy can be rebuilt from requirementParentMapping.
                        IList<Requirement> reqs = originalIds_ForTheWholeJob.Count == 0 ? new List<Requirement>() : RequirementDataManager.GetRequirementByIds(originalIds_ForTheWholeJob);
                        Dictionary<int, Requirement> map = new Dictionary<int, Requirement>();

                        foreach (var r in reqs) {
                            map.Add(objectMapping[r.Id], r);
                        }

                        ServerRequirementManager.RecreateHierarchy(map, requirementParentMapping);
                        scope.Commit();
                    }

                    _Log.DebugFormat("ExecuteCopyJob - hierarchy recreated.", processedItemsList.Count);

                    _Log.DebugFormat("ExecuteCopyJob - going to adjust nested test case references...", processedItemsList.Count);

                    // Nested test case references in test steps are remapped, using the same map
                    // construction as the earlier steps.
                    using (var scope = new ReadWriteSessionScope()) {
                        IList<aquaBaseObject> allOriginalSrcObjects = BaseObjectDataManager.GetBaseObjects(originalIds_ForTheWholeJob);
                        Dictionary<int, aquaBaseObject> map = new Dictionary<int, aquaBaseObject>();
                        foreach (var o in allOriginalSrcObjects) {
                            map.Add(objectMapping[o.Id], o);
                        }
                        ServerTestCaseManager.AdjustReferencesInTestSteps(map, true);
                        scope.Commit();
                    }

                    _Log.DebugFormat("ExecuteCopyJob - nested test case references adjusted.", processedItemsList.Count);



                    _Log.DebugFormat("ExecuteCopyJob - going to adjust test case references in test scenarios...", processedItemsList.Count);

                    // Test scenario references to test cases are remapped last, again from a
                    // freshly loaded map.
                    using (var scope = new ReadWriteSessionScope()) {
                        IList<aquaBaseObject> allOriginalSrcObjects = BaseObjectDataManager.GetBaseObjects(originalIds_ForTheWholeJob);
                        Dictionary<int, aquaBaseObject> map = new Dictionary<int, aquaBaseObject>();
                        foreach (var o in allOriginalSrcObjects) {
                            map.Add(objectMapping[o.Id], o);
                        }
                        ServerTestScenarioManager.AdjustTestJobReferencesToTestCases(map);
                        scope.Commit();
                    }
                    _Log.DebugFormat("ExecuteCopyJob - test case references in test scenarios adjusted.", processedItemsList.Count);


                    _Log.DebugFormat("ExecuteCopyJob - going to delete job {0} and send notification...", _copyJob.Id);
                    // The job is loaded again by id instead of using _copyJob, because it may have
                    // been deleted while this run was working.
                    using (var scope = new ReadWriteSessionScope()) {
                        ISession session = scope.Session;
                        ICriteria crit = session.CreateCriteria(typeof(Objects.CopyJob.CopyJob));
                        crit.Add(Restrictions.Eq("Id", _copyJob.Id));
                        Objects.CopyJob.CopyJob job = crit.UniqueResult<Objects.CopyJob.CopyJob>();
                        // A missing job ends the run silently. Nothing is deleted, saved or marked
                        // as failed for it.
                        if (job == null) {
                            _Log.DebugFormat("ExecuteCopyJob - Copy has been deleted during its execution. This happens intentionally for interactive copy jobs.");
                            return;
                        }

                        // Deleting the job is what completes it: an Active job that no longer
                        // exists is never loaded again.
                        session.Delete(job);
                        scope.Commit();
                    }

                    _Log.DebugFormat("ExecuteCopyJob - job deleted.");
                } else {
                    _Log.DebugFormat("ExecuteCopyJob - CopyJob will be further processed in next invokation. Number of processed elements: {0}", processedItemsList.Count);
                    // Partial run: the job stays Active and its ProcessingState is replaced with
                    // the merged progress, so the next ExecuteCopyJobs call resumes where this one
                    // stopped.
                    using (var scope = new ReadWriteSessionScope()) {
                        ICriteria crit = scope.Session.CreateCriteria(typeof(Objects.CopyJob.CopyJob));
                        crit.Add(Restrictions.Eq("Id", _copyJob.Id));
                        Objects.CopyJob.CopyJob job = crit.UniqueResult<Objects.CopyJob.CopyJob>();
                        if (job == null) {
                            _Log.DebugFormat("ExecuteCopyJob - Copy has been deleted during its execution. This happens intentionally for interactive copy jobs.");
                            return;
                        }
                        
                        job.ProcessingState = new CopyJobProcessingState(processedItemsList, objectMapping, requirementParentMapping, sourceIdToSourceUtilScriptIdsMapping);
                        scope.SaveOrUpdate(job);
                        scope.Commit();
                    }
                    _Log.DebugFormat("ExecuteCopyJob - CopyJob has been saved.");
                }

            } catch (Exception ex) {
                // Any exception from copying or rebuilding ends up here. Status is set to Failure
                // so the job is not picked up again, and the progress reached so far is stored
                // with the message and stack trace.
                _Log.Error(String.Format("Error ocurred when executing CopyJob Id={0}. Going to mark the job as Failure and send notification...", _copyJob.Id), ex);
                try {
                    using (var scope = new ReadWriteSessionScope()) {
                        ICriteria crit = scope.Session.CreateCriteria(typeof(Objects.CopyJob.CopyJob));
                        crit.Add(Restrictions.Eq("Id", _copyJob.Id));
                        Objects.CopyJob.CopyJob job = crit.UniqueResult<Objects.CopyJob.CopyJob>();
                        if (job == null) {
                            _Log.DebugFormat("ExecuteCopyJob - Copy has been deleted during its execution. This happens intentionally for interactive copy jobs.");
                            return;
                        }
                        
                        job.ProcessingState = new CopyJobProcessingState(processedItemsList, objectMapping, requirementParentMapping, sourceIdToSourceUtilScriptIdsMapping, ex.Message, ex.StackTrace);
                        job.Status = CopyJobStatus.Failure;
                        scope.Commit();
                    }
                    _Log.InfoFormat("Marking CopyJob Id={0} as failure finished.", _copyJob.Id);
                } catch (Exception ex2) {
                    _Log.Error(String.Format("Error ocurred when trying to mark CopyJob Id={0} as failure.", _copyJob.Id), ex2);
                }
            }
        }

        /// <summary>
        /// Plain lookup in the current session; a missing id is passed straight to session.Get.
        /// </summary>
        public static Objects.CopyJob.CopyJob GetCopyJobById(int _copyJobId) {
            ISession session = NHibernateHelper.GetCurrentSession();
            return session.Get<Objects.CopyJob.CopyJob>(_copyJobId);
        }

        /// <summary>
        /// Deletes through the current session without committing. A missing job is only logged,
        /// which lets an interactive copy be cancelled while ExecuteCopyJob is running.
        /// </summary>
        internal static void DeleteCopyJob(int _copyJobId) {
            ISession session = NHibernateHelper.GetCurrentSession();
            Objects.CopyJob.CopyJob job = session.Get<Objects.CopyJob.CopyJob>(_copyJobId);
            if (job != null) {
                session.Delete(job);
                _Log.DebugFormat("Copy job with id {0} deleted.", _copyJobId);
            }
            else {
                _Log.DebugFormat("Should delete copy job with id {0}, but it does not exist.", _copyJobId);
            }
        }
    }

}
