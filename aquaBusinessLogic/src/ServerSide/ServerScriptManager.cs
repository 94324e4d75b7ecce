/*
 * Persists scripts through the current NHibernate session and keeps their side records in step.
 * Save runs folder, lock, history, notification, attachment and dependency bookkeeping around a
 * single Merge. DeleteScript either hard-deletes a script with its history, dependencies and mind
 * maps, or moves it to the recycle bin. GetScriptById reloads a script only when the client's copy
 * is outdated, and AdjustReferencesToUtilityScripts rebuilds ItemUsesScript dependencies after
 * objects are copied. No method here commits; all changes go into the caller's current session.
 */
using aqua.BusinessLogic.ServerSide.Objects;
using aqua.DataAccess;
using aqua.Dto;
using aqua.Dto.Agile;
using aqua.Dto.History;
using aqua.Dto.Log;
using aqua.Dto.ProcessEngine;
using aqua.Dto.Relations;
using aqua.Dto.Tree;
using NHibernate;
using System;
using System.Collections.Generic;

namespace aqua.BusinessLogic.ServerSide
{
    public class ServerScriptManager : IServerScriptManager
    {
        #region fields
        private readonly IBaseObjectDataManager _baseObjectDataManager;
        private readonly IServerAttachmentManager _serverAttachmentManager;
        private readonly Util.IServerRtfScreenShotHelper _serverRtfScreenShotHelper;
        #endregion

        #region ctor
        public ServerScriptManager(IBaseObjectDataManager baseObjectDataManager, IServerAttachmentManager serverAttachmentManager, Util.IServerRtfScreenShotHelper serverRtfScreenShotHelper)
        {
            _baseObjectDataManager = baseObjectDataManager;
            _serverAttachmentManager = serverAttachmentManager;
            _serverRtfScreenShotHelper = serverRtfScreenShotHelper;
        }
        #endregion

        #region public Methods
        /// <summary>
        /// Returns the merged, session-attached instance rather than the object passed in, so
        /// callers must use the return value. The diffing steps run before Merge because Merge
        /// copies the incoming state onto the persistent instance.
        /// </summary>
        public Script Save(Script _script, IList<Dependency> _usedScriptsToAdd, IList<Dependency> _usedScriptsToRemove,
            bool _finishEditMode, UserRightsInProject operationRights)
        {
            try
            {
                ProjectDataManager.CheckExistenceOfProjectFolder(_script.ProjectFolderId);
            }
            catch (Exceptions.FolderNotFoundException)
            {
                // An unknown folder does not stop the save: the script is moved to folder id 0 and
                // saving continues.
                _script.ProjectFolderId = 0;
            }

            User operationUser = UserDataManager.GetUserInfo(operationRights.UserId, false);

            //check if object is new
            bool isNew = (_script.Id == 0);

            //CALL OnSave
            _serverAttachmentManager.SaveScreenShotAttachments(_script.ScreenShots);
            
            _serverRtfScreenShotHelper.RemoveLocalScreenShotIds(_script, _script.ScreenShots);

            _script.OnSave(operationUser);

            if (!isNew)
            {
                //Check for edit mode     
                try
                {
                    if (_finishEditMode)
                    {
                        //Click on save Button so finish editmode after storing
                        new BaseObjectLockingManager().FinishEditMode(_script.Id, operationRights.SessionId, operationRights.UserId);
                    }
                    else
                    {
                        new BaseObjectLockingManager().CheckEditMode(_script.Id, operationRights.SessionId, operationRights.UserId);
                    }
                }
                catch (Exceptions.ObjectLockExpiredException)
                {
                    // start edit mode because editor does not have editmode
                    new BaseObjectLockingManager().StartEditMode(_script.Id, operationRights.SessionId, operationRights.UserId);
                    // If the lock had expired, a new one is taken first so that FinishEditMode
                    // acts on a lock this session holds; without _finishEditMode the new lock
                    // stays open.
                    if (_finishEditMode)
                    {
                        //Click on save Button so finish editmode after storing
                        new BaseObjectLockingManager().FinishEditMode(_script.Id, operationRights.SessionId, operationRights.UserId);
                    }
                }

                // This runs for existing scripts only, and before the dependency lists below are
                // applied.
                var dependencyHelper = new Util.DependencyHelper(NHibernateHelper.GetCurrentSession());
                _script.HasDependency = dependencyHelper.CalculateHasDependencyOnObjectSave(_script.Id);

                // Loaded before Merge so that history, notifications and simple history can
                // compare the stored state with the incoming one; after Merge both would show the
                // new values.
                var scriptFromDB = NHibernateHelper.GetCurrentSession().Get<Script>(_script.Id);
                HistoryEntry historyEntry = ServerHistoryManager.CreateHistoryEntryForModifiedScript(operationRights.UserId, _script, scriptFromDB);
                ServerNotificationManager.NotifyBaseObjectChangedProperties(scriptFromDB, _script, historyEntry, operationRights.UserId);
                ServerSimpleHistoryManager.SaveItemSimpleHistory(scriptFromDB, _script);
            }
            else
            {
                // New scripts get their ordering position here; existing scripts keep theirs.
                _script.CustomOrder = BaseObjectDataManager.GetNextPossibleCustomOrder();
            }

            _serverAttachmentManager.SaveHostedFiles(_script);
            _serverAttachmentManager.CleanupHostedFiles(_script);

            // Both flags come from the collections. One mind map with items and IsEmpty false
            // gives HasMindMap true. An empty MindMaps list gives false, and short-circuiting
            // means index 0 is never read.
            _script.HasAttachment = (_script.AttachedFiles != null) && (_script.AttachedFiles.Count > 0);
            _script.HasMindMap = _script.MindMaps != null && _script.MindMaps.Count > 0 && _script.MindMaps[0].Objects.Count > 0 && _script.MindMaps[0].IsEmpty == false;

            // Technology is set only by a SimpleProcessBuildingBlock that has a ProcessElement;
            // any other block, or none, yields the enum's default value.
            var processBuildingBlock = _script.ProcessBuildingBlock as SimpleProcessBuildingBlock;
            _script.Technology = processBuildingBlock != null && processBuildingBlock.ProcessElement != null
                ? processBuildingBlock.ProcessElement.GetJobType()
                : default(AquaAgentJobTypes);

            _script.ProcessBuildingBlock?.BeforeSave(NHibernateHelper.GetCurrentSession());
            // Reassigning _script makes every later step, and the returned value, use the
            // persistent instance.
            _script = NHibernateHelper.GetCurrentSession().Merge(_script);
            // The revision guid is regenerated on the merged instance, after BeforeSave has run on
            // the incoming one.
            _script.ProcessBuildingBlock?.GenerateNewRevisionGuid();

            // Creation records are written only after Merge, so they refer to the persistent
            // script; simple history gets null as the old state.
            if (isNew)
            {
                ServerHistoryManager.CreateHistoryEntryForCreatedBaseObject(operationRights.UserId, _script, null, null);
                ServerNotificationManager.NotifyBaseObjectCreated(_script, operationRights.UserId);
                ServerSimpleHistoryManager.SaveItemSimpleHistory(null, _script);
            }

            _serverAttachmentManager.LinkImagesFromBaseObject(_script);

            //Check for edit mode            
            if (isNew && !_finishEditMode)
            {
                // start edit mode because new objects need edit mode
                new BaseObjectLockingManager().StartEditMode(_script.Id, operationRights.SessionId, operationRights.UserId);
            }

            // Added dependencies are always stored as ItemUsesScript. An ItemA with id 0 is
            // replaced by the saved script, and any other foreign id throws ArgumentException
            // after the script has already been merged.
            if (_usedScriptsToAdd != null)
            {
                foreach (var dependency in _usedScriptsToAdd)
                {
                    dependency.DependencyType = Dto.DependencyType.ItemUsesScript;

                    if (dependency.ItemA.Id == 0)
                    {
                        dependency.ItemA = _script;
                    }
                    else if (dependency.ItemA.Id != _script.Id)
                    {
                        throw new ArgumentException("Dependency has wrong script ID");
                    }

                    ServerDependencyManager.SaveDependencyWithoutHasDependency(dependency);
                }
            }

            // Removal checks ItemA in the same way but deletes by the dependency's own id.
            if (_usedScriptsToRemove != null)
            {
                foreach (var dependency in _usedScriptsToRemove)
                {
                    dependency.DependencyType = Dto.DependencyType.ItemUsesScript;

                    if (dependency.ItemA.Id != _script.Id)
                    {
                        throw new ArgumentException("Dependency has wrong script ID");
                    }

                    ServerDependencyManager.DeleteDependency(dependency.Id);
                }
            }

            return _script;
        }

        /// <summary>
        /// The script must exist: Get returns null for an unknown id, and the project lookup would
        /// then throw. The delete is logged first and relations are removed last, in both modes.
        /// </summary>
        public static void DeleteScript(int _scriptId, bool _moveToRecycleBin, bool _moveToProjectRoot, int _editorId)
        {
            Script s = NHibernateHelper.GetCurrentSession().Get<Script>(_scriptId);

            Project project = aqua.DataAccess.Caching.ProjectCache.Instance.GetProjectById(s.ProjectId, ProjectContainers.None);

            ServerOperationLogManager.SaveOperationLog(OperationLog.PrepareLogAdminProjectItemDelete(
                ServerOperationLogManager.LogUserResolver,
                project.CustomerId,
                s,
                project.Name));

            // A hard delete removes history, dependencies and mind maps before the script row and
            // notifies with true; the recycle-bin path keeps them and notifies with false.
            if (!_moveToRecycleBin)
            {
                ServerHistoryManager.DeleteHistoryEntries(_scriptId, ObjectType.Script);
                ServerDependencyManager.DeleteDependenciesForObject(_scriptId);
                ServerNotificationManager.NotifyBaseObjectDeleted(s, _editorId, true);
                MindMapDataManager.DeleteMindMaps(s);
                
                NHibernateHelper.GetCurrentSession().Delete(s);
            }
            else
            {
                s.InRecycleBin = true;
                // Binned scripts lose their sprint; with _moveToProjectRoot they also move to
                // folder id 0.
                s.Sprint = null;

                if (_moveToProjectRoot)
                {
                    s.ProjectFolderId = 0;
                }

                var editOperationUser = UserDataManager.GetUserInfo(_editorId, false);
                s.OnSave(editOperationUser);

                // Dependencies are recalculated rather than deleted, because the script still
                // exists.
                ServerDependencyManager.RecalculateDependenciesForObject(s);
                ServerNotificationManager.NotifyBaseObjectDeleted(s, _editorId, false);
                ServerSimpleHistoryManager.SaveItemSimpleHistory(null, s);
            }

            RelationDataManager.DeleteRelationOnItemRemoval(RelationItemType.Script, _scriptId.ToString());
        }
        
        /// <summary>
        /// Returns null when NeedsBaseObjectReload finds the client's version current; that same
        /// check sets _clientElementDeprecated in both cases.
        /// </summary>
        public Script GetScriptById(int _scriptId, ExtendedVersion _clientElementVersion, out bool _clientElementDeprecated, int _currentUserId, bool _initlizeProcessElementLazyCollections)
        {
            if (_baseObjectDataManager.NeedsBaseObjectReload(_scriptId, _clientElementVersion, out _clientElementDeprecated))
            {
                var script = ScriptDataManager.GetScriptById(_scriptId, _initlizeProcessElementLazyCollections, false);
                InitializeScript(script, _currentUserId);
                NotificationDataManager.FetchNotificationInfo(script, _currentUserId);
                return script;
            }

            return null;
        }

        private static void InitializeScript(Script _s, int _currentUserId)
        {
            if (_s != null)
            {
                // Loads the lazy ScreenShots collection now, so it can be read without an open
                // session.
                NHibernate.NHibernateUtil.Initialize(_s.ScreenShots);
                NotificationDataManager.FetchNotificationInfo(_s, _currentUserId);
            }
        }

        /// <summary>
        /// Example: source 5, copied to target 15, uses utilities 7 and 8, and 7 was copied to 17.
        /// Then 15→17 is saved. Because 8 was not copied, 15→8 is saved when isSameProject and
        /// skipped otherwise. Every key whose target is a Script must also be a key of
        /// _sourceIdToSourceUtilScriptIds.
        /// </summary>
        public void AdjustReferencesToUtilityScripts(IDictionary<int, aquaBaseObject> _srcIdToTargetObject, IDictionary<int, IList<int>> _sourceIdToSourceUtilScriptIds, bool isSameProject = true)
        {
            foreach (int srcId in _srcIdToTargetObject.Keys)
            {
                // Targets that are not scripts are skipped.
                Script target = _srcIdToTargetObject[srcId] as Script;

                if (target != null)
                {
                    foreach (int utilScriptSrcId in _sourceIdToSourceUtilScriptIds[srcId])
                    {
                        Dependency depScriptUtil = new Dependency();
                        depScriptUtil.ItemA = target;

                        if (_srcIdToTargetObject.ContainsKey(utilScriptSrcId))
                        {
                            depScriptUtil.ItemB = _srcIdToTargetObject[utilScriptSrcId];
                        }
                        else
                        {
                            // Utility was not copied but shouldn't be changed when source and target project != the same
                            // a utility is only copied when it is a sub item of the copied item so target or source item must be in the copy pool

                            if (!isSameProject)
                            {
                                continue;
                            }
                            depScriptUtil.ItemB = BaseObjectDataManager.GetBaseObject(utilScriptSrcId);
                        }

                        depScriptUtil.DependencyType = DependencyType.ItemUsesScript;
                        ServerDependencyManager.SaveDependency(depScriptUtil);
                    }
                }
            }
        }

        #endregion
    }
}
