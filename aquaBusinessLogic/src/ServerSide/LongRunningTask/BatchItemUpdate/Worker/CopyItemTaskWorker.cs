/*
 * Copies base objects as part of a batch item update: a subclass builds each copy and passes the
 * source and copy to SaveBaseObjectCopy, which stores the copy according to its kind and records
 * attachments, history, notifications and the source's operation number, then remembers the
 * source–copy pair. The pairs are kept in per-chunk and whole-run collections. AfterProcessItems
 * uses the chunk collections to create dependencies to the chunk's copies. AfterProcessing uses
 * the run-wide collections to copy dependencies, rebuild the requirement hierarchy and adjust test
 * job references. SaveBaseObjectCopy needs _initiatorUser from BeforeProcessing and
 * _chunkItemsProcessed from PrepareProcessingChunk to be set first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using aqua.DataAccess;
using aqua.Dto;
using aqua.Dto.Requirements;
using aqua.Dto.ProcessEngine;
using aqua.Dto.TestCases;
using aqua.Dto.TestData;
using aqua.Dto.TestScenarios;
using aqua.Dto.Agile;
using aqua.CrossProject.Converter;
using aqua.DI;
using Microsoft.Extensions.DependencyInjection;

namespace aqua.BusinessLogic.ServerSide.LongRunningTask.BatchItemUpdate.Worker
{
    public abstract class CopyItemTaskWorker : BaseBatchItemUpdateTaskWorker
    {
        private readonly IServerBaseObjectManager _serverBaseObjectManager;
        private readonly IServerAttachmentManager _serverAttachmentManager;
        private readonly IServerHistoryManager _serverHistoryManager;
        private readonly IServerNotificationManager _serverNotificationManager;
        private readonly IServerSimpleHistoryManager _serverSimpleHistoryManager;
        private readonly IServerDependencyManager _serverDependencyManager;
        private readonly IServerRequirementManager _serverRequirementManager;
        private readonly IServerTestScenarioManager _serverTestScenarioManager;
        private readonly IDependencyDataManager _dependencyDataManager;
        private readonly ITestCaseDataManager _testCaseDataManager;
        private readonly ITestScenarioDataManager _testScenarioDataManager;

        /// <summary>
        /// Every source object copied during the run, across all chunks; AfterProcessing passes it
        /// to CopyDependencies.
        /// </summary>
        private readonly IList<aquaBaseObject> _allItemsProcessed = new List<aquaBaseObject>();
        /// <summary>
        /// Null until PrepareProcessingChunk replaces it with a fresh list for each chunk;
        /// AfterProcessItems hands it to CreateDependenciesToCopies.
        /// </summary>
        private IList<aquaBaseObject> _chunkItemsProcessed;

        /// <summary>
        /// Maps a saved requirement copy's Id to the Id of the parent the copy held before
        /// SaveBaseObjectCopy cleared it; AfterProcessing gives it to CopyHierarchy.
        /// </summary>
        private readonly IDictionary<int, int> _targetReqIdToParentSrcIdsMap = new Dictionary<int, int>();
        /// <summary>
        /// Source Id to copy for the current chunk only; BeforeProcessingChunk clears it.
        /// </summary>
        private readonly IDictionary<int, aquaBaseObject> _chunkCopiedItems = new Dictionary<int, aquaBaseObject>();

        protected readonly IBaseObjectDataManager _baseObjectDataManager;
        protected readonly IServerTestCaseManager _serverTestCaseManager;
        /// <summary>
        /// Source script Id to the Ids of the scripts it utilizes, collected from the source before
        /// its copy is saved; subclasses use it to re-point references after all copies exist.
        /// </summary>
        protected readonly IDictionary<int, IList<int>> _sourceIdToSourceUtilScriptIdsMap =
            new Dictionary<int, IList<int>>();
        /// <summary>
        /// Source Id to copy over the whole run; Add throws if the same source is copied twice.
        /// </summary>
        protected readonly IDictionary<int, aquaBaseObject> _allCopiedItems = new Dictionary<int, aquaBaseObject>();
        /// <summary>
        /// Fully loaded objects of the current chunk by Id; items the load did not return are
        /// absent, so subclasses can detect them with TryGetValue.
        /// </summary>
        protected IDictionary<int, aquaBaseObject> _chunkItemsDict;
        /// <summary>
        /// Set by subclass constructors; BeforeProcessing reads its UserId to load _initiatorUser.
        /// </summary>
        protected aqua.Dto.Interfaces.IUserRightsInCustomer _initiatorUserRights;
        protected User _initiatorUser;


        protected CopyItemTaskWorker(
            IServerBaseObjectManager serverBaseObjectManager,
            IServerAttachmentManager serverAttachmentManager,
            IServerTestCaseManager serverTestCaseManager,
            IServerHistoryManager serverHistoryManager,
            IServerNotificationManager serverNotificationManager,
            IServerSimpleHistoryManager serverSimpleHistoryManager,
            IServerDependencyManager serverDependencyManager,
            IServerRequirementManager serverRequirementManager,
            IServerTestScenarioManager serverTestScenarioManager,
            IDependencyDataManager dependencyDataManager,
            IBaseObjectDataManager baseObjectDataManager,
            ITestCaseDataManager testCaseDataManager,
            ITestScenarioDataManager testScenarioDataManager)
        {
            _serverBaseObjectManager = serverBaseObjectManager;
            _serverAttachmentManager = serverAttachmentManager;
            _serverTestCaseManager = serverTestCaseManager;
            _serverHistoryManager = serverHistoryManager;
            _serverNotificationManager = serverNotificationManager;
            _serverSimpleHistoryManager = serverSimpleHistoryManager;
            _dependencyDataManager = dependencyDataManager;
            _baseObjectDataManager = baseObjectDataManager;
            _testCaseDataManager = testCaseDataManager;
            _testScenarioDataManager = testScenarioDataManager;
            _serverDependencyManager = serverDependencyManager;
            _serverRequirementManager = serverRequirementManager;
            _serverTestScenarioManager = serverTestScenarioManager;
        }

        /// <summary>
        /// Resolves every dependency from the service locator; GetRequiredService throws if one is
        /// not registered.
        /// </summary>
        protected CopyItemTaskWorker()
            : this(
                ServiceLocator.ServiceProvider.GetRequiredService<IServerBaseObjectManager>(),
                ServiceLocator.ServiceProvider.GetRequiredService<IServerAttachmentManager>(),
                ServiceLocator.ServiceProvider.GetRequiredService<IServerTestCaseManager>(),
                ServiceLocator.ServiceProvider.GetRequiredService<IServerHistoryManager>(),
                ServiceLocator.ServiceProvider.GetRequiredService<IServerNotificationManager>(),
                ServiceLocator.ServiceProvider.GetRequiredService<IServerSimpleHistoryManager>(),
                ServiceLocator.ServiceProvider.GetRequiredService<IServerDependencyManager>(),
                ServiceLocator.ServiceProvider.GetRequiredService<IServerRequirementManager>(),
                ServiceLocator.ServiceProvider.GetRequiredService<IServerTestScenarioManager>(),
                ServiceLocator.ServiceProvider.GetRequiredService<IDependencyDataManager>(),
                ServiceLocator.ServiceProvider.GetRequiredService<IBaseObjectDataManager>(),
                ServiceLocator.ServiceProvider.GetRequiredService<ITestCaseDataManager>(),
                ServiceLocator.ServiceProvider.GetRequiredService<ITestScenarioDataManager>())
        {
        }

        public override void BeforeProcessing(int? expectedItemCount)
        {
            base.BeforeProcessing(expectedItemCount);

            // Loads the user entity for the rights holder so later steps can stamp copies, history
            // and notifications with it.
            _initiatorUser = NHibernateHelper.GetCurrentSession().Get<User>(_initiatorUserRights.UserId);
        }

        public override void PrepareProcessingChunk(IList<aquaThinBaseObject> chunk)
        {
            base.PrepareProcessingChunk(chunk);

            // Loads the full objects for the chunk's Ids; ToDictionary throws if two returned
            // objects share an Id.
            var chunkItems =
                _serverBaseObjectManager.GetObjects(chunk.Select(bo => bo.Id).ToList(), _initiatorUser.Id, true);
            _chunkItemsDict = chunkItems.ToDictionary(
                bo => bo.Id,
                bo => bo);
            _chunkItemsProcessed = new List<aquaBaseObject>();
        }

        public override void BeforeProcessingChunk(IList<aquaThinBaseObject> chunk)
        {
            base.BeforeProcessingChunk(chunk);

            // Keeps AfterProcessItems limited to the copies made in this chunk.
            _chunkCopiedItems.Clear();
        }

        public override void AfterProcessItems(IList<aquaThinBaseObject> chunk)
        {
            base.AfterProcessItems(chunk);

            var session = NHibernateHelper.GetCurrentSession();
            // Flushes the chunk's saved copies before dependencies to them are created.
            session.Flush();
            
            _serverDependencyManager.CreateDependenciesToCopies(_chunkItemsProcessed, _chunkCopiedItems);
        }

        public override void AfterProcessing()
        {
            base.AfterProcessing();

            var session = NHibernateHelper.GetCurrentSession();
            // Copies dependencies between all processed sources onto their copies, then flushes
            // before the hierarchy and test job references are adjusted.
            _serverDependencyManager.CopyDependencies(_allItemsProcessed, _allCopiedItems);
            session.Flush();

            // Re-links requirement copies using the map filled while saving, since each copy was
            // saved without a parent.
            _serverRequirementManager.CopyHierarchy(_allCopiedItems, _targetReqIdToParentSrcIdsMap);

            _serverTestScenarioManager.AdjustTestJobReferencesToTestCases(_allCopiedItems);
        }

        /// <summary>
        /// Persists one copy and records it; the attachment files are copied before the
        /// kind-specific save and screenshots, history, notification and bookkeeping follow it.
        /// </summary>
        public virtual void SaveBaseObjectCopy(aquaBaseObject baseObject, aquaBaseObject copy)
        {
            var session = GetCurrentSession();
            _serverAttachmentManager.CopyAttachmentFiles(baseObject, copy);

            switch (copy)
            {
                case TestCase copiedTestCase:
                    // A copy placed in another project gets its own new test data entries instead
                    // of sharing the source's.
                    if (copiedTestCase.ProjectId != baseObject.ProjectId)
                    {
                        UnlinkTestData(copiedTestCase);
                    }

                    _serverTestCaseManager.SaveCopiedTestCase(copiedTestCase, _initiatorUser);
                    session.SaveOrUpdate(copy);
                    // Runs after SaveOrUpdate so the copy has been saved when its test data is
                    // updated against the source's Id.
                    _testCaseDataManager.UpdateTestCaseTestDataAfterSaveIfNecessary(copiedTestCase, baseObject.Id, null);
                    break;
                case Requirement req:
                    // Saved first so req.Id holds the copy's Id when it is used as the map key.
                    session.SaveOrUpdate(copy);

                    if (req.Parent != null)
                    {
                        _targetReqIdToParentSrcIdsMap.Add(req.Id, req.Parent.Id);
                    }

                    // The copy is stored without a parent and saved again; its former parent
                    // survives only in _targetReqIdToParentSrcIdsMap.
                    req.Parent = null;
                    session.SaveOrUpdate(copy);

                    break;
                case TestScenario ts:
                    _testScenarioDataManager.SaveTestJobCustomFields(ts);
                    session.SaveOrUpdate(copy);
                    _testCaseDataManager.UpdateLastExecutionOfTestScenario(ts.Id);
                    break;
                case Script script:
                    // Takes the source's first-level dependencies where the source is item A of a
                    // STEPUTILIZESSCRIPT link and keeps each item B Id, recorded under the source
                    // Id; Add throws on a repeated source.
                    var utilScriptIds = _dependencyDataManager
                        .GetFirstLevelDependencyInfoByObject(baseObject.Id)
                        .Where(dep => dep.DependencyType == DependencyType.STEPUTILIZESSCRIPT && dep.ItemA.Id == baseObject.Id)
                        .Select(dep => dep.ItemB.Id).ToList();
                    _sourceIdToSourceUtilScriptIdsMap.Add(baseObject.Id, utilScriptIds);
                    session.SaveOrUpdate(copy);

                    break;
                default:
                    session.SaveOrUpdate(copy);
                    break;
            }

            _serverAttachmentManager.SaveScreenShotAttachments(copy.ScreenShots);

            _serverHistoryManager.CreateHistoryEntryForCopiedBaseObject(_initiatorUser.Id, copy, baseObject);
            _serverNotificationManager.NotifyBaseObjectCreated(copy, _initiatorUser.Id);
            _serverSimpleHistoryManager.SaveItemSimpleHistory(null, copy);

            // The operation number is raised on the source, not on the copy.
            _baseObjectDataManager.IncreaseBaseObjectOperationNumber(baseObject.Id);

            _chunkItemsProcessed.Add(baseObject);
            _allItemsProcessed.Add(baseObject);

            // Both dictionaries are keyed by the source Id, so a second copy of the same source in
            // one run throws ArgumentException.
            _chunkCopiedItems.Add(baseObject.Id, copy);
            _allCopiedItems.Add(baseObject.Id, copy);
        }

        /// <summary>
        /// SaveBaseObjectCopy takes its session through this overridable method, while the
        /// lifecycle hooks call NHibernateHelper directly.
        /// </summary>
        protected virtual NHibernate.ISession GetCurrentSession()
        {
            return NHibernateHelper.GetCurrentSession();
        }

        /// <summary>
        /// Replaces each test data entry with a new SPECIFIC entry carrying the same content,
        /// version and creation fields, owned by the test case's current Id; a null list stays
        /// null.
        /// </summary>
        private void UnlinkTestData(TestCase tc)
        {
            tc.TestDataList = tc.TestDataList?.Select(x =>
            {
                var testData = new TestData {
                    Creator = x.Creator,
                    Data = x.Data,
                    DataChecksum = x.DataChecksum,
                    DateCreated = x.DateCreated,
                    Version = x.Version,
                    ValueSetsJSON = x.ValueSetsJSON,
                    VariablesJSON = x.VariablesJSON,
                    OwnerItemId = tc.Id,
                    Type = TestDataType.SPECIFIC
                };
                testData.OnCreatingCopy(_initiatorUser);
                return testData;
            }).ToList() ;
        }
    }
}
