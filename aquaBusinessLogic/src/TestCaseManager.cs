/*
 * Serves test case reads and writes to remote clients. Each public method first asks
 * ServerRightsManager for the current user's rights and throws PermissionException unless the
 * result is Allowed. Only then does it open a session scope and hand the work to the injected data
 * managers or to static helpers. Reads use read-only scopes. Writes use a ReadWriteSessionScope
 * that is committed explicitly, so an exception thrown before Commit leaves the changes
 * uncommitted. Batch reads differ: most check every id and reject the whole call on one denial,
 * while a few filter out the items the user may not view.
 */
using System;
using System.Collections.Generic;
using aqua.BusinessLogic.ServerSide;
using aqua.BusinessLogic.ServerSide.Objects;
using aqua.BusinessLogic.ServerSide.Util;
using aqua.DataAccess;
using aqua.DataAccess.DataFetch;
using aqua.DataAccess.NHibernateSupport;
using aqua.Dto;
using aqua.Dto.Interfaces;
using aqua.Dto.RightsManagement;
using aqua.Dto.TestCases;
using aqua.Dto.TestData;
using aqua.Dto.TestScenarios;
using aqua.Interfaces;
using aqua.Remoting;
using aqua.Utils.Touples;
using aqua.Exceptions;
using aqua.DI;
using Microsoft.Extensions.DependencyInjection;
using NHibernate.Criterion;

namespace aqua.BusinessLogic
{
	/// <summary>
	/// Publishes this class for remoting under the given SOAP URL; being MarshalByRefObject, it
	/// runs on the server and clients call it by reference.
	/// </summary>
	[ExposeRemoting(SoapUrl = "TestCaseManager.soap")]
	public class TestCaseManager : MarshalByRefObject, ITestCaseManager
	{
		/// <summary>
		/// Collaborators are set once in the constructor and never replaced; the static
		/// ServerRightsManager, TestCaseDataManager and ServerTestCaseManager calls below bypass
		/// them.
		/// </summary>
		private readonly ITestCaseDataManager _testCaseDataManager;
		private readonly IServerTestCaseManager _serverTestCaseManager;
		private readonly ISessionScopeProvider _sessionScopeProvider;
		private readonly ITestJobExecutionCustomFieldDataManager _testJobExecutionCustomFieldDataManager;

		public TestCaseManager(ITestCaseDataManager testCaseDataManager, IServerTestCaseManager serverTestCaseManager, ISessionScopeProvider sessionScopeProvider, ITestJobExecutionCustomFieldDataManager testJobExecutionCustomFieldDataManager)
		{
			_testCaseDataManager = testCaseDataManager;
			_serverTestCaseManager = serverTestCaseManager;
			_sessionScopeProvider = sessionScopeProvider;
			_testJobExecutionCustomFieldDataManager = testJobExecutionCustomFieldDataManager;
		}

		/// <summary>
		/// Resolves each dependency from the global ServiceLocator; GetRequiredService throws if a
		/// service is not registered, so construction fails instead of leaving a null field.
		/// </summary>
		public TestCaseManager() : this(
			ServiceLocator.ServiceProvider.GetRequiredService<ITestCaseDataManager>(),
			ServiceLocator.ServiceProvider.GetRequiredService<IServerTestCaseManager>(),
			ServiceLocator.ServiceProvider.GetRequiredService<ISessionScopeProvider>(),
			ServiceLocator.ServiceProvider.GetRequiredService<ITestJobExecutionCustomFieldDataManager>())
		{ }

		/// <summary>
		/// Passes a null client version and discards the deprecation info that comes back.
		/// </summary>
		public TestCase GetTestCaseById(int _id, bool _complete)
		{
			TestCaseDeprecationInfo def;
			return GetTestCaseById(_id, _complete, null, out def);
		}

		/// <summary>
		/// Loads each entry complete and at its own client version; results keep the input order,
		/// and the first id the user may not view throws and discards everything loaded so far.
		/// </summary>
		public IList<Pair<TestCase, TestCaseDeprecationInfo>> GetTestCasesByIds(IList<TestCaseExtendedVersionHolder> _ids)
		{
			IList<Pair<TestCase, TestCaseDeprecationInfo>> ret = new List<Pair<TestCase, TestCaseDeprecationInfo>>();
			foreach (TestCaseExtendedVersionHolder obj in _ids)
			{
				TestCaseDeprecationInfo def;
				TestCase testCase = GetTestCaseById(obj.Id, true, obj.Version, out def);
				ret.Add(new Pair<TestCase, TestCaseDeprecationInfo>(testCase, def));
			}

			return ret;
		}

		public TestCase GetTestCaseById(int _id, bool _complete, ExtendedVersion _clientElementVersion, out TestCaseDeprecationInfo _clientElementDeprecationInfo)
		{
			// View-content permission on the object is the only requirement for reading it.
			PermissionCheckResult permission = ServerRightsManager.GetUserRightsForBaseObjectById(_id).AllowViewContent();
			if (permission != PermissionCheckResult.Allowed)
			{
				throw new PermissionException(permission);
			}
			else
			{
				using (new ReadOnlySessionScope())
				{
					return _serverTestCaseManager.GetTestCaseById(_id, _complete, false, _clientElementVersion, out _clientElementDeprecationInfo, ServerRightsManager.GetCurrentUserID());
				}
			}
		}

		public TestCase GetTestCaseByIdStartEditMode(int _id, bool _complete)
		{
			TestCaseDeprecationInfo def;
			return GetTestCaseByIdStartEditMode(_id, _complete, null, out def);
		}

		/// <summary>
		/// Requires both edit and view rights, combined with UserRightsContainer.And, because the
		/// caller both locks the item and receives its content.
		/// </summary>
		public TestCase GetTestCaseByIdStartEditMode(int _id, bool _complete, ExtendedVersion _clientElementVersion, out TestCaseDeprecationInfo _clientElementDeprecationInfo)
		{
			UserRightsForBaseObject userRights = ServerRightsManager.GetUserRightsForBaseObjectById(_id);
			PermissionCheckResult permission = UserRightsContainer.And(userRights.AllowEditItem(), userRights.AllowViewContent());
			if (permission != PermissionCheckResult.Allowed)
			{
				throw new PermissionException(permission);
			}
			else
			{
				// The edit lock is committed in its own read-write scope before the read, so the
				// lock stays in place even if the following read throws.
				using (ReadWriteSessionScope sessionScope = new ReadWriteSessionScope())
				{
					new BaseObjectLockingManager().StartEditMode(_id, userRights.SessionId, userRights.UserId);
					sessionScope.Commit();
				}
				// The read then runs in a separate read-only scope, created here through the
				// injected provider.
				using (_sessionScopeProvider.CreateReadOnlySessionScope())
				{
					return
						_serverTestCaseManager.GetTestCaseById(_id, _complete, false, _clientElementVersion, out _clientElementDeprecationInfo, ServerRightsManager.GetCurrentUserID());
				}
			}
		}

		/// <summary>
		/// Saves a new or existing test case after the matching permission check and returns its
		/// id.
		/// </summary>
		public int SaveTestCase(TestCase _testCase, bool _finishEditMode)
		{
			UserRightsInProject userRights = ServerRightsManager.GetUserRightsInProjectByBaseObject(_testCase);

			// An Id of 0 marks an unsaved test case; any other value is treated as existing.
			bool isNew = _testCase.Id == 0;
					
			PermissionCheckResult permission;

			if (isNew)
			{
				// A new item needs create rights for its object type in the target project folder,
				// since it has no object rights of its own yet.
				permission = userRights.AllowCreateItem(_testCase.ObjectType, _testCase.ProjectFolderId);
			}
			else
			{
				permission = ServerRightsManager.GetUserRightsForBaseObjectById(_testCase.Id).AllowEditItem();
			}

			if (permission != PermissionCheckResult.Allowed) { throw new PermissionException(permission); }

			using (ReadWriteSessionScope sessionScope = new ReadWriteSessionScope())
			{
				// The id of the saved object is copied back into the caller's DTO, so a new test
				// case (Id 0) leaves with its assigned id.
				_testCase.Id = _serverTestCaseManager.Save(_testCase, _finishEditMode, userRights, isNew, false).Id;
				sessionScope.Commit();
 				return _testCase.Id;
			}
		}

		/// <summary>
		/// Deletion needs delete rights, and the delete runs inside a read-write scope that is
		/// committed only after ServerTestCaseManager.DeleteTestCase returns.
		/// </summary>
		public void DeleteTestCase(int _testCaseId, bool _moveToRecycleBin)
		{
			UserRightsForBaseObject userRights = ServerRightsManager.GetUserRightsForBaseObjectById(_testCaseId);
			PermissionCheckResult permission = userRights.AllowDeleteItem();
			if (permission != PermissionCheckResult.Allowed)
			{
				throw new PermissionException(permission);
			}
			using (ReadWriteSessionScope sessionScope = new ReadWriteSessionScope())
			{
				new BaseObjectLockingManager().IsObjectEditModeFree(_testCaseId);
				
				ServerTestCaseManager.DeleteTestCase(_testCaseId, _moveToRecycleBin, false, userRights.UserId);

				sessionScope.Commit();
			}
		}

		/// <summary>
		/// Stores the execution defaults for one test case and returns the id of the stored record;
		/// without edit rights the flow falls through to the throw at the end.
		/// </summary>
		public int SaveTestCaseExecutionDefaults(TestCaseExecutionDefaults _defaults)
		{
			PermissionCheckResult permission =
				ServerRightsManager.GetUserRightsForBaseObjectById(_defaults.TestCaseId).AllowEditItem();
			if (permission == PermissionCheckResult.Allowed)
			{
				using (ReadWriteSessionScope sessionScope = new ReadWriteSessionScope())
				{
					TestCaseExecutionDefaults existingDefaults = TestCaseDataManager.GetTestCaseExecutionDefaults(_defaults.TestCaseId);
					// Defaults already stored for this test case under another id are deleted
					// first, so the test case keeps one defaults record; an existing record with
					// the same id is updated by the merge instead.
					if (existingDefaults!=null && existingDefaults.Id!=_defaults.Id)
					{
						sessionScope.Session.Delete(existingDefaults);
						// Flushing sends the delete to the database before the merge below writes
						// the replacement.
						sessionScope.Session.Flush();
					}
					_testJobExecutionCustomFieldDataManager.SaveCustomFields(_defaults);

					// Merge returns the persistent instance, so the id read from it is the stored
					// one, including a newly assigned id.
					_defaults = (TestCaseExecutionDefaults)sessionScope.Merge(_defaults);
					sessionScope.Commit();
					return _defaults.Id;
				}
			}
			throw new PermissionException(permission);
		}

		/// <summary>
		/// Returns the sorted distinct ValidFor values of all test cases in the project that the
		/// user's data-fetch info covers.
		/// </summary>
		public IList<string> GetTestCaseAheadVersionsForProject(int _projectId)
		{
			UserRightsInCustomer userRights = ServerRightsManager.GetUserRightsInCustomer();
			if (!userRights.AllowProjectAccess(_projectId))
			{
				throw new PermissionException("Not permitted to access project " + _projectId);
			} else if (userRights.LoginAbility || userRights.CustomerRole.Id == 1)
			{
				using (new ReadOnlySessionScope())
				{
					IDataFetchProjectInfo dataFetchInfo =
						BaseObjectDataFetchManagerAccessor.PrepareDataFetchProjectInfo(ObjectType.TestCase, _projectId, 0, true, userRights);
					AheadVersionsListHelper listManager = new AheadVersionsListHelper();
					IList<string> tempVersions =
						BaseObjectDataManager.GetDistinctFieldValues(ObjectType.TestCase, dataFetchInfo, "ValidFor");
					listManager.AddValues(tempVersions);
					return listManager.GetSortedList();
				}
			}

			throw new PermissionException(PermissionCheckResult.NotAllowed);
		}

		/// <summary>
		/// All-or-nothing: every id is checked before the query runs, so one unviewable id rejects
		/// the whole call.
		/// </summary>
		public IList<TestCaseStub> GetTestCaseStubs(IList<int> _testCaseIds)
		{
			foreach (int testCaseId in _testCaseIds)
			{
				PermissionCheckResult permission = ServerRightsManager.GetUserRightsForBaseObjectById(testCaseId).AllowViewContent();
				if (permission != PermissionCheckResult.Allowed)
				{
					throw new PermissionException(permission);
				}
			}
			using (new ReadOnlySessionScope())
			{
				return _testCaseDataManager.GetTestCaseStubs(_testCaseIds);
			}


		}

		/// <summary>
		/// Unlike GetTestCaseStubs, this silently drops ids that do not resolve to a thin object,
		/// are not test cases, or are not viewable, and returns stubs for the rest.
		/// </summary>
		public IList<TestCaseStub> GetAccessibleTestCaseStubs(IList<int> _testCaseIds)
		{
			IList<int> finalTestCaseIds = new List<int>();
			UserRightsInCustomer userRightsInCustomer = ServerRightsManager.GetUserRightsInCustomer();
			using (new ReadOnlySessionScope())
			{

				IList<aquaThinBaseObject> thinBaseObjects = BaseObjectDataManager.GetThinBaseObjects(_testCaseIds);
				foreach (aquaThinBaseObject thinBaseObject in thinBaseObjects)
				{
					if (thinBaseObject.ObjectType == ObjectType.TestCase)
					{
						if (userRightsInCustomer.AllowViewContent(thinBaseObject) == PermissionCheckResult.Allowed)
						{
							finalTestCaseIds.Add(thinBaseObject.Id);
						}
					}
				}
				return _testCaseDataManager.GetTestCaseStubsOptimized(finalTestCaseIds);
			}
		}
		


		/// <summary>
		/// Maps each requested test case to the viewable test cases nested in it, at any depth.
		/// </summary>
		public GetRelatedTestCasesResponse GetNestedTestCasesForTestCases(IList<int> _testCaseIds)
		{
			UserRightsInCustomer userRightsInCustomer = ServerRightsManager.GetUserRightsInCustomer();
			using (ReadOnlySessionScope readOnlyScope = new ReadOnlySessionScope())
			{
				int totalExisting = 0;
				IDictionary<int, IList<aquaThinBaseObject>> nestedTestCasesMap =
					new Dictionary<int, IList<aquaThinBaseObject>>();
				foreach (int testCaseId in _testCaseIds)
				{
					TestCase testCase =
						readOnlyScope.Session.CreateCriteria(typeof(TestCase))
							.Add(Restrictions.Eq("Id", testCaseId)).UniqueResult<TestCase>();
					// Ids with no test case get no entry in the map; a viewable root must exist,
					// while an unviewable root throws.
					if (testCase != null)
					{
						PermissionCheckResult permissionCheckResult = userRightsInCustomer.AllowViewContent(testCase.ProjectId, testCase.ProjectFolderId, testCase.ObjectType);
						if (permissionCheckResult != PermissionCheckResult.Allowed)
						{
							throw new PermissionException(permissionCheckResult);
						}
						IDictionary<int, TestCase> nestedDeep =
							testCase.CalculateNestedTestCasesDeep(id => TestCaseDataManager.GetTestCaseById(id, false), false);
						List<aquaThinBaseObject> thinBaseObjects = new List<aquaThinBaseObject>();
						foreach (TestCase temp in nestedDeep.Values)
						{
							// Hidden nested items are left out and counted instead; for example, a
							// root with three nested cases of which one is hidden yields a list of
							// two and adds one to totalExisting.
							if (userRightsInCustomer.AllowViewContent(temp.ProjectId, temp.ProjectFolderId, temp.ObjectType) != PermissionCheckResult.Allowed)
							{
								totalExisting++;
								continue;
							}
							thinBaseObjects.Add(temp);
						}
						// A duplicate id in the input makes Dictionary.Add throw
						// ArgumentException.
						nestedTestCasesMap.Add(testCaseId, thinBaseObjects);
					}
				}
				return new GetRelatedTestCasesResponse(nestedTestCasesMap, totalExisting);
			}
		}

		public IDictionary<int, TestCaseLastExecutionInfo> GetTestCasesLastExecutionInfo(IList<int> _testCaseIds)
		{
			foreach (int testCaseId in _testCaseIds)
			{
				PermissionCheckResult permission = ServerRightsManager.GetUserRightsForBaseObjectById(testCaseId).AllowViewContent();
				if (permission != PermissionCheckResult.Allowed)
				{
					throw new PermissionException(permission);
				}
			}
			Dictionary<int, TestCaseLastExecutionInfo> result = new Dictionary<int, TestCaseLastExecutionInfo>();
			using (new ReadOnlySessionScope())
			{
				// The data layer may return several entries per test case; only the first one seen
				// for each id is kept, and ids without an entry are absent from the result.
				foreach (var it in TestCaseDataManager.GetTestCaseLastExecutionInfosByTestCaseIds(_testCaseIds))
				{
					if (result.ContainsKey(it.TestCaseId))
					{
						continue;
					}
					result[it.TestCaseId] = it;
				}
			}
			return result;
		}

		/// <summary>
		/// Every id must be viewable before the data sets are fetched, so one denial rejects the
		/// batch.
		/// </summary>
		public IDictionary<int, TestDataSet> GetTestDataSetsInfos(IList<int> _testCasesIds)
		{
			foreach(int testCaseId in _testCasesIds)
			{
				PermissionCheckResult permission = ServerRightsManager.GetUserRightsForBaseObjectById(testCaseId).AllowViewContent();
				if (permission != PermissionCheckResult.Allowed)
				{
					throw new PermissionException(permission);
				}
			}
			using (new ReadOnlySessionScope())
			{
				return _testCaseDataManager.GetTestDataSetsInfos(_testCasesIds);
			}
		}

		/// <summary>
		/// Returns the test case's data set only if the user may also view every other test case
		/// that owns one of its entries.
		/// </summary>
		public TestDataSet GetTestDataSet(int testCaseId)
		{
			PermissionCheckResult permission = ServerRightsManager.GetUserRightsForBaseObjectById(testCaseId).AllowViewContent();
			if (permission != PermissionCheckResult.Allowed)
			{
				throw new PermissionException(permission);
			}
			TestDataSet dataSet;
			using (new ReadOnlySessionScope())
			{
				dataSet = TestCaseDataManager.GetTestDataSet(testCaseId);
			}
			if (dataSet != null)
			{
				foreach (TestDataInfo dataInfo in dataSet.TestDataList)
				{
					// Entries without an owner, or owned by the requested test case, need no extra
					// check; the rest are checked after the read-only scope has closed.
					if(dataInfo.OwnerItemId != null && (dataInfo.OwnerItemId.Value != testCaseId))
					{
						PermissionCheckResult testCasePermission = ServerRightsManager.GetUserRightsForBaseObjectById(dataInfo.OwnerItemId.Value).AllowViewContent();
						if (testCasePermission != PermissionCheckResult.Allowed)
						{
							throw new PermissionException(testCasePermission);
						}
					}
				}
			}
			return dataSet;
		}

		/// <summary>
		/// Needs only view rights on the given test case.
		/// </summary>
		public TestDataSetVersion GetTestDataSetVersion(int testCaseId)
		{
			PermissionCheckResult permission = ServerRightsManager.GetUserRightsForBaseObjectById(testCaseId).AllowViewContent();
			if (permission != PermissionCheckResult.Allowed)
			{
				throw new PermissionException(permission);
			}
			using (new ReadOnlySessionScope())
			{
				return TestCaseDataManager.GetTestDataSetVersion(testCaseId);
			}
		}

		/// <summary>
		/// Returns the ids of test cases whose test data references the given one, after a view
		/// check on that test case alone.
		/// </summary>
		public IList<int> GetTestCasesReferencingTestData(int testCaseId)
		{
			PermissionCheckResult permission = ServerRightsManager.GetUserRightsForBaseObjectById(testCaseId).AllowViewContent();
			if (permission != PermissionCheckResult.Allowed)
			{
				throw new PermissionException(permission);
			}
			using (new ReadOnlySessionScope())
			{
				return _testCaseDataManager.GetTestCaseReferencingTestDataByTestCaseId(testCaseId);
			}
		}

		/// <summary>
		/// Every id must pass the view check before the step lookup runs.
		/// </summary>
		public IDictionary<int, bool> TestCasesHaveSteps(int[] testCaseIds)
		{
			foreach (int testCaseId in testCaseIds)
			{
				PermissionCheckResult permission = ServerRightsManager.GetUserRightsForBaseObjectById(testCaseId).AllowViewContent();
				if (permission != PermissionCheckResult.Allowed)
				{
					throw new PermissionException(permission);
				}
			}
			using (new ReadOnlySessionScope())
			{
				return _serverTestCaseManager.TestCasesHaveSteps(testCaseIds);
			}
		}
	}
}
