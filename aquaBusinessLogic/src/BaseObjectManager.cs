/*
 * Serves remote requests about base objects: reading, locking for edit, updating fields, deleting,
 * copying, reordering and starting batch jobs. Almost every public method first gets the caller's
 * rights from the rights manager and throws a PermissionException or filters results when the
 * check fails. Only after that does it open an NHibernate session scope and do the work, either
 * through the static data managers and locking manager or by delegating to the injected
 * server-side manager. The batch methods only check a rights gate and then hand a task object to
 * the long-running task manager, which returns a task info instead of a result. Instances keep no
 * per-call state beyond the injected dependencies and a static logger, and each call opens and
 * closes its own scopes.
 */
using aqua.BusinessLogic.ServerSide;
using aqua.BusinessLogic.ServerSide.LongRunningTask;
using aqua.CrossProject;
using aqua.Dto;
using aqua.Dto.Attachments;
using aqua.Dto.BaseObject;
using aqua.Dto.Customization;
using aqua.Dto.FolderCaching;
using aqua.Dto.History;
using aqua.Dto.Interfaces;
using aqua.Dto.RightsManagement;
using aqua.Exceptions;
using aqua.Fields;
using aqua.Fields.Update;
using aqua.Interfaces;
using aqua.LongRunningTask;
using aqua.Remoting;
using aqua.Utils;
using aqua.Utils.Extensions;
using aqua.Workflow.Engine;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace aqua.BusinessLogic
{
	[ExposeRemotingAttribute(SoapUrl = "BaseObjectManager.soap")]
	public class BaseObjectManager : MarshalByRefObject, IBaseObjectManager
	{
		private static ILog _Log = LogManager.GetLogger(typeof(BaseObjectManager));

		/// <summary>
		/// Rights lookups here are the entry gate of every public method. Their results carry the
		/// session and user ids that the locking calls need.
		/// </summary>
		private readonly ServerSide.IServerRightsManager _serverRightsManager;
		private readonly ServerSide.LongRunningTask.IServerLongRunningTaskManager _serverLongRunningTaskManager;
		private readonly DataAccess.NHibernateSupport.ISessionScopeProvider _sessionScopeProvider;
		private readonly DataAccess.IBaseObjectDataManager _baseObjectDataManager;
		private readonly IServerBaseObjectManager _serverBaseObjectManager;

		/// <summary>
		/// Constructor used when dependencies are injected. It stores them unchanged and checks
		/// none of them.
		/// </summary>
		public BaseObjectManager(ServerSide.IServerRightsManager serverRightsManager, ServerSide.LongRunningTask.IServerLongRunningTaskManager serverLongRunningTaskManager, DataAccess.NHibernateSupport.ISessionScopeProvider sessionScopeProvider, DataAccess.IBaseObjectDataManager baseObjectDataManager, IServerBaseObjectManager serverBaseObjectManager)
		{
			_serverRightsManager = serverRightsManager;
			_serverLongRunningTaskManager = serverLongRunningTaskManager;
			_sessionScopeProvider = sessionScopeProvider;
			_baseObjectDataManager = baseObjectDataManager;
			_serverBaseObjectManager = serverBaseObjectManager;
		}

		/// <summary>
		/// Resolves every dependency from the global service locator, so the provider must be
		/// configured before this constructor runs. GetRequiredService throws if any of the five
		/// services is not registered.
		/// </summary>
		public BaseObjectManager()
			: this(
				DI.ServiceLocator.ServiceProvider.GetRequiredService<ServerSide.IServerRightsManager>(),
				DI.ServiceLocator.ServiceProvider.GetRequiredService<ServerSide.LongRunningTask.IServerLongRunningTaskManager>(),
				DI.ServiceLocator.ServiceProvider.GetRequiredService<DataAccess.NHibernateSupport.ISessionScopeProvider>(),
				DI.ServiceLocator.ServiceProvider.GetRequiredService<DataAccess.IBaseObjectDataManager>(),
				DI.ServiceLocator.ServiceProvider.GetRequiredService<IServerBaseObjectManager>())
		{
		}

		/// <summary>
		/// Releases the caller's edit lock only when edit rights are allowed. If they are denied,
		/// the method returns without doing anything and throws nothing.
		/// </summary>
		public void CancelEditMode(int _id)
		{
			var operationRights = _serverRightsManager.GetUserRightsForBaseObjectById(_id);
			if (operationRights.AllowEditItem() == PermissionCheckResult.Allowed)
			{
				// Releasing the lock changes stored lock state, so it runs in a read-write scope,
				// and the change is kept only once Commit is reached.
				using (var tran = new DataAccess.NHibernateSupport.ReadWriteSessionScope())
				{
					var lockingService = new ServerSide.BaseObjectLockingManager();
					lockingService.CancelEditMode(_id, operationRights.SessionId, operationRights.UserId);
					tran.Commit();
				}
			}
		}
		
		/// <summary>
		/// Unlike CancelEditMode, this does not test the permission result. The rights object is
		/// used only to supply the session id and user id that identify whose lock to finish.
		/// </summary>
		public void FinishEditMode(int _id)
		{
			var operationRights = _serverRightsManager.GetUserRightsForBaseObjectById(_id);
			using (var tran = _sessionScopeProvider.CreateReadWriteSessionScope())
			{
				var lockingService = new ServerSide.BaseObjectLockingManager();
				lockingService.FinishEditMode(_id, operationRights.SessionId, operationRights.UserId);
				tran.Commit();
			}
		}

		/// <summary>
		/// Applies per-object field updates in a single transaction and returns the id and type of
		/// each object that was actually changed. Objects that are in the recycle bin, locked by
		/// someone, or not updatable with the caller's rights are collected. If any exist and
		/// _ignoreLocked is false, a BatchOperationException is thrown listing them. Otherwise they
		/// are skipped and left out of the result.
		/// </summary>
		public IList<IdTypeHolder> UpdateBaseObjectProperties(FieldUpdateSet _updateSet, bool _ignoreLocked)
		{
			var objectIds = new List<int>(_updateSet.Updates.Keys);

			var updatedObjectsResult = new List<IdTypeHolder>();

			// An empty update set still goes through a customer-level rights lookup, and its
			// result is discarded. The method then returns an empty list without opening a
			// session.
			if (objectIds.Count <= 0)
			{
				_serverRightsManager.GetUserRightsInCustomerWithoutProjectPermissions();
				return updatedObjectsResult;
			}

			// Batch-edit rights are demanded only when more than one object is involved. A single
			// object relies on the per-object checks in IsFieldUpdateAllowed alone. The first
			// denied id aborts the call before anything is loaded.
			if (objectIds.Count > 1)
			{
				foreach (var id in objectIds)
				{
					var check = _serverRightsManager.GetUserRightsForBaseObjectById(id).AllowBatchEditItem();
					if (check != PermissionCheckResult.Allowed)
					{
						throw new PermissionException(check);
					}
				}
			}

			// The object type and project template are taken from the first id only. Every object
			// in the set is therefore resolved against the field set of that one project.
			ProjectTemplate template;
			ObjectType type;
			using (new DataAccess.NHibernateSupport.ReadOnlySessionScope())
			{
				var firstBaseObject = DataAccess.BaseObjectDataManager.GetThinBaseObject(objectIds[0]);
				type = firstBaseObject.ObjectType;
				template = DataAccess.Caching.ProjectCache.Instance.GetCompleteProjectTemplateByProject(
					firstBaseObject.ProjectId);
			}

			IWorkflowFieldSetInfo wffsi = new WorkflowBaseObjectFieldSetInfo(type, template);
			var fields = new ReferenceFieldSet(template);
			// Rights are taken from the project of the first object and then applied to every
			// object in the set.
			var operationRights = _serverRightsManager.GetUserRightsInProjectByBaseObjectId(objectIds[0]);
			var lockedObjects = new List<ObjectUserHolder>();
			var allowedObjects = new List<aquaThinBaseObject>();
			var recycleBinObjects = new List<aquaThinBaseObject>();
			// Set whenever an object is skipped for any of the three reasons. Together with
			// _ignoreLocked it decides whether the whole call fails.
			var foundsObjectInvolved = false;

			// Snapshot of each object, loaded in a separate read-only session with its mind maps
			// initialized. The updaters are applied to these snapshot instances, while the
			// read-write session loads its own copies.
			IDictionary<int, aquaBaseObject> oldBos = new Dictionary<int, aquaBaseObject>();

			using (new DataAccess.NHibernateSupport.ReadOnlySessionScope())
			{
				// Keys come from the update dictionary, so ids are unique and oldBos.Add cannot
				// hit a duplicate key.
				IList<aquaBaseObject> basedObjects = DataAccess.BaseObjectDataManager.GetBaseObjects(objectIds);

				foreach (var bo in basedObjects)
				{
					DataAccess.MindMapDataManager.InitializeMindMaps(bo);
					oldBos.Add(bo.Id, bo);
				}
			}

			using (var tran = new DataAccess.NHibernateSupport.ReadWriteSessionScope())
			{
				IList<aquaBaseObject> baseObjects = DataAccess.BaseObjectDataManager.GetBaseObjects(objectIds);

				var userInfo = DataAccess.UserDataManager.GetUserInfo(operationRights.UserId, false);

				foreach (var bo in baseObjects)
				{
					// A failed rights check sends the object to the allowedObjects list. Despite
					// its name, that list is the group reported as "no access" in the exception.
					if (IsFieldUpdateAllowed(operationRights, bo, _updateSet.Updates[bo.Id]))
					{
						if (bo.InRecycleBin)
						{
							recycleBinObjects.Add(bo);
							foundsObjectInvolved = true;
						}
						else
						{
							var lockingService = new ServerSide.BaseObjectLockingManager();
							// A lock held by anyone, including the caller, counts as locked here
							// and stops the update for that object.
							var boLock = lockingService.GetExistingLock(bo.Id);

							if (boLock != null)
							{
								lockedObjects.Add(new ObjectUserHolder(bo, boLock.Owner));
								foundsObjectInvolved = true;
							}
							else
							{
								// newBo is the object loaded in the read-write session, before any
								// updates. settersMap is the read-only snapshot that receives the
								// updates. Both are handed to the history and notification calls
								// below.
								var newBo = bo;

								var settersMap = oldBos[bo.Id];
								var resolver = new ServerFieldUpdaterItemResolver(settersMap.ProjectId);

								// apply field updaters
								foreach (var updater in _updateSet.Updates[settersMap.Id])
								{
									// Only regular-field updaters are resolved against the field
									// set and may be skipped. Any other updater, such as an
									// enclosure updater, goes straight to ApplyUpdate.
									if (updater.UpdatesRegularField)
									{
										var field = fields.GetFieldByBaseObjectPropertyName(updater.FieldName, settersMap.ObjectType);
										if (field == null)
										{
											_Log.WarnFormat("There is a field updater for the field {0}, but the field could not be found in the field set. Skipping this update.", updater.FieldName);
											continue;
										}

										// With UpdateOnlyIfEmpty, a field that already holds a
										// non-empty value is left untouched. The emptiness check
										// uses the workflow field set info built from the first
										// object's type and template.
										if (updater.UpdateOnlyIfEmpty &&
											!WorkflowProcessor.CheckFieldIsEmpty(field.PropertyName,
											ReflectionHelper.SafeGetPropertyValue<object>(settersMap, updater.FieldName), wffsi))
										{
											continue;
										}
									}
									updater.ApplyUpdate(settersMap, resolver);
								}

								// OnSave runs after all updaters, so the audit data it records
								// reflects the caller set up in userInfo.
								settersMap.OnSave(userInfo);

								// preserve the bo state before the updates for the history later
								var oldState = ServerSide.ServerHistoryManager.CreateHistoryEntryForModifiedBaseObject(operationRights.UserId, settersMap, newBo);

								// Merge copies the updated snapshot's state into the read-write
								// session. Notifications and simple history then compare that
								// state against newBo.
								tran.Merge(settersMap);

								ServerSide.ServerNotificationManager.NotifyBaseObjectChangedProperties(newBo, settersMap, oldState, operationRights.UserId);

								ServerSide.ServerSimpleHistoryManager.SaveItemSimpleHistory(newBo, settersMap);

								updatedObjectsResult.Add(new Dto.IdTypeHolder(newBo.Id, newBo.ObjectType));
							}
						}
					}
					else
					{
						allowedObjects.Add(bo);
						foundsObjectInvolved = true;
					}
				}

				// The exception is thrown before Commit, so none of the merged updates in this
				// transaction are committed. This includes objects that were processed
				// successfully.
				if (!_ignoreLocked && foundsObjectInvolved)
				{
					throw new BatchOperationException("Objects locked or no access", lockedObjects, allowedObjects, recycleBinObjects, null);
				}

				tran.Commit();
			}

			return updatedObjectsResult;
		}

		/// <summary>
		/// An update list is allowed only if every kind of change it contains is permitted. Status
		/// changes need AllowEditStatus, and any other field change needs AllowEditFields. An empty
		/// list passes every check and returns true.
		/// </summary>
		private bool IsFieldUpdateAllowed(ServerSide.Objects.UserRightsInProject _operationRights, aquaBaseObject _bo, IList<FieldUpdater> _updates)
		{
			if (_updates.Any(fu => fu.FieldName == ReferenceFieldSet.BaseObjectPropertyStatus) && _operationRights.AllowEditStatus(_bo) != PermissionCheckResult.Allowed)
			{
				return false;
			}

			if (_updates.Any(fu => fu.FieldName != ReferenceFieldSet.BaseObjectPropertyStatus) && _operationRights.AllowEditFields(_bo) != PermissionCheckResult.Allowed)
			{
				return false;
			}

			// An enclosure updater also needs field-edit rights. It is tested on its own, in
			// addition to the field-name check above.
			if (_updates.Any(fu => fu is NewEnclosureUpdater) && _operationRights.AllowEditFields(_bo) != PermissionCheckResult.Allowed)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Deletes objects one by one, each in its own transaction. An object denied or locked only
		/// affects itself, and earlier deletions stay committed. Rights come from the first id's
		/// project and are applied to all ids.
		/// </summary>
		public BatchOperationResult DeleteBaseObjects(IList<int> _ids, bool _moveToRecycleBin)
		{
			if (_ids != null && _ids.Count > 0)
			{
				var operationRights = _serverRightsManager.GetUserRightsInProjectByBaseObjectId(_ids[0]);

				IList<IdTypeHolder> successfulObjects = new List<IdTypeHolder>();
				IList<ObjectUserHolder> lockedObjects = new List<ObjectUserHolder>();
				IList<aquaThinBaseObject> permissionDeniedObjects = new List<aquaThinBaseObject>();

				foreach (var id in _ids)
				{
					using (var tran = new DataAccess.NHibernateSupport.ReadWriteSessionScope())
					{
						// The object is loaded before the try block, so it is available in the
						// catch to build the locked-object entry.
						var bo = DataAccess.BaseObjectDataManager.GetBaseObject(id);
						try
						{
							if (operationRights.AllowDeleteItem(bo) == PermissionCheckResult.Allowed)
							{
								var lockingManager = new ServerSide.BaseObjectLockingManager();
								// When the object is locked, this call throws
								// ObjectLockedException, which skips the type-specific deletion,
								// the success entry and Commit.
								lockingManager.IsObjectEditModeFree(id); // test for locking
								// The type picks the server manager that performs the deletion.
								// Each one receives the recycle-bin flag and the acting user id.
								if (bo.ObjectType == ObjectType.Defect)
								{
									ServerSide.ServerDefectManager.DeleteDefect(id, _moveToRecycleBin, false, operationRights.UserId);
								}
								else if (bo.ObjectType == ObjectType.Requirement)
								{
									ServerSide.ServerRequirementManager.DeleteRequirementFromStructure(id, _moveToRecycleBin, false, operationRights.UserId);
								}
								else if (bo.ObjectType == ObjectType.TestCase)
								{
									ServerSide.ServerTestCaseManager.DeleteTestCase(id, _moveToRecycleBin, false, operationRights.UserId);
								}
								else if (bo.ObjectType == ObjectType.TestScenario)
								{
									ServerSide.ServerTestScenarioManager.DeleteTestScenario(id, _moveToRecycleBin, false, operationRights.UserId);
								}
								else if (bo.ObjectType == ObjectType.Script)
								{
									ServerSide.ServerScriptManager.DeleteScript(id, _moveToRecycleBin, false, operationRights.UserId);

								}

								successfulObjects.Add(new IdTypeHolder(id, bo.ObjectType));

								tran.Commit();
							}
							else
							{
								permissionDeniedObjects.Add(bo);
							}
						}
						catch (ObjectLockedException exc)
						{
							// The locked-object list is deduplicated by locked id. For example,
							// two requested items that are both blocked by lock 42 produce a
							// single entry for 42.
							var found = false;

							foreach (var ouh in lockedObjects)
							{
								if (ouh.Object.Id == exc.LockedObjectId)
								{
									found = true;
									break;
								}
							}

							if (!found)
							{
								// The exception may name a different object than the one being
								// deleted. In that case the locked object itself is loaded so the
								// report shows the actual lock holder's target.
								if (bo.Id == exc.LockedObjectId)
								{
									lockedObjects.Add(new ObjectUserHolder(bo, exc.LockingUser));
								}
								else
								{
									// it was in a catalogue or a historic version. We have to get this object instead.
									var lockedObject = DataAccess.BaseObjectDataManager.GetThinBaseObject(
										exc.LockedObjectId);

									lockedObjects.Add(new ObjectUserHolder(lockedObject, exc.LockingUser));
								}
							}
						}
					}
				}

				return new BatchOperationResult(successfulObjects, lockedObjects, permissionDeniedObjects);
			}

			// A null or empty id list performs only a customer-level rights lookup and returns
			// null, not an empty result.
			_serverRightsManager.GetUserRightsInCustomerWithoutProjectPermissions();
			return null;
		}

		/// <summary>
		/// Throws PermissionException unless view rights are allowed. The read itself is delegated
		/// inside a read-only scope.
		/// </summary>
		public aquaThinBaseObject GetThinBaseObject(int _id)
		{
			var check = _serverRightsManager.GetUserRightsForBaseObjectById(_id).AllowViewContent();
			if (check == PermissionCheckResult.Allowed)
			{
				using (_sessionScopeProvider.CreateReadOnlySessionScope())
				{
					return _serverBaseObjectManager.GetThinBaseObject(_id);
				}
			}
			else
			{
				throw new PermissionException(check);
			}
		}

		/// <summary>
		/// All-or-nothing: every object must be viewable under the rights of the first id's
		/// project, and the first denied object throws for the whole call. An empty list still
		/// performs a customer-level rights lookup and returns an empty list.
		/// </summary>
		public IList<aquaThinBaseObject> GetThinBaseObjects(IList<int> _ids)
		{
			if (_ids.Count > 0)
			{
				var operationRights = _serverRightsManager.GetUserRightsInProjectByBaseObjectId(_ids[0]);

				using (new DataAccess.NHibernateSupport.ReadOnlySessionScope())
				{
					var baseObjects = DataAccess.BaseObjectDataManager.GetThinBaseObjects(_ids);
					foreach (var item in baseObjects)
					{
						var check = operationRights.AllowViewContent(item.ObjectType, item.ProjectFolderId);
						if (check != PermissionCheckResult.Allowed)
						{
							throw new PermissionException(check);
						}
					}

					return baseObjects;
				}
			}
			else
			{
				_serverRightsManager.GetUserRightsInCustomerWithoutProjectPermissions();
				return new List<aquaThinBaseObject>();
			}
		}

		/// <summary>
		/// Unlike GetThinBaseObjects, this uses customer-wide rights, so the ids may belong to
		/// several projects. Objects the caller cannot view are dropped silently instead of causing
		/// an exception.
		/// </summary>
		public IList<aquaThinBaseObject> GetAccessibleThinBaseObjects(IList<int> _ids)
		{
			if (_ids.Count > 0)
			{
				var operationRights = _serverRightsManager.GetUserRightsInCustomer();

				using (new DataAccess.NHibernateSupport.ReadOnlySessionScope())
				{
					var baseObjects = DataAccess.BaseObjectDataManager.GetThinBaseObjects(_ids);
					return baseObjects.Where(bo => operationRights.AllowViewContent(bo.ProjectId, bo.ProjectFolderId, bo.ObjectType) == PermissionCheckResult.Allowed).ToList();
				}
			}
			else
			{
				return new List<aquaThinBaseObject>();
			}
		}
		
		/// <summary>
		/// Returns nothing. The lock check is expected to signal a locked object by throwing, and
		/// the customer-level rights lookup at the end runs for both empty and non-empty lists.
		/// </summary>
		public void AreObjectEditModeFree(IList<int> _objectIds)
		{
			if (_objectIds.Count > 0)
			{
				var operationRights = _serverRightsManager.GetUserRightsInProjectByBaseObjectId(_objectIds[0]);

				using (new DataAccess.NHibernateSupport.ReadOnlySessionScope())
				{
					var lockingManager = new ServerSide.BaseObjectLockingManager();
					lockingManager.AreObjectEditModeFreeWithUsers(new List<int>(_objectIds));
				}
			}

			_serverRightsManager.GetUserRightsInCustomerWithoutProjectPermissions();
		}

		/// <summary>
		/// Copies objects into a target folder, or into the project root when
		/// _targetProjectFolderId is 0. Rights are resolved for both the source and target
		/// projects, and the target user is loaded to perform the copy.
		/// </summary>
		public void CopyObjects(IList<int> _toCopy, int _sourceProjectId, int _targetProjectFolderId, int _targetProjectId, CopyOptions? _copyOptions, ConversionConfiguration _conversionConfiguration)
		{
			if (_toCopy == null || _toCopy.Count == 0)
			{
				throw new ArgumentException("List of objects cannot be empty");
			}
			var sourceProjectUserRights = _serverRightsManager.GetUserRightsInProject(_sourceProjectId);

			ServerSide.Objects.UserRightsInProject targetProjectUserRights = null;

			// A folder id of 0 means no folder, so rights are looked up by project. Any other
			// value derives the project from the folder.
			if (_targetProjectFolderId == 0)
			{
				targetProjectUserRights = _serverRightsManager.GetUserRightsInProject(_targetProjectId);
			}
			else
			{
				targetProjectUserRights = _serverRightsManager.GetUserRightsInProjectByProjectFolder(_targetProjectFolderId);
			}

			User user;
			using (new DataAccess.NHibernateSupport.ReadOnlySessionScope())
			{
				user = DataAccess.UserDataManager.GetUserInfo(targetProjectUserRights.UserId, false);
			}

			// The GUID is a unique key for this call's registration with the folder-delete
			// blocker, so the finally block can remove exactly this registration.
			var guid = Guid.NewGuid().ToString();

			try
			{
				// While registered, the target folder is marked as in use by a long-running
				// operation. The finally block unregisters it even if the copy throws.
				LongRunningTaskDeleteFolderBlocker.Instance.AddFolder(_targetProjectId, _targetProjectFolderId, guid);

				// The three out results of the copy are discarded. This method only reports
				// failure through exceptions.
				_serverBaseObjectManager.CopyObjects(_toCopy, sourceProjectUserRights, _sourceProjectId, targetProjectUserRights, _targetProjectFolderId, _targetProjectId, _copyOptions, _conversionConfiguration, user, true, true, out _, out _, out _);
			}
			finally
			{
				LongRunningTaskDeleteFolderBlocker.Instance.RemoveFolder(guid);
			}
		}
		
		/// <summary>
		/// A missing object is reported as DeniedPermissions, so callers cannot tell a missing
		/// object from a forbidden one.
		/// </summary>
		public PermissionCheckResult IsThinBaseObjectAccessible(int _id)
		{
			try
			{
				return _serverRightsManager.GetUserRightsForBaseObjectById(_id).AllowViewContent();
			}
			catch (ObjectNotFoundException)
			{
				return PermissionCheckResult.DeniedPermissions;
			}
		}

		/// <summary>
		/// Reports accessibility as a value instead of throwing. A denied result, a
		/// PermissionException and a missing object all become a no-permission result. Only
		/// viewable objects are loaded to fill in details.
		/// </summary>
		public BaseObjectAccessibility CheckBaseObjectAccessibility(int _id)
		{
			try
			{
				var result = _serverRightsManager.GetUserRightsForBaseObjectById(_id).AllowViewContent();

				if (result != PermissionCheckResult.Allowed)
				{
					return BaseObjectAccessibility.CreateFromNoPermission(_id, result);
				}

				using (new DataAccess.NHibernateSupport.ReadOnlySessionScope())
				{
					return BaseObjectAccessibility.CreateFromAquaBaseObject(DataAccess.BaseObjectDataManager.GetThinBaseObject(_id), result);
				}
			}
			catch (PermissionException)
			{
				return BaseObjectAccessibility.CreateFromNoPermission(_id, PermissionCheckResult.DeniedPermissions);
			}
			catch (ObjectNotFoundException)
			{
				return BaseObjectAccessibility.CreateFromNoPermission(_id, PermissionCheckResult.DeniedPermissions);
			}
		}

		/// <summary>
		/// Needs project rights for _projectId. The caller's user record is loaded in its own
		/// read-only scope, and the version creation is delegated without opening a scope here.
		/// </summary>
		public void CreateNewVersionsOfObjects(int _projectId, IList<int> _objectIds, int _newVersionFieldValueId, CopyOptions? _options)
		{
			if (_objectIds == null || _objectIds.Count == 0)
			{
				throw new ArgumentException("List of objects cannot be empty");
			}

			var operationRights = _serverRightsManager.GetUserRightsInProject(_projectId);

			User user;
			using (new DataAccess.NHibernateSupport.ReadOnlySessionScope())
			{
				user = DataAccess.UserDataManager.GetUserInfo(operationRights.UserId, false);
			}

			// call Impl method
			_serverBaseObjectManager.CreateNewVersionsOfObjects(_projectId, operationRights, user, _objectIds, _newVersionFieldValueId, _options);
		}

		/// <summary>
		/// Empty or null id lists are rejected with ArgumentException. The lookup runs inside a
		/// read-only scope after the project rights lookup.
		/// </summary>
		public IDictionary<int, int> GetBaseObjectsWithParticularNewVersion(int _projectId, IList<int> _objectIds, int _newVersionFieldValueId)
		{
			if (_objectIds == null || _objectIds.Count == 0)
			{
				throw new ArgumentException("List of objects cannot be empty");
			}

			var operationRights = _serverRightsManager.GetUserRightsInProject(_projectId);

			using (new DataAccess.NHibernateSupport.ReadOnlySessionScope())
			{
				return DataAccess.BaseObjectDataManager.GetBaseObjectsWithParticularNewVersion(_projectId, _objectIds, _newVersionFieldValueId);
			}
		}

		/// <summary>
		/// A null GUID short-circuits to 0 without a database call or any rights lookup.
		/// </summary>
		public int GetIdForBaseObjectGUID(string _guid)
		{
			if (_guid == null)
			{
				return 0;
			}
			using (new DataAccess.NHibernateSupport.ReadOnlySessionScope())
			{
				return DataAccess.BaseObjectDataManager.GetIdForBaseObjectGUID(_guid);
			}
		}

		/// <summary>
		/// Reordering needs sprint-planning rights in the project of the first id, plus edit rights
		/// on every listed object. The first failed check throws before the transaction opens.
		/// </summary>
		public ReorderBaseObjectsResponse ReorderBaseObjects(IList<int> _ids, int _targetObjectId, bool _beforeTarget)
		{
			if (!_ids.IsNullOrEmpty())
			{
				int projectId;
				using (_sessionScopeProvider.CreateReadOnlySessionScope())
				{
					// Only the first object's project is checked for sprint-planning rights. Later
					// ids are covered only by the per-object edit check below.
					var firstId = _ids.First();
					var bo = _baseObjectDataManager.GetThinBaseObject(firstId);
					projectId = bo.ProjectId;
				}
				var userRights = _serverRightsManager.GetUserRightsInCustomer();
				var rightsCheck = userRights.AllowAGSprintPlanningAll(projectId);
				if (rightsCheck != PermissionCheckResult.Allowed)
				{
					throw new PermissionException(rightsCheck);
				}
			}

			foreach (var id in _ids)
			{
				var editRights = _serverRightsManager.GetUserRightsForBaseObjectById(id);
				var check = editRights.AllowEditItem();
				if (check != PermissionCheckResult.Allowed)
				{
					throw new PermissionException(check);
				}
			}

			// The reorder and its commit happen in a single read-write scope, so the result is
			// returned only after it has been committed.
			using (var tran = _sessionScopeProvider.CreateReadWriteSessionScope())
			{
				var result = _serverBaseObjectManager.ReorderBaseObjects(_ids, _targetObjectId, _beforeTarget);

				tran.Commit();

				return result;
			}
		}

		/// <summary>
		/// Two passes: the first verifies that every stored object belongs to _projectId and is
		/// viewable, and the second reads the descriptions. Requested ids with no stored object are
		/// not rejected and simply do not appear in the result.
		/// </summary>
		public GetBaseObjectsPlainTextDescriptionsResponse GetBaseObjectsPlainTextDescriptions(int _projectId, IList<EssentialBaseObjectInformation> _items)
		{
			var projectRights = _serverRightsManager.GetUserRightsInProject(_projectId);

			using (new DataAccess.NHibernateSupport.ReadOnlySessionScope())
			{
				// Ids are deduplicated before loading. For example, items with ids 5, 5 and 7 load
				// the objects 5 and 7.
				var storedObjects = DataAccess.BaseObjectDataManager.GetThinBaseObjects(_items.Select(item => item.Id).Distinct().ToList());
				foreach (var item in storedObjects)
				{
					// An object from another project is denied outright, even if the caller could
					// view it in that project.
					if (item.ProjectId != _projectId)
					{
						throw new PermissionException(PermissionCheckResult.DeniedPermissions);
					}

					var checkResult = projectRights.AllowViewContent(item.ObjectType, item.ProjectFolderId);
					if (checkResult != PermissionCheckResult.Allowed)
					{
						throw new PermissionException(checkResult);
					}
				}
			}

			using (var scope = new DataAccess.NHibernateSupport.ReadOnlySessionScope())
			{
				// The wrapper builds the id condition and binds the ids as query parameters, so no
				// id values are concatenated into the query text.
				var inClause = new DataAccess.Util.SafeInClauseWrapper("bo.Id", _items.Select(item => item.Id).Distinct().ToList(), "ids");

				var q = "select bo.Id, bo.PlainTextDescription from aquaBaseObject bo where " + inClause.WhereClause;

				var query = scope.Session.CreateQuery(q);
				inClause.SetParameters(query);

				var results = query.List<object[]>();
				var retVal = new GetBaseObjectsPlainTextDescriptionsResponse();

				foreach (var resultRow in results)
				{
					// Each row is [id, plain-text description]. Because the ids are distinct, each
					// key is added once and Add does not meet a duplicate.
					retVal.PlainTextDescriptions.Add((int)resultRow[0], (string)resultRow[1]);
				}

				return retVal;
			}
		}

		/// <summary>
		/// Needs view rights. The result starts from the stored object, and lock details are filled
		/// in only when the locking polling cache holds a lock for this id.
		/// </summary>
		public BaseObjectLockingStatus GetBaseObjectLockingStatus(int _id)
		{
			var rightCheck = _serverRightsManager.GetUserRightsForBaseObjectById(_id).AllowViewContent();
			if (rightCheck == PermissionCheckResult.Allowed)
			{
				using (new DataAccess.NHibernateSupport.ReadOnlySessionScope())
				{
					var result = new BaseObjectLockingStatus(DataAccess.BaseObjectDataManager.GetThinBaseObject(_id));
					var lockingCache = ServerSide.ServerLockingPollingCache.Instance;
					// The lock is read from the polling cache, not from the database. An object
					// without a cached lock is reported as not locked.
					var bo = lockingCache.CheckExistingLock<ServerSide.Objects.ObjectLock>(_id);
					if (bo != null)
					{
						result.LockedForEdit = true;
						result.LockingUserId = bo.Owner.Id;
						result.LockingUserFullName = bo.Owner.FullName;
						result.LockingDate = bo.StartTime;
					}
					return result;
				}
			}
			else
			{
				throw new PermissionException(rightCheck);
			}
		}

		/// <summary>
		/// Acquires an edit lock only if the caller holds edit rights and its copy of the object is
		/// still current.
		/// </summary>
		public void StartEditMode(int _id, int _version, bool _ignoreOwnLocks)
		{
			var operationRights = _serverRightsManager.GetUserRightsForBaseObjectById(_id);
			var rightsCheck = operationRights.AllowEditItem();
			if (rightsCheck != PermissionCheckResult.Allowed)
			{
				throw new PermissionException(rightsCheck);
			}
			else
			{
				using (var tran = new DataAccess.NHibernateSupport.ReadWriteSessionScope())
				{
					var baseObject = DataAccess.BaseObjectDataManager.GetBaseObjectVersion(_id);
					// Optimistic check: if the client last saw version 3 and the stored version is
					// now 4, the call throws ObjectModifiedInBetweenException and no lock is
					// taken.
					if (baseObject.Version != _version)
					{
						throw new ObjectModifiedInBetweenException(string.Format("The object {0} has been modified in between", _id));
					}
					else
					{
						// The flag only selects which locking call runs. Both are passed the same
						// session id and user id.
						if (_ignoreOwnLocks)
						{
							var lockingService = new ServerSide.BaseObjectLockingManager();
							lockingService.StartEditMode(_id, operationRights.SessionId, operationRights.UserId);
						}
						else
						{
							var lockingService = new ServerSide.BaseObjectLockingManager();
							lockingService.StartEditModeConsiderOwnLocks(_id, operationRights.SessionId, operationRights.UserId);
						}
						tran.Commit();
					}
				}
			}
		}
				
		/// <summary>
		/// A null or empty list returns an empty list after a customer-level rights lookup.
		/// Otherwise full objects are loaded and those without view rights are dropped without
		/// error.
		/// </summary>
		public IList<aquaBaseObject> GetAccessibleBaseObjects(IList<int> _ids)
		{
			if (_ids == null || _ids.Count == 0)
			{
				_serverRightsManager.GetUserRightsInCustomerWithoutProjectPermissions();
				return new List<aquaBaseObject>();
			}

			var userRights = _serverRightsManager.GetUserRightsInCustomer();

			using (new DataAccess.NHibernateSupport.ReadOnlySessionScope())
			{
				var dtos = DataAccess.BaseObjectDataManager.GetBaseObjects(_ids);
				return dtos.Where(bo => userRights.AllowViewContent(bo) == PermissionCheckResult.Allowed).ToList();
			}
		}

		/// <summary>
		/// Recording migration history needs edit rights on the object. The write is delegated
		/// inside a read-write scope and committed here.
		/// </summary>
		public void RecordMigrationInHistory(int _baseObjectId, string _systemInfo, HostedFile _historyFile)
		{
			var operationRights = _serverRightsManager.GetUserRightsForBaseObjectById(_baseObjectId);
			var rightsCheck = operationRights.AllowEditItem();
			if (rightsCheck != PermissionCheckResult.Allowed)
			{
				throw new PermissionException(rightsCheck);
			}
			else
			{
				using (var tran = new DataAccess.NHibernateSupport.ReadWriteSessionScope())
				{
					_serverBaseObjectManager.RecordMigrationInHistory(operationRights, _baseObjectId, _systemInfo, _historyFile);
					tran.Commit();
				}
			}
		}

		/// <summary>
		/// Checks only the archive right for the request's project and then starts an archive task
		/// selected by filter. The task does the work asynchronously, and the returned info
		/// describes the started task.
		/// </summary>
		public LongRunningTaskInfo BatchOperationArchiveItems(BatchOperationByFilterRequest _request, bool _archivedValue)
		{
			var userRights = _serverRightsManager.GetUserRightsInCustomer();

			var rights = userRights.AllowArchiveItems(_request.ProjectId);
			if (rights != PermissionCheckResult.Allowed)
			{
				throw new PermissionException(rights);
			}
			
			var task = new ServerSide.LongRunningTask.BatchItemUpdate.ArchiveItemsByFilterTask(userRights, _request, _archivedValue);
			return ServerSide.LongRunningTask.ServerLongRunningTaskManager.Execute(task);
		}

		/// <summary>
		/// Same gate as the filter overload. The task works on the explicit item list in the
		/// request.
		/// </summary>
		public LongRunningTaskInfo BatchOperationArchiveItems(BatchOperationByItemListRequest _request, bool _archivedValue)
		{
			var userRights = _serverRightsManager.GetUserRightsInCustomer();
			var rights = userRights.AllowArchiveItems(_request.ProjectId);
			if (rights != PermissionCheckResult.Allowed)
			{
				throw new PermissionException(rights);
			}
			
			return ServerSide.LongRunningTask.ServerLongRunningTaskManager.Execute(new ServerSide.LongRunningTask.BatchItemUpdate.ArchiveItemsByItemListTask(userRights, _request, _archivedValue));
		}


		/// <summary>
		/// Folder 0 is passed, so the delete right is checked across any subfolder of the project
		/// for the request's object type, not for a specific folder.
		/// </summary>
		public LongRunningTaskInfo BatchOperationDeleteItems(BatchOperationByFilterRequest _request)
		{
			var userRights = _serverRightsManager.GetUserRightsInCustomer();
			
			var rights = userRights.AllowDeleteItemAnySubfolderGenerous(_request.ProjectId, 0, _request.ObjectType);
			if (rights != PermissionCheckResult.Allowed)
			{
				throw new PermissionException(rights);
			}
			return ServerSide.LongRunningTask.ServerLongRunningTaskManager.Execute(new ServerSide.LongRunningTask.BatchItemUpdate.DeleteItemsByFilterTask(userRights, _request));
		}

		public LongRunningTaskInfo BatchOperationDeleteItems(BatchOperationByItemListRequest _request)
		{
			var userRights = _serverRightsManager.GetUserRightsInCustomer();
			
			var rights = userRights.AllowDeleteItemAnySubfolderGenerous(_request.ProjectId, 0, _request.ObjectType);
			if (rights != PermissionCheckResult.Allowed)
			{
				throw new PermissionException(rights);
			}
			return ServerSide.LongRunningTask.ServerLongRunningTaskManager.Execute(new ServerSide.LongRunningTask.BatchItemUpdate.DeleteItemsByItemListTask(userRights, _request));
		}

		/// <summary>
		/// Moving is gated by the right to create items of the request's object type in the target
		/// folder, not by a delete or edit right on the source items.
		/// </summary>
		public LongRunningTaskInfo BatchOperationMoveItemsInProject(BatchOperationByFilterRequest _request, int _targetFolderId)
		{
			var userRights = _serverRightsManager.GetUserRightsInCustomer();

			var rights = userRights.AllowCreateItem(_request.ProjectId, _targetFolderId, _request.ObjectType);
			if (rights != PermissionCheckResult.Allowed)
			{
				throw new PermissionException(rights);
			}
			return ServerSide.LongRunningTask.ServerLongRunningTaskManager.Execute(new ServerSide.LongRunningTask.BatchItemUpdate.MoveItemsInProjectByFilterTask(userRights, _request, _targetFolderId));
		}

		public LongRunningTaskInfo BatchOperationMoveItemsInProject(BatchOperationByItemListRequest _request, int _targetFolderId)
		{
			var userRights = _serverRightsManager.GetUserRightsInCustomer();

			var rights = userRights.AllowCreateItem(_request.ProjectId, _targetFolderId, _request.ObjectType);
			if (rights != PermissionCheckResult.Allowed)
			{
				throw new PermissionException(rights);
			}
			return ServerSide.LongRunningTask.ServerLongRunningTaskManager.Execute(new ServerSide.LongRunningTask.BatchItemUpdate.MoveItemsInProjectByItemListTask(userRights, _request, _targetFolderId));
		}

		/// <summary>
		/// Copy overloads use the injected task manager, while the archive, delete and move
		/// overloads call the static ServerLongRunningTaskManager.Execute.
		/// </summary>
		public LongRunningTaskInfo BatchOperationCopyItemsInProject(BatchOperationByFilterRequest _request, int _targetFolderId, string _copySuffix)
		{
			var userRights = _serverRightsManager.GetUserRightsInCustomer();

			var rights = userRights.AllowCreateItem(_request.ProjectId, _targetFolderId, _request.ObjectType);
			if (rights != PermissionCheckResult.Allowed)
			{
				throw new PermissionException(rights);
			}
			var task = new ServerSide.LongRunningTask.BatchItemUpdate.CopyItemsInProjectByFilterTask(userRights, _request, _targetFolderId, _copySuffix);
			return _serverLongRunningTaskManager.Execute(task);
		}

		public LongRunningTaskInfo BatchOperationCopyItemsInProject(BatchOperationByItemListRequest _request, int _targetFolderId, string _copySuffix)
		{
			var userRights = _serverRightsManager.GetUserRightsInCustomer();

			var rights = userRights.AllowCreateItem(_request.ProjectId, _targetFolderId, _request.ObjectType);
			if (rights != PermissionCheckResult.Allowed)
			{
				throw new PermissionException(rights);
			}
			var task = new ServerSide.LongRunningTask.BatchItemUpdate.CopyItemsInProjectByItemListTask(userRights, _request, _targetFolderId, _copySuffix);
			return _serverLongRunningTaskManager.Execute(task);
		}

		/// <summary>
		/// For copies into another project, the create right is checked in the target project and
		/// folder. The source project in the request is not checked here.
		/// </summary>
		public LongRunningTaskInfo BatchOperationCopyItemsToProject(BatchOperationByFilterRequest _request, int _targetFolderId, int _targetProjectId, string _copySuffix)
		{
			var userRights = _serverRightsManager.GetUserRightsInCustomer();

			var rights = userRights.AllowCreateItem(_targetProjectId, _targetFolderId, _request.ObjectType);
			if (rights != PermissionCheckResult.Allowed)
			{
				throw new PermissionException(rights);
			}
			var task = new ServerSide.LongRunningTask.BatchItemUpdate.CopyItemsToProjectByFilterTask(userRights, _request, _targetFolderId, _targetProjectId, _copySuffix);
			return _serverLongRunningTaskManager.Execute(task);
		}

		public LongRunningTaskInfo BatchOperationCopyItemsToProject(BatchOperationByItemListRequest _request, int _targetFolderId, int _targetProjectId, string _copySuffix)
		{
			var userRights = _serverRightsManager.GetUserRightsInCustomer();

			var rights = userRights.AllowCreateItem(_targetProjectId, _targetFolderId, _request.ObjectType);
			if (rights != PermissionCheckResult.Allowed)
			{
				throw new PermissionException(rights);
			}
			var task = new ServerSide.LongRunningTask.BatchItemUpdate.CopyItemsToProjectByItemListTask(userRights, _request, _targetFolderId, _targetProjectId, _copySuffix);
			return _serverLongRunningTaskManager.Execute(task);
		}

		/// <summary>
		/// The filter selects the items. The per-item rights are left to the task itself, as the
		/// comment below explains.
		/// </summary>
		public LongRunningTaskInfo BatchOperationUpdateItemsProperties(BatchOperationByFilterRequest _request, IList<FieldUpdater> _updates)
		{
			var userRights = _serverRightsManager.GetUserRightsInCustomer();
			// this long-running-task is a "dynamic" task, i.e., one cannot know if one would even have the rights to
			// change anything. Therefore only the basic right "AllowProjectAccess" is tested.
			if (!userRights.AllowProjectAccess(_request.ProjectId))
			{
				throw new PermissionException();
			}

			return ServerSide.LongRunningTask.ServerLongRunningTaskManager.Execute(new ServerSide.LongRunningTask.BatchItemUpdate.UpdateItemsPropertiesByFilterTask(userRights, _request, _updates));

		}

		public LongRunningTaskInfo BatchOperationUpdateItemsProperties(BatchOperationByItemListRequest _request, IList<FieldUpdater> _updates)
		{
			var userRights = _serverRightsManager.GetUserRightsInCustomer();
			// this long-running-task is a "dynamic" task, i.e., one cannot know if one would even have the rights to
			// change anything. Therefore only the basic right "AllowProjectAccess" is tested.
			if (!userRights.AllowProjectAccess(_request.ProjectId))
			{
				throw new PermissionException();
			}

			return ServerSide.LongRunningTask.ServerLongRunningTaskManager.Execute(new ServerSide.LongRunningTask.BatchItemUpdate.UpdateItemsPropertiesByItemListTask(userRights, _request, _updates));

		}

		/// <summary>
		/// The untyped request carries no object type, so the distinct types of the listed items
		/// are read first and passed to the task.
		/// </summary>
		public LongRunningTaskInfo BatchOperationUpdateItemsProperties(BatchOperationByItemListRequestUntyped _request, IList<FieldUpdater> _updates)
		{
			var userRights = _serverRightsManager.GetUserRightsInCustomer();
			// this long-running-task is a "dynamic" task, i.e., one cannot know if one would even have the rights to
			// change anything. Therefore only the basic right "AllowProjectAccess" is tested.
			if (!userRights.AllowProjectAccess(_request.ProjectId))
			{
				throw new PermissionException();
			}

			ObjectType[] objectTypesInList;
			using (_sessionScopeProvider.CreateReadOnlySessionScope())
			{
				// Note that the default type is BaseObject, so "distinct" should produce max 6 results
				objectTypesInList = _baseObjectDataManager.GetThinBaseObjects(_request.ItemIds).Select(p => p.ObjectType).Distinct().ToArray();
			}

			
			var task = new ServerSide.LongRunningTask.BatchItemUpdate.UpdateItemsPropertiesByItemListTask(userRights, _request, objectTypesInList, _updates);

			return _serverLongRunningTaskManager.Execute(task);

		}

		/// <summary>
		/// The service provider is passed into the task, so the task resolves its own dependencies
		/// while it runs.
		/// </summary>
		public LongRunningTaskInfo BatchOperationBulkExecutions(BatchOperationBulkExecutionsRequest _request)
		{
			var userRights = _serverRightsManager.GetUserRightsInCustomer();
			// this long-running-task is a "dynamic" task, i.e., one cannot know if one would even have the rights to
			// change anything. Therefore only the basic right "AllowProjectAccess" is tested.
			if (!userRights.AllowProjectAccess(_request.ProjectId))
			{
				throw new PermissionException();
			}

			var sp = DI.ServiceLocator.ServiceProvider;
			var task = new ServerSide.LongRunningTask.BatchItemUpdate.BulkExecutionsTask(userRights, _request, sp);

			return _serverLongRunningTaskManager.Execute(task);
		}

	}
}
