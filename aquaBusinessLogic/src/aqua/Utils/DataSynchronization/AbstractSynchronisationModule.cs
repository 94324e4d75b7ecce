/*
 * Defines the problem record that synchronization code collects while mapping configuration, and a
 * base class for synchronization modules. Init resolves the configured user, local project and
 * optional folder, caches the project template and logs the user in. InitWithoutSession then loads
 * the user's project rights, whose session and user ids AcquireItemLock and ReleaseItemLock use.
 * After a run, CreateMailsForProblems compares the collected problems with those remembered from
 * the previous call, by their ToString text, and queues a mail only when something new appears.
 * Setup failures make Init return false and, when a user was found, add an error mail to the
 * caller's list.
 */
using System;
using System.Collections.Generic;
using aqua.Utils.DataSynchronization.Configuration;
using aqua.BusinessLogic.ServerSide.Objects;
using aqua.Dto.Customization;
using aqua.DataAccess.Caching;
using aqua.Dto;
using aqua.Dto.Utils;
using aqua.Dto.Tree;
using aqua.Dto.Notification;
using aqua.BusinessLogic.ServerSide;
using aqua.BusinessLogic.DataSynchronization;
using log4net;
using aqua.DataAccess;


namespace aqua.Utils.DataSynchronization
{
    /// <summary>
    /// One detected configuration or synchronization issue. Which fields are filled depends on
    /// Type, and the mail prints only the fields relevant to that Type.
    /// </summary>
    public class SynchronizationProblem
    {
       /// <summary>
       /// Builds the identity key that CreateMailsForProblems uses to recognise a problem across
       /// runs: the type name, the four field texts and the exception's stack trace, joined by
       /// colons with null shown as empty. Occurence is not part of it, so the same issue found
       /// later still matches. Type LocalFieldMissing with LocalField Priority gives
       /// "LocalFieldMissing:::Priority::".
       /// </summary>
       public override string ToString()
        {
            return Type + ":" + (RemoteField != null ? RemoteField : "")
                   + ":" + (RemoteValue != null ? RemoteValue : "")
                   + ":" + (LocalField != null ? LocalField : "")
                   + ":" + (LocalValue != null ? LocalValue : "")
                   + ":" + (Ex != null ? Ex.StackTrace : "");
        }

       /// <summary>
       /// None is the default of Type; AppendProblemDescription has no case for it, so a problem
       /// left at None never appears in a mail.
       /// </summary>
       public enum Problem
        { 
            None, LocalFieldMissing,LocalConfiguredValueMissing, LocalImplicitValueMissing, 
            RemoteConfiguredValueMissing, RemoteImplicitValueMissing, 
            TransitionLocalFromNotFound, TransitionLocalToNotFound, Exception, RemoteIdNotFound, RemoteVersionNotFound, RemoteSyncTimeNotFound
            , RemoteLinkNotFound,RemoteLinkUrlNotFound, RemoteParentNotFound
        }

        //general
        public string RemoteField = null;
        public string RemoteValue = null;
        public string LocalField = null;
        public string LocalValue = null;
        public Exception Ex = null;
        /// <summary>
        /// Set to local time when the instance is created. CreateMailsForProblems keeps the first
        /// stored instance of a recurring problem, so for those this stays the time of first
        /// occurrence.
        /// </summary>
        public DateTime Occurence = DateTime.Now;
        public Problem Type = Problem.None;

    }
         


    /// <summary>
    /// Base class for synchronisation modules contains methods needed in almost every synchronisation item (like system initialisation, login and locking)
    /// </summary>
    public abstract class AbstractSynchronizationModule
    {   
        /// <summary>
        /// Configuration of this plugin
        /// </summary>
        protected SynchronizationModuleConfiguration _Configuration;
        
        /// <summary>
        /// Project template of the local project
        /// </summary>
        protected ProjectTemplate _ProjectTemplate;
        
        /// <summary>
        /// Project identifier of local project
        /// </summary>
        protected int _LocalProjectId;

        /// <summary>
        /// Identifier of project folder if configured
        /// </summary>
        protected int _LocalFolderId;

       
        /// <summary>
        /// User to use for connection with aqua
        /// </summary>
        protected User _LocalUser;


        /// <summary>
        /// User to use for connection with aqua
        /// </summary>
        public User LocalUser { get { return _LocalUser; } }


        /// <summary>
        /// User rights in the project
        /// </summary>
        protected UserRightsInProject _LocalUserRights;


        /// <summary>
        /// Project id in aqua
        /// </summary>
        public int LocalProjectId { get { return _LocalProjectId; } }

        /// <summary>
        /// ProjectFolderId in aqua
        /// </summary>
        public int LocalFolderId { get { return _LocalFolderId; } }
   
        

        /// <summary>
        /// Initialisation of the plugin
        /// Sets the project template and user, login as the configured user
        /// </summary>
        /// <param name="_config">Synchronisation module configuration of this plugin module</param>
        /// <returns>Authentification succeeded</returns>
        public bool Init(SynchronizationModuleConfiguration _config, List<Notification> _errorNotifications)
        {
            // Configuration and user are stored before any check, so they are set even when Init
            // returns false. The project and folder ids are written only after their checks pass.
            _Configuration = _config;
            _LocalUser = ServerUserManager.GetUser(_Configuration.UserLogin, false);
            int _tempFolderId = 0;
            int _tempProjectId = 0;

            // Without a user there is no recipient, so this failure is only logged and no error
            // mail is added.
            if (_LocalUser == null)
            {   
                _Log.Error("Cannot find user with login " + _Configuration.UserLogin + " for data synchronization module " + _Configuration.Name);
                return false;
            }else
            {
                //Firstly find project Id
                if (_Configuration.LocalFolderPath != null && _Configuration.LocalFolderPath.Length != 0)
                {
                    // Resolves both ids from the path in one call; the checks below treat -1 as
                    // not found, testing the project before the folder.
                    ProjectDataManager.GetProjectFolderByPath(_Configuration.LocalFolderPath, ref _tempProjectId, ref _tempFolderId);

                    if (_tempProjectId == -1)
                    {
                        _Log.Error("Invalid local project in path '" + _Configuration.LocalFolderPath + "' in customer " + _Configuration.LocalCustomer);
                        _errorNotifications.Add(SynchronizationNotificationHelper.CreateErrorNotification(
                                                "Invalid local project in path '" +  _Configuration.LocalFolderPath + "' in customer '" + _Configuration.LocalCustomer +
                                                "'.<br/>Please check if the project exists in aqua." +
                                                "<br/>Synchronization for this module can not start until project is corrected in web.config.", 
                                                _Configuration, _LocalUser));
                        return false;
                    }

                        
                    if (_tempFolderId == -1)
                    {
                        _Log.Error("Invalid local folder in path '" + _Configuration.LocalFolderPath + "' in customer " + _Configuration.LocalCustomer);
                        _errorNotifications.Add(
                            SynchronizationNotificationHelper.CreateErrorNotification(
                                "Invalid local folder in path '" +  _Configuration.LocalFolderPath + "' in customer '" + _Configuration.LocalCustomer +
                                "'.<br/>Please check if the path exists in aqua." +
                                "<br/>Synchronization for this module can not start until folder is corrected in web.config.", 
                            _Configuration, _LocalUser));
                            return false;
                    }
                    _LocalProjectId = _tempProjectId;
                    _LocalFolderId = _tempFolderId;

                    // When a project name is configured next to a folder path, it must name the
                    // same project the path resolved to; otherwise Init fails instead of choosing
                    // one.
                    if ( _Configuration.LocalProject != null && _Configuration.LocalProject.Length != 0 )
                    {
                        Project _macthingProject = ProjectDataManager.GetProjectByName(_Configuration.LocalProject);
                        if (_macthingProject == null)
                        {
                            _Log.Error("Cannot find local project " + _Configuration.LocalProject + " in customer " + _Configuration.LocalCustomer);
                            _errorNotifications.Add(
                                SynchronizationNotificationHelper.CreateErrorNotification(
                                    "Invalid local project '" + _Configuration.LocalProject +  "' in customer '" + _Configuration.LocalCustomer + "'." +
                                    "<br/>Please check if the project exists in aqua." +
                                    "<br/>Synchronization for this module can not start until project is corrected in web.config.<br/>",  
                                _Configuration, _LocalUser));
                            return false;
                        }
                        else
                        {
                            if (_macthingProject.Id != _LocalProjectId)
                            {
                                _Log.Error("Conflicting projectnames '" + _Configuration.LocalProject + "' doesn't match project from path '" + _Configuration.LocalFolderPath + "' in customer " + _Configuration.LocalCustomer);
                                _errorNotifications.Add(SynchronizationNotificationHelper.CreateErrorNotification(
                                                        "Conflicting projectnames '" + _Configuration.LocalProject + "' doesn't match project from path '" + _Configuration.LocalFolderPath +  "'" +
                                                        "<br/>Please make sure the projects from folder and project match." + 
                                                        "<br/>Synchronization for this module can not start until project and folder are corrected in web.config.",
                                                        _Configuration, _LocalUser));
                                return false;
                            }
                        }
                    }


                }
                else
                {
                     // With no folder path, the project comes from the configured name alone and
                     // the folder id is set to 0.
                     Project _matchingProject = ProjectDataManager.GetProjectByName(_Configuration.LocalProject);
                    if (_matchingProject == null )
                    {
                        _Log.Error("Cannot find local project " + _Configuration.LocalProject + " in customer " + _Configuration.LocalCustomer);
                        _errorNotifications.Add(
                            SynchronizationNotificationHelper.CreateErrorNotification(
                                    "Invalid local project '" + _Configuration.LocalProject +  "' in customer '" + _Configuration.LocalCustomer + "'." +
                                    "<br/>Please check if the project exists in aqua." +
                                    "<br/>Synchronization for this module can not start until project is corrected in web.config.",  
                                _Configuration, _LocalUser));
                        return false;
                    }
                    _LocalProjectId = _matchingProject.Id;
                    _LocalFolderId = 0;
                }

                //Secondly Cache project template (LoginByUserId would cache already but need projectId)
                _ProjectTemplate = ProjectCache.Instance.GetBareProjectTemplateByProject(_LocalProjectId);
             
                //Logging user in aqua must be after setting the project template !
                SecurityManager.LoginByUserId(_LocalUser.Id);
            
                // Reached only when the user, the project and, if configured, the folder have all
                // resolved.
                return true;
            }
        }


 
        /// <summary>
        /// Initialisation of the plugin without a session
        /// </summary>
       public void InitWithoutSession()
        {
            // Depends on _LocalProjectId, so it belongs after a successful Init. AcquireItemLock
            // and ReleaseItemLock read _LocalUserRights, so it must also run before them.
            _LocalUserRights = ServerRightsManager.GetUserRightsInProjectWithoutLogin(_LocalProjectId);
        }


         /// <summary>
        ///  Locks the item with the given Id for synchronisation mechansim writes
        /// </summary>
        /// <param name="_id">Aqua item Id</param>
        public void AcquireItemLock(int _id)
        {
            // A new locking manager is made per call. The lock is taken under the session and user
            // ids from InitWithoutSession, and ReleaseItemLock ends it with the same ids.
            new BaseObjectLockingManager().StartEditMode(_id,
                                                        _LocalUserRights.SessionId,
                                                        _LocalUserRights.UserId);
        }

        /// <summary>
        ///  Unlocks the item with the given Id for synchronisation mechansim writes
        /// </summary>
        /// <param name="_id">Aqua item Id</param>
        public void ReleaseItemLock(int _id)
        {
            new BaseObjectLockingManager().CancelEditMode(_id,
                                                        _LocalUserRights.SessionId,
                                                        _LocalUserRights.UserId);
        }

        /// <summary>
        /// Problems reported by the previous CreateMailsForProblems call, keyed by their ToString
        /// text; the content is replaced on every call.
        /// </summary>
        protected Dictionary<string,SynchronizationProblem> _KnownProblems = new Dictionary<string,SynchronizationProblem>();

        private static ILog _Log = LogManager.GetLogger(typeof(AbstractSynchronizationModule));

        /// <summary>
        /// Example: run 1 reports A, so a mail lists A as new. Run 2 reports A and B, so a mail
        /// lists B as new and A as still present with its run-1 time. Run 3 reports only A, so no
        /// mail is sent. Run 4 reports nothing, which empties the memory. Run 5 reports A, which is
        /// new again and mailed.
        /// </summary>
        public void CreateMailsForProblems(List<SynchronizationProblem> _syncProblems, List<Notification> _syncNotifications )
        {
            List<SynchronizationProblem> _newProblems = new List<SynchronizationProblem>();
            List<SynchronizationProblem> _knownProblems = new List<SynchronizationProblem>();

            foreach (SynchronizationProblem _syncProblem in _syncProblems)
            {
                // A match reuses the stored instance instead of the fresh one, keeping its
                // original Occurence for the mail.
                if (_KnownProblems.ContainsKey(_syncProblem.ToString()))
                {
                    _knownProblems.Add(_KnownProblems[_syncProblem.ToString()]);
                }
                else
                {
                    // log-message/mail if not known problems.       
                    _newProblems.Add(_syncProblem);
                }
 
            }

            // Known problems alone never produce a mail, but they are included when new ones do.
            if (_newProblems.Count > 0)
            {
                _syncNotifications.Add(
                    SynchronizationNotificationHelper.CreateMailForProblems(_newProblems, _knownProblems, _Configuration, _LocalUser));
            }

            // Keeps only the problems seen in this call, so anything that disappeared is forgotten
            // and counts as new if it returns. Two new problems with the same key are both mailed,
            // but the indexer keeps only the last.
            _KnownProblems.Clear();
            _knownProblems.ForEach(delegate(SynchronizationProblem syncProblem) { _KnownProblems[syncProblem.ToString()] = syncProblem; });
            _newProblems.ForEach(delegate(SynchronizationProblem syncProblem) { _KnownProblems[syncProblem.ToString()] = syncProblem; });

        }



    }
}
