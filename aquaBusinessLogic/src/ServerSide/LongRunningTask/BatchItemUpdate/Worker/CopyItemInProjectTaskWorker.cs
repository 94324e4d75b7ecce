/*
 * Copies items into a target folder of a given project as part of a batch copy. It builds on
 * CopyItemTaskWorker, which supplies the loaded source objects for the current chunk in
 * _chunkItemsDict, the save logic and the list of all copies. Each ProcessItem makes a transient
 * copy, moves it to the target project and folder, gives it a new custom order and a suffixed
 * name, and saves it. After the whole run, references to utility scripts and references inside
 * test steps are adjusted across every copy made.
 */
using System;
using System.Collections.Generic;

using aqua.DataAccess;
using aqua.Dto;
using aqua.Dto.Interfaces;
using aqua.Dto.RightsManagement;
using aqua.DI;
using aqua.LongRunningTask;

using Microsoft.Extensions.DependencyInjection;

namespace aqua.BusinessLogic.ServerSide.LongRunningTask.BatchItemUpdate.Worker
{
    public class CopyItemInProjectTaskWorker : CopyItemTaskWorker
    {
        readonly int _projectId;
        readonly int _targetFolderId;
        readonly string _copySuffix;

        readonly IServerScriptManager _serverScriptManager;

        /// <summary>
        /// Takes the script manager from the global ServiceLocator and relies on the base
        /// parameterless constructor for the other services; the second constructor accepts them
        /// all explicitly.
        /// </summary>
        public CopyItemInProjectTaskWorker(IUserRightsInCustomer initiatorUserRights, int projectId,
            int targetFolderId, string copySuffix)
            : base()
        {
            _serverScriptManager = ServiceLocator.ServiceProvider.GetRequiredService<IServerScriptManager>();

            _initiatorUserRights = initiatorUserRights;
            _projectId = projectId;
            _targetFolderId = targetFolderId;
            _copySuffix = copySuffix;
        }

        public CopyItemInProjectTaskWorker(IServerBaseObjectManager serverBaseObjectManager,
            IServerAttachmentManager serverAttachmentManager, IServerTestCaseManager serverTestCaseManager,
            IServerHistoryManager serverHistoryManager, IServerNotificationManager serverNotificationManager,
            IServerSimpleHistoryManager serverSimpleHistoryManager, IServerDependencyManager serverDependencyManager,
            IServerRequirementManager serverRequirementManager, IServerTestScenarioManager serverTestScenarioManager,
            IServerScriptManager serverScriptManager,
            IDependencyDataManager dependencyDataManager, IBaseObjectDataManager baseObjectDataManager,
            ITestCaseDataManager testCaseDataManager, ITestScenarioDataManager testScenarioDataManager,
            IUserRightsInCustomer initiatorUserRights, int projectId, int targetFolderId, string copySuffix)
            : base(
                serverBaseObjectManager, serverAttachmentManager, serverTestCaseManager, serverHistoryManager,
                serverNotificationManager, serverSimpleHistoryManager, serverDependencyManager, serverRequirementManager,
                serverTestScenarioManager, dependencyDataManager, baseObjectDataManager, testCaseDataManager,
                testScenarioDataManager)
        {
            _serverScriptManager = serverScriptManager;

            _initiatorUserRights = initiatorUserRights;
            _projectId = projectId;
            _targetFolderId = targetFolderId;
            _copySuffix = copySuffix;
        }

        public override void AfterProcessing()
        {
            // Base post-processing runs first, then both reference adjustments run over everything
            // copied in the run.
            base.AfterProcessing();

            _serverScriptManager.AdjustReferencesToUtilityScripts(_allCopiedItems, _sourceIdToSourceUtilScriptIdsMap, true);
            _serverTestCaseManager.AdjustReferencesInTestSteps(_allCopiedItems, true);
        }

        public override ICollection<BatchItemUpdateIssueDetails> ProcessItem(aquaThinBaseObject item)
        {
            // The initiator needs view rights on the source and create rights for the item's
            // object type in the target folder; if either check fails, a not-permitted issue is
            // returned.
            if (_initiatorUserRights.AllowViewContent(item) != PermissionCheckResult.Allowed ||
                _initiatorUserRights.AllowCreateItem(_projectId, _targetFolderId, item.ObjectType) !=
                PermissionCheckResult.Allowed)
            {
                return new[] {new BatchItemUpdateIssueDetails(BatchItemUpdateIssueDetailsType.NotPermittedToUpdateItem)};
            }

            // An item in the recycle bin, or one absent from the current chunk's loaded objects,
            // is reported as not found.
            if (item.InRecycleBin || !_chunkItemsDict.TryGetValue(item.Id, out var sourceItem))
            {
                return new[] {new BatchItemUpdateIssueDetails(BatchItemUpdateIssueDetailsType.ItemNotFound)};
            }

            var newCopy = sourceItem.GetTransientCopy<aquaBaseObject>();

            newCopy.ProjectId = _projectId;
            newCopy.ProjectFolderId = _targetFolderId;

            newCopy.OnCreatingCopy(_initiatorUser);

            newCopy.CustomOrder = _baseObjectDataManager.GetNextPossibleCustomOrder();

            // Builds the name from the source name plus a space and the suffix. For example,
            // "Login" with suffix "Copy" gives "Login Copy", and a null name with suffix "Copy"
            // gives " Copy". If the result is longer than 255 characters, the name copied from the
            // source is kept unchanged.
            var copyName = string.IsNullOrEmpty(newCopy.Name) ? "" : newCopy.Name;
            if (!string.IsNullOrEmpty(_copySuffix))
            {
                copyName += " " + _copySuffix;
            }
            if (copyName.Length <= 255)
            {
                newCopy.Name = copyName;
            }

            SaveBaseObjectCopy(sourceItem, newCopy);

            return Array.Empty<BatchItemUpdateIssueDetails>();
        }
    }
}
