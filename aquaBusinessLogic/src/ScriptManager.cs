/*
 * Exposes script reading, saving, deletion and usage queries over remoting. Each method first
 * checks the caller's rights through ServerRightsManager and throws PermissionException when they
 * are not granted; batch saves instead gather their failures into a BatchOperationException.
 * Allowed work runs inside a read-only or read-write session scope, and writes persist only when
 * that scope is committed. Script and test case persistence goes to the injected server managers,
 * while usage queries, deletion and edit locking go through static data managers and
 * BaseObjectLockingManager.
 */
using System;
using System.Collections.Generic;
using aqua.Dto;
using aqua.Interfaces;
using aqua.Dto.ProcessEngine;
using aqua.Dto.RightsManagement;
using aqua.Exceptions;
using aqua.BusinessLogic.ServerSide;
using aqua.BusinessLogic.ServerSide.Objects;
using aqua.DataAccess;
using aqua.DataAccess.NHibernateSupport;
using log4net;
using aqua.Dto.TestCases;
using aqua.Remoting;
using Microsoft.Extensions.DependencyInjection;

namespace aqua.BusinessLogic
{
	/// <summary>
    /// Bo for retrieval of script object
	/// </summary>
	[ExposeRemoting(SoapUrl = "ScriptManager.soap")]
    public class ScriptManager : MarshalByRefObject, IScriptManager
	{
        /// <summary>
        /// Injected collaborators shared by all methods: script loading and saving, test case
        /// saving, and creation of read-only session scopes.
        /// </summary>
        private readonly IServerScriptManager   _serverScriptManager;
        private readonly IServerTestCaseManager _serverTestCaseManager;
        private readonly ISessionScopeProvider  _sessionScopeProvider;
        public ScriptManager(IServerScriptManager serverScriptManager, IServerTestCaseManager serverTestCaseManager, ISessionScopeProvider sessionScopeProvider)
        {
            _serverScriptManager = serverScriptManager;
            _serverTestCaseManager = serverTestCaseManager;
            _sessionScopeProvider = sessionScopeProvider;
        }
        /// <summary>
        /// Lets the class be created without arguments by resolving the same three dependencies
        /// from the global service locator; GetRequiredService throws if any of them is not
        /// registered.
        /// </summary>
        public ScriptManager() : this(aqua.DI.ServiceLocator.ServiceProvider.GetRequiredService<IServerScriptManager>(), aqua.DI.ServiceLocator.ServiceProvider.GetRequiredService<IServerTestCaseManager>(), aqua.DI.ServiceLocator.ServiceProvider.GetRequiredService<ISessionScopeProvider>()) {}

        #region Interface implementation

        public Script GetScriptByIdStartEditMode(int _scriptId)
        {
            // Receives the deprecation flag of the full overload, which this shortcut discards.
            bool dummy;
            // Passes no client version, so there is nothing to compare against, and true so the
            // lazy collections are initialized; the plain GetScriptById shortcut passes false
            // instead.
            return GetScriptByIdStartEditMode(_scriptId, null, out dummy, true);
        }

        public Script GetScriptByIdStartEditMode(int _scriptId, ExtendedVersion _clientElementVersion, out bool _clientElementDeprecated, bool _initlizeProcessElementLazyCollections)
        {
            UserRightsForBaseObject userRights = ServerRightsManager.GetUserRightsForBaseObjectById(_scriptId);
            // Editing requires both the edit right and the view-content right, combined with
            // UserRightsContainer.And; only an Allowed result goes on.
            PermissionCheckResult checkResult = UserRightsContainer.And(userRights.AllowEditItem(), userRights.AllowViewContent());
            if (checkResult == PermissionCheckResult.Allowed)
            {
                // The edit lock is written and committed in its own read-write scope before the
                // script is read, so the lock is persisted even if the later load throws.
                using (var scope = new ReadWriteSessionScope())
                {
                    var lockingMgr = new BaseObjectLockingManager();
                    lockingMgr.StartEditMode(_scriptId, userRights.SessionId, userRights.UserId);
                    scope.Commit();
                }
                using (_sessionScopeProvider.CreateReadOnlySessionScope())
                {
                    // The script is read in a separate read-only scope created through the
                    // provider; the version comparison fills _clientElementDeprecated.
                    return _serverScriptManager.GetScriptById(_scriptId, _clientElementVersion, out _clientElementDeprecated, userRights.UserId, _initlizeProcessElementLazyCollections);
                }
            }
            else
            {
                throw new PermissionException(checkResult);
            }
        }

        public Script GetScriptById(int _scriptId)
        {
            bool dummy;
            return GetScriptById(_scriptId, null, out dummy, false);
        }
	
        public Script GetScriptById(int _scriptId, ExtendedVersion _clientElementVersion, out bool _clientElementDeprecated, bool _initlizeProcessElementLazyCollections)
        {
            UserRightsForBaseObject userRights = ServerRightsManager.GetUserRightsForBaseObjectById(_scriptId);
            // Reading needs only the view-content right, not the edit right.
            PermissionCheckResult checkResult = userRights.AllowViewContent();
            if (checkResult == PermissionCheckResult.Allowed)
            {
                using (new ReadOnlySessionScope())
                {
                    return _serverScriptManager.GetScriptById(_scriptId, _clientElementVersion, out _clientElementDeprecated, userRights.UserId, _initlizeProcessElementLazyCollections);
                }
            }
            else
            {
                throw new PermissionException(checkResult);
            }
        }


        public ScriptAndTestCaseIdHolder AddScriptToLibrary(TestCase _testCase, TestStep _testStep, Script _script)
        {
            // Id and Version are reset to 0 so the incoming script is stored as a new library
            // script whatever values the client sent.
            _script.Id = 0;
            _script.Version = 0;            
            PermissionCheckResult checkResult1;
            UserRightsInProject userRightsInProject = ServerRightsManager.GetUserRightsInProject(_script.ProjectId);
            // The caller must be allowed to create a script in the target folder; this result is
            // then combined with the test case check.
            checkResult1 = userRightsInProject.AllowCreateItem(ObjectType.Script, _script.ProjectFolderId);
            // A test case with Id 0 does not exist yet, so it needs the create right in its
            // folder; an existing one needs the edit right on itself.
            bool isNew = _testCase.Id == 0;
            PermissionCheckResult checkResult2;
            if (isNew)
            {
                checkResult2 = UserRightsContainer.And(checkResult1, userRightsInProject.AllowCreateItem(_testCase.ObjectType, _testCase.ProjectFolderId));
            }
            else
            {
                UserRightsForBaseObject userRightsForBaseObject = ServerRightsManager.GetUserRightsForBaseObjectById(_testCase.Id);
                checkResult2 = UserRightsContainer.And(checkResult1, userRightsForBaseObject.AllowEditItem());
            }
            // The project rights for the test case are fetched before the permission check and
            // passed to the test case save below.
            UserRightsInProject loadedTestProjectRights = ServerRightsManager.GetUserRightsInProjectByBaseObject(_testCase);
            if (checkResult2 == PermissionCheckResult.Allowed)
            {
                using (ReadWriteSessionScope scope = new ReadWriteSessionScope())
                {
                    // The script is saved first so its new Id can be written into the test step
                    // before the test case is saved; both saves share one scope and commit
                    // together.
                    _script.Id = _serverScriptManager.Save(_script, null, null, true, userRightsInProject).Id;
                    _testStep.ScriptId = _script.Id;
                    _testCase.Id = _serverTestCaseManager.Save(_testCase, false, loadedTestProjectRights, isNew, false).Id;
                    scope.Commit();
                    // Returns both resulting Ids, since the test case Id is also new when the test
                    // case was created here.
                    return new ScriptAndTestCaseIdHolder(_testCase.Id, _script.Id);
                }
            }
            else
            {
                throw new PermissionException(PermissionExceptionType.NotAllowed);
            }
        }

        public int SaveScript(Script _script, IList<Dependency> _usedScriptsToAdd, IList<Dependency> _usedScriptsToRemove, IList<Script> _utilityScripts, bool _finishEditMode)
        {
            UserRightsInProject userRightsInProject = ServerRightsManager.GetUserRightsInProject(_script.ProjectId);
            PermissionCheckResult checkResult;
            // Id 0 marks a new script, which needs the create right in its project folder; an
            // existing script needs the edit right on itself.
            if (_script.Id == 0)
            {
                checkResult = userRightsInProject.AllowCreateItem(ObjectType.Script, _script.ProjectFolderId);
            }
            else
            {
                UserRightsForBaseObject userRightsForBaseObject = ServerRightsManager.GetUserRightsForBaseObjectById(_script.Id);
                checkResult = userRightsForBaseObject.AllowEditItem();
            }
            if (checkResult == PermissionCheckResult.Allowed)
            {
                using (ReadWriteSessionScope scope = new ReadWriteSessionScope())
                {
                    // The main script is saved and committed before any utility script is handled,
                    // so it stays saved even if the batch below throws, and then its Id is never
                    // returned.
                    _script.Id = _serverScriptManager.Save(_script, _usedScriptsToAdd, _usedScriptsToRemove, _finishEditMode, userRightsInProject).Id;

                    scope.Commit();
                }

                // A null list skips the batch entirely.
                if (_utilityScripts != null)
                {
                    BatchOperationException exception = new BatchOperationException();
                    // Each utility script gets its own rights check and its own scope, so a
                    // failure in one does not undo the saves of the others; every failure is
                    // sorted into a list on one BatchOperationException.
                    foreach (Script script in _utilityScripts)
                    {
                        try
                        {

                            UserRightsForBaseObject userRightsForScript = ServerRightsManager.GetUserRightsForBaseObjectById(script.Id);
                            checkResult = userRightsForScript.AllowEditItem();
                            
                            using (ReadWriteSessionScope scope = new ReadWriteSessionScope())
                            {
                                if (checkResult == PermissionCheckResult.Allowed)
                                {
                                    // Utility scripts are saved with the project rights of the
                                    // main script and without dependency changes.
                                    _serverScriptManager.Save(script, null, null, _finishEditMode, userRightsInProject);
                                }
                                else
                                {
                                    // A denied script is not saved but recorded; the empty scope
                                    // is still committed.
                                    exception.DeniedObjects.Add(script);
                                }
                            scope.Commit();
                            }
                        }
                        catch (ObjectLockedException oe)
                        {
                            exception.LockedObjects.Add(new ObjectUserHolder(script, oe.LockingUser));
                        }
                        catch (ObjectNotFoundException)
                        {
                            exception.RecycledObjects.Add(script);
                        }
                        catch (Exception)
                        {
                            exception.OtherIssueObjects.Add(script);
                        }
                    }
                    // The batch exception is thrown only once every script has been tried and at
                    // least one landed in any of the four lists.
                    if (exception.OtherIssueObjects.Count > 0 ||
                        exception.LockedObjects.Count > 0 ||
                        exception.RecycledObjects.Count > 0 ||
                        exception.DeniedObjects.Count > 0)
                    {
                        throw exception;
                    }
                }

                return _script.Id;
            }
            else
                throw new PermissionException(PermissionExceptionType.NotAllowed);
        }

        public void SaveScripts(IList<Script> _utilityScripts, bool _finishEditMode)
        {
            // Requires at least one script: the project rights come from the first script and are
            // used for every save in the batch.
            UserRightsInProject userRightsInProject = ServerRightsManager.GetUserRightsInProject(_utilityScripts[0].ProjectId);

            BatchOperationException exception = new BatchOperationException();
            // Same per-script handling as the utility loop in SaveScript: each script has its own
            // scope and failures are gathered rather than stopping the loop.
            foreach (Script script in _utilityScripts)
            {
                try
                {
                    UserRightsForBaseObject userRightsForScript = ServerRightsManager.GetUserRightsForBaseObjectById(script.Id);
                    PermissionCheckResult checkResult = userRightsForScript.AllowEditItem();
                    using (ReadWriteSessionScope scope = new ReadWriteSessionScope())
                    {
                        if (checkResult == PermissionCheckResult.Allowed)
                        {
                            _serverScriptManager.Save(script, null, null, _finishEditMode, userRightsInProject);
                        }
                        else
                        {
                            exception.DeniedObjects.Add(script);
                        }
                        scope.Commit();
                    }
                }
                catch (ObjectLockedException oe)
                {
                    exception.LockedObjects.Add(new ObjectUserHolder(script, oe.LockingUser));
                }
                catch (ObjectNotFoundException)
                {
                    exception.RecycledObjects.Add(script);
                }
                catch (Exception e)
                {
                    exception.OtherIssueObjects.Add(script);
                    // This batch path logs unexpected failures before recording them.
                    _Log.Error("Exception while saving script in batch", e);
                }
            }
            if (exception.OtherIssueObjects.Count > 0 ||
                exception.LockedObjects.Count > 0 ||
                exception.RecycledObjects.Count > 0 ||
                exception.DeniedObjects.Count > 0)
            {
                throw exception;
            }
        }

        public void DeleteScript(int _scriptId, bool _moveToRecycleBin)
        {
            UserRightsForBaseObject thisObject = ServerRightsManager.GetUserRightsForBaseObjectById(_scriptId);
            // Deletion needs the delete right on the script itself.
            PermissionCheckResult checkResult = thisObject.AllowDeleteItem();
            if (checkResult == PermissionCheckResult.Allowed)
            {
                using (ReadWriteSessionScope scope = new ReadWriteSessionScope())
                {
                    BaseObjectLockingManager lockingMgr = new BaseObjectLockingManager();
                    // The edit-mode check of the locking manager runs inside the same scope,
                    // before the delete call.
                    lockingMgr.IsObjectEditModeFree(_scriptId);

                    // _moveToRecycleBin is passed through and decides whether the script goes to
                    // the recycle bin.
                    ServerScriptManager.DeleteScript(_scriptId, _moveToRecycleBin, false, thisObject.UserId);
                    scope.Commit();
                }
            }
            else
            {
                throw new PermissionException(PermissionExceptionType.NotAllowed);
            }
        }

        public void GetUsageCountsForScripts(List<int> _scriptIds, int _projectId, out long _testCaseCount, out long _scriptCount)
        {
            UserRightsInProject userRightsInProject = ServerRightsManager.GetUserRightsInProject(_projectId);
            // Starts at Allowed and ANDs in the view-content result for each Id, so every script
            // must be viewable; an empty list leaves the result Allowed.
            PermissionCheckResult checkResult = PermissionCheckResult.Allowed;
            foreach (int _scriptId in _scriptIds)
            {
                UserRightsForBaseObject userRights = ServerRightsManager.GetUserRightsForBaseObjectById(_scriptId);
                checkResult = UserRightsContainer.And(checkResult, userRights.AllowViewContent());
            }
            if (checkResult == PermissionCheckResult.Allowed)
            {
                using (new ReadOnlySessionScope())
                {
                    // Both counts are filled by the data manager for the given scripts within the
                    // project.
                    ScriptDataManager.GetTestCaseCountForScripts(_scriptIds, _projectId, out _testCaseCount, out _scriptCount);
                }
            }
            else
            {
                throw new PermissionException(checkResult);
            }
        }

        public IList<aquaThinBaseObject> GetTestCasesUsingScript(int _scriptId)
        {
            // Viewing the script's content is the only right checked before its using test cases
            // are listed.
            PermissionCheckResult checkResult = ServerRightsManager.GetUserRightsForBaseObjectById(_scriptId).AllowViewContent();
            if (checkResult == PermissionCheckResult.Allowed)
            {
                using (new ReadOnlySessionScope())
                {
                    return ScriptDataManager.GetTestCasesUsingScript(_scriptId);
                }
            }
            else
                throw new PermissionException(checkResult);
        }

        #endregion

        #region Fields
        /// <summary>
        /// One static logger shared by all instances, used by the batch save.
        /// </summary>
        private static ILog _Log = LogManager.GetLogger(typeof(ScriptManager));
        #endregion
	}
}
