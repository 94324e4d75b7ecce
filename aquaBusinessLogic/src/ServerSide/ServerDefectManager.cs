using System;
using System.Collections.Generic;
using System.Linq;
using aqua.BusinessLogic.ServerSide.Objects;
using aqua.BusinessLogic.ServerSide.Util;
using aqua.DataAccess;
using aqua.DataAccess.Caching;
using aqua.DI;
using aqua.Dto;
using aqua.Dto.Agile;
using aqua.Dto.History;
using aqua.Dto.Log;
using aqua.Dto.RightsManagement;
using aqua.Dto.Tree;
using aqua.Exceptions;
using log4net;
using NHibernate;

namespace aqua.BusinessLogic.ServerSide
{
    /// <summary>
    /// Saves, loads and deletes defects, coordinating attachments, edit locks, enclosure permission
    /// checks, history and notifications around the NHibernate session; SetService can swap in a
    /// different base object data manager.
    /// </summary>
    public class ServerDefectManager : IServerDefectManager, IConfigurableService
    {
        private static ILog _Log = LogManager.GetLogger(typeof(ServerDefectManager));
        
        /// <summary>
        /// Not readonly, because SetService can replace the instance passed to the constructor.
        /// </summary>
        private IBaseObjectDataManager _baseObjectDataManager;
        private readonly IServerAttachmentManager _serverAttachmentManager;
        private readonly IServerRtfScreenShotHelper _serverRtfScreenShotHelper;

        public ServerDefectManager(IBaseObjectDataManager baseObjectDataManager, IServerAttachmentManager serverAttachmentManager, IServerRtfScreenShotHelper serverRtfScreenShotHelper)
        {
            _baseObjectDataManager = baseObjectDataManager;
            _serverAttachmentManager = serverAttachmentManager;
            _serverRtfScreenShotHelper = serverRtfScreenShotHelper;
        }

        /// <summary>
        /// Returns the instance produced by the session merge, not the object passed in, so callers
        /// must use the return value; an Id of 0 marks a new defect.
        /// </summary>
        public Defect Save(Defect _defect, bool _finishEditMode, IUserRightsInProject operationRights, bool batchImport = false)
        {
            ProjectDataManager.CheckExistenceOfProjectFolder(_defect.ProjectFolderId);

            User currentUser = UserDataManager.GetUserInfo(operationRights.UserId, false);
            var isNewObject = _defect.Id == 0;
            // Screenshots are stored before their local ids are stripped from the defect.
            _serverAttachmentManager.SaveScreenShotAttachments(_defect.ScreenShots);
            _serverRtfScreenShotHelper.RemoveLocalScreenShotIds(_defect, _defect.ScreenShots);

            _defect.OnSave(currentUser);

            if (!isNewObject)
            {
                // An existing defect must pass an edit-mode step: it is either ended here or only
                // checked, so the lock stays for further edits.
                if (_finishEditMode)
                {
                    new BaseObjectLockingManager().FinishEditMode(_defect.Id, operationRights.SessionId, operationRights.UserId);
                }
                else
                {
                    new BaseObjectLockingManager().CheckEditMode(_defect.Id, operationRights.SessionId, operationRights.UserId);
                }

                DependencyHelper depHelper = new DependencyHelper(NHibernateHelper.GetCurrentSession());
                _defect.HasDependency = depHelper.CalculateHasDependencyOnObjectSave(_defect.Id);

                //History Analysis
                var previousDefect = NHibernateHelper.GetCurrentSession().Get<Defect>(_defect.Id);

                //Find duplicate enclosure ids (this is for data corruption fix)
                var previousEnclosures = (previousDefect.Description != null) ? previousDefect.GetEnclosures() : new dsDefectEnclosures();
                var newEnclosures = (_defect.Description != null) ? _defect.GetEnclosures() : new dsDefectEnclosures();
                // Only the stored enclosures are searched for repeated ids; the incoming ones are
                // checked after the correction.
                var duplicateEnclosureIds = previousEnclosures.Enclosures.GroupBy(enc => enc.Id).Where(g => g.Count() > 1).Select(g => g.Key).ToList();
                if(duplicateEnclosureIds.Count>0)
                {
                    _Log.WarnFormat("Correcting duplicate enclosure ids in defect {0}: {1}", _defect.Id, string.Join(",", duplicateEnclosureIds));
                    // The first free id is one above the highest id on either side, and
                    // DefaultIfEmpty makes an empty side count as 0. For example, stored ids
                    // {1,2,2,3} and incoming ids {1,2,2,4} give 5.
                    int newEnclosureId = Math.Max(previousEnclosures.Enclosures.Select(e => e.Id).DefaultIfEmpty().Max(),
                                                  newEnclosures.Enclosures.Select(e => e.Id).DefaultIfEmpty().Max()) + 1;
                    foreach (int duplicateId in duplicateEnclosureIds)
                    {
                        var oldEncList = previousEnclosures.Enclosures.Where(enc => enc.Id == duplicateId).ToList();
                        var newEncList = newEnclosures.Enclosures.Where(enc => enc.Id == duplicateId).ToList();
                        // Within one duplicated id, the first stored enclosure keeps the id. Each
                        // later stored one gets a fresh id, and the incoming enclosure with the
                        // same Date gets that same id, so the two still pair up. For example,
                        // stored id 2 at dates A and B, and incoming id 2 at A and B, become A→2
                        // and B→5 on both sides.
                        bool isFirstEnclosure = true;
                        while (oldEncList.Count > 0)
                        {
                            var oldEnc = oldEncList.First();
                            oldEncList.Remove(oldEnc);
                            var newEnc = newEncList.FirstOrDefault(enc => enc.Date == oldEnc.Date);
                            if (newEnc != null)
                                newEncList.Remove(newEnc);
                            
                            if (isFirstEnclosure)
                            {
                                isFirstEnclosure = false;
                                continue;
                            }
                            oldEnc.Id = newEnclosureId;

                            if (newEnc != null)
                                newEnc.Id = newEnclosureId;
                            newEnclosureId++;
                        }

                        // Incoming enclosures with the duplicated id that matched no stored date
                        // each get their own fresh id.
                        foreach (var newEnc in newEncList)
                        {
                            newEnc.Id = newEnclosureId;
                            newEnclosureId++;
                        }

                    }

                    // Corrected sets are written back only where a description existed; the empty
                    // sets made for null descriptions are discarded.
                    if(previousDefect.Description!=null)
                        previousDefect.SetEnclosures(previousEnclosures);
                    if(_defect.Description!=null)
                        _defect.SetEnclosures(newEnclosures);
                }
                // Incoming duplicates that remain at this point are rejected. The dictionaries
                // below also need unique keys, and ToDictionary would throw on a repeated id.
                if(newEnclosures.Enclosures.GroupBy(enc => enc.Id).Any(g=>g.Count()>1))
                {
                    throw new ArgumentException("Duplicate enclosure ids detected", nameof(_defect));
                }
                var previousEnclosuresDict = previousEnclosures.Enclosures.ToDictionary(enc => enc.Id, enc => enc);
                var newEnclosuresDict = newEnclosures.Enclosures.ToDictionary(enc => enc.Id, enc => enc);
                //Check remove enclosure
                foreach (dsDefectEnclosures.EnclosuresRow prevEnclosure in previousEnclosures.Enclosures)
                {
                    // A stored id missing from the incoming set counts as a removal and needs
                    // delete permission, judged against the enclosure's original editor.
                    var newEnclosureRow = newEnclosuresDict.ContainsKey(prevEnclosure.Id) ? newEnclosuresDict[prevEnclosure.Id] : null;
                    if (newEnclosureRow == null)//Enclosure Remove
                    {
                        PermissionCheckResult checkresult = operationRights.AllowDFDeleteEnclosures(_defect, prevEnclosure.EditorId);
                        if (checkresult != PermissionCheckResult.Allowed)
                            throw new PermissionException(checkresult);
                    }
                }

                //Check edit enclosure
                foreach (dsDefectEnclosures.EnclosuresRow newEnclosure in newEnclosures.Enclosures)
                {
                    // Only enclosures that already existed are checked. Newly added ones need no
                    // edit permission here, and the text comparison is ordinal and treats two
                    // nulls as equal.
                    if (previousEnclosuresDict.ContainsKey(newEnclosure.Id))
                    {
                        dsDefectEnclosures.EnclosuresRow prevEnclosure = previousEnclosuresDict[newEnclosure.Id];
                        string prevEnclosureText = prevEnclosure.Text;
                        string newEnclosureText = newEnclosure.Text;
                        if (!string.Equals(prevEnclosureText, newEnclosureText))
                        {
                            PermissionCheckResult checkresult = operationRights.AllowDFEditEnclosures(_defect, prevEnclosure.EditorId);
                            if (checkresult != PermissionCheckResult.Allowed)
                                throw new PermissionException(checkresult);
                        }
                    }
                }

                // The history entry built from the old and new state is handed to the notification
                // step.
                HistoryEntry entry = ServerHistoryManager.CreateHistoryEntryForModifiedBaseObject(operationRights.UserId, _defect, previousDefect);

                ServerNotificationManager.NotifyBaseObjectChangedProperties(previousDefect, _defect, entry, operationRights.UserId);
                
                ServerSimpleHistoryManager.SaveItemSimpleHistory(previousDefect, _defect);
            }
            else
            {
                // New defects are placed at the next free custom order position.
                _defect.CustomOrder = _baseObjectDataManager.GetNextPossibleCustomOrder();
            }

            _serverAttachmentManager.SaveHostedFiles(_defect);
            _serverAttachmentManager.CleanupHostedFiles(_defect);
            _defect.HasAttachment = _defect.AttachedFiles != null && _defect.AttachedFiles.Count > 0;

            // Only the first mind map decides the flag: it must contain objects and not be empty.
            if (_defect.MindMaps != null && _defect.MindMaps.Count > 0 && _defect.MindMaps[0].Objects.Count > 0
                && !_defect.MindMaps[0].IsEmpty)
            {
                _defect.HasMindMap = true;
            }
            else
            {
                _defect.HasMindMap = false;
            }

            // Everything after this point uses the persistent instance returned by Merge,
            // including its Id for new defects.
            _defect = NHibernateHelper.GetCurrentSession().Merge(_defect);

            if (isNewObject)
            {
                // A batch import skips the creation history entry and notification, but the simple
                // history below is still saved.
                if (!batchImport)
                {
                    ServerHistoryManager.CreateHistoryEntryForCreatedBaseObject(operationRights.UserId, _defect, null, null);

                    ServerNotificationManager.NotifyBaseObjectCreated(_defect, operationRights.UserId);
                }
                ServerSimpleHistoryManager.SaveItemSimpleHistory(null, _defect);
            }
            _serverAttachmentManager.LinkImagesFromBaseObject(_defect);
            // A new defect saved without finishing edit mode is locked for the creating session,
            // using the Id from the merged instance.
            if (isNewObject && !_finishEditMode)
            {
                new BaseObjectLockingManager().StartEditMode(_defect.Id, operationRights.SessionId, operationRights.UserId);
            }
            return _defect;
        }

        /// <summary>
        /// When moving to the recycle bin, the defect is kept and flagged; otherwise its history,
        /// dependencies, mind maps and the row itself are removed. The operation log and the
        /// relation cleanup run in both cases.
        /// </summary>
        public static void DeleteDefect(int _defectId, bool _moveToRecycleBin, bool _moveToProjectRoot, int _editorId)
        {
            Defect defect = NHibernateHelper.GetCurrentSession().Get<Defect>(_defectId);
            //Find project and customer ids
            Project project = ProjectCache.Instance.GetProjectById(defect.ProjectId);

            // The admin log entry is written before either kind of deletion, using the project's
            // customer and name.
            OperationLog log = OperationLog.PrepareLogAdminProjectItemDelete(ServerOperationLogManager.LogUserResolver,
                project.CustomerId, defect, project.Name);
            ServerOperationLogManager.SaveOperationLog(log);

            if (_moveToRecycleBin)
            {
                defect.InRecycleBin = true;
                // A recycled defect is taken out of its sprint and, if requested, moved to the
                // project root folder (id 0).
                defect.Sprint = null; //sprint removal
                if (_moveToProjectRoot)
                    defect.ProjectFolderId = 0; //Reset folder

                var editor = UserDataManager.GetUserInfo(_editorId, false);
                // The editor is applied through OnSave before dependencies, notifications and
                // simple history, which run on the updated defect.
                defect.OnSave(editor);

                ServerDependencyManager.RecalculateDependenciesForObject(defect);

                // The final argument separates a recycle-bin move (false) from a permanent delete
                // (true).
                ServerNotificationManager.NotifyBaseObjectDeleted(defect, _editorId, false);

                ServerSimpleHistoryManager.SaveItemSimpleHistory(null, defect);
            }
            else
            {
                // Dependent records are removed before the session deletes the defect itself.
                ServerHistoryManager.DeleteHistoryEntries(_defectId, ObjectType.Defect);
                ServerDependencyManager.DeleteDependenciesForObject(_defectId);

                ServerNotificationManager.NotifyBaseObjectDeleted(defect, _editorId, true);

                MindMapDataManager.DeleteMindMaps(defect);
                NHibernateHelper.GetCurrentSession().Delete(defect);
            }

            // Relations refer to items by their id as a string.
            RelationDataManager.DeleteRelationOnItemRemoval(Dto.Relations.RelationItemType.Defect, _defectId.ToString());
        }

        /// <returns>null if the current version of the client is sufficient</returns>
        public Defect GetDefectById(int _defectId, ExtendedVersion _clientElementVersion, out bool _clientElementDeprecated, int _currentUserId)
        {
            // The out flag is always set by the reload check; a full load and initialization
            // happen only when the client's version is not current.
            if (_baseObjectDataManager.NeedsBaseObjectReload(_defectId, _clientElementVersion, out _clientElementDeprecated))
            {
                Defect defect = DefectDataManager.GetDefectById(_defectId);
                InitializeDefect(defect, _currentUserId);
                return defect;
            }
            else
                return null;
        }

        /// <summary>
        /// Loads the lazy ScreenShots collection while the session is still open, then adds
        /// per-user notification info and sync status; a null defect is ignored.
        /// </summary>
        private static void InitializeDefect(Defect _d, int _currentUserId)
        {
            if (_d != null)
            {
                NHibernateUtil.Initialize(_d.ScreenShots);
                NotificationDataManager.FetchNotificationInfo(_d, _currentUserId);
                SynchronizationDataManager.FillSyncStatusForItem(_d);
            }
        }

        /// <summary>
        /// Only an IBaseObjectDataManager is accepted, and it replaces the injected one; any other
        /// service type throws ArgumentException.
        /// </summary>
        public void SetService<TService>(TService service)
        {
            if (service is IBaseObjectDataManager castservice)
            {
                _baseObjectDataManager = castservice;
            }
            else
                throw new ArgumentException($"Unable to set service {service}");
        }
    }
}
