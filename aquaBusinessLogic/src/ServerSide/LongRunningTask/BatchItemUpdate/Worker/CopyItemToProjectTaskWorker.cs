/*
 * Copies items into a target project and folder. ProcessItem checks view and create rights and
 * takes the loaded object from the chunk dictionary. It makes a transient copy and runs a
 * cross-project converter over it. Then it resets identity and placement, sets the name and saves
 * through SaveBaseObjectCopy. Conversion problems are returned as field issues while the copy is
 * still saved. AfterProcessing adds re-pointing of utility script references and test step
 * references after the base class's dependency, hierarchy and test job steps.
 */
using System.Collections.Generic;
using System.Linq;
using aqua.Dto;
using aqua.Utils;
using aqua.LongRunningTask;
using aqua.Dto.Interfaces;
using aqua.Dto.RightsManagement;
using aqua.CrossProject.Converter;
using aqua.BusinessLogic.ServerSide.CrossProject;
using aqua.CrossProject;
using aqua.DataAccess;
using aqua.DI;
using Microsoft.Extensions.DependencyInjection;

namespace aqua.BusinessLogic.ServerSide.LongRunningTask.BatchItemUpdate.Worker
{
    public class CopyItemToProjectTaskWorker : CopyItemTaskWorker
    {
        /// <summary>
        /// A name that would grow beyond this length is left unchanged on the copy.
        /// </summary>
        private const int maxNameLength = 255;

        private readonly int _sourceProjectId;
        private readonly int _targetProjectId;
        private readonly int _targetFolderId;
        private readonly string _copySuffix;
        /// <summary>
        /// One configuration instance is shared by every converter built during the run.
        /// </summary>
        private readonly ConversionConfiguration _conversionConfiguration = new ConversionConfiguration();
        private readonly BaseObjectCrossProjectConverterFactory _converterFactory;
        private readonly IServerScriptManager _serverScriptManager;

        /// <summary>
        /// Uses the parameterless base constructor, so all base dependencies and the script manager
        /// come from the service locator.
        /// </summary>
        public CopyItemToProjectTaskWorker(IUserRightsInCustomer initiatorUserRights, int projectId, int targetProjectId,
            int targetFolderId, string copySuffix) 
        {
            _serverScriptManager = ServiceLocator.ServiceProvider.GetRequiredService<IServerScriptManager>();
            _initiatorUserRights = initiatorUserRights;
            _sourceProjectId = projectId;
            _targetProjectId = targetProjectId;
            _targetFolderId = targetFolderId;
            _copySuffix = copySuffix;
            _converterFactory = new BaseObjectCrossProjectConverterFactory();
        }

        public CopyItemToProjectTaskWorker( 
            IServerBaseObjectManager serverBaseObjectManager,
            IServerAttachmentManager serverAttachmentManager,
            IServerTestCaseManager serverTestCaseManager,
            IServerHistoryManager serverHistoryManager,
            IServerNotificationManager serverNotificationManager,
            IServerSimpleHistoryManager serverSimpleHistoryManager,
            IServerDependencyManager serverDependencyManager,
            IServerRequirementManager serverRequirementManager,
            IServerTestScenarioManager serverTestScenarioManager,
            IServerScriptManager serverScriptManager,
            IDependencyDataManager dependencyDataManager,
            IBaseObjectDataManager baseObjectDataManager,
            ITestCaseDataManager testCaseDataManager,
            ITestScenarioDataManager testScenarioDataManager,
            IUserRightsInCustomer initiatorUserRights, int projectId,
            int targetProjectId,
            int targetFolderId,
            string copySuffix)
            : base(
                serverBaseObjectManager,
                serverAttachmentManager,
                serverTestCaseManager,
                serverHistoryManager,
                serverNotificationManager,
                serverSimpleHistoryManager,
                serverDependencyManager,
                serverRequirementManager,
                serverTestScenarioManager,
                dependencyDataManager,
                baseObjectDataManager,
                testCaseDataManager,
                testScenarioDataManager)
        {
            _serverScriptManager = serverScriptManager;
            _initiatorUserRights = initiatorUserRights;
            _sourceProjectId = projectId;
            _targetProjectId = targetProjectId;
            _targetFolderId = targetFolderId;
            _copySuffix = copySuffix;
            _converterFactory = new BaseObjectCrossProjectConverterFactory();
        }

        /// <summary>
        /// Builds a converter for the source project, target project and target folder on each call
        /// and applies it to the copy.
        /// </summary>
        protected virtual IEnumerable<CrossProjectConverterError> ConvertObject(aquaBaseObject copy)
        {
            var crossProjectConverter = _converterFactory.GetConverter(_sourceProjectId, _targetProjectId,
                _targetFolderId, _conversionConfiguration);
            return crossProjectConverter.ConvertCrossProject(copy);
        }


        public override void AfterProcessing()
        {
            base.AfterProcessing();

            // Runs after base.AfterProcessing, so dependencies, hierarchy and test job references
            // are already copied when script and test step references are adjusted.
            _serverScriptManager.AdjustReferencesToUtilityScripts(_allCopiedItems, _sourceIdToSourceUtilScriptIdsMap);
            _serverTestCaseManager.AdjustReferencesInTestSteps(_allCopiedItems);
        }

        public override ICollection<BatchItemUpdateIssueDetails> ProcessItem(aquaThinBaseObject item)
        {
            // Needs both view rights on the source and create rights for its type in the target
            // folder; failing either yields only a permission issue and no copy.
            if (_initiatorUserRights.AllowViewContent(item) != PermissionCheckResult.Granted ||
                _initiatorUserRights.AllowCreateItem(_targetProjectId, _targetFolderId, item.ObjectType) !=
                PermissionCheckResult.Granted)
                return new[] {new BatchItemUpdateIssueDetails(BatchItemUpdateIssueDetailsType.PermissionIssue)};

            // Items in the recycle bin, or not loaded into _chunkItemsDict for this chunk, are
            // reported as deleted in another session.
            if (item.InRecycleBin || !_chunkItemsDict.TryGetValue(item.Id, out var baseObject))
                return new[] {new BatchItemUpdateIssueDetails(BatchItemUpdateIssueDetailsType.DeletedInOtherSession)};

            var copy = baseObject.GetTransientCopy<aquaBaseObject>();

            // Conversion runs before identity and placement are reset; each error becomes a field
            // issue naming source and target field, and the list is returned after the save
            // succeeds.
            var convertErrors = ConvertObject(copy)
                .Select(x => new BatchItemUpdateFieldIssueDetails(BatchItemUpdateIssueDetailsType.FieldConversionIssue, x.SourceField, x.TargetField))
                .Cast<BatchItemUpdateIssueDetails>().ToList();

            // Id and Version are reset so the copy no longer carries the source's identity before
            // it is saved.
            copy.Id = default;
            copy.Version = default;
            copy.ProjectId = _targetProjectId;
            copy.ProjectFolderId = _targetFolderId;
            copy.OnCreatingCopy(_initiatorUser);
            copy.CustomOrder = _baseObjectDataManager.GetNextPossibleCustomOrder();
            string suffix = _copySuffix;

            // A copy into another project loses its sprint and gets no suffix.
            if (_targetProjectId != _sourceProjectId)
            {
                copy.Sprint = null;
                suffix = string.Empty;  // move between project, don't add _copySuffix to name
            }
            // Example: name "Login" with suffix "Copy" becomes "Login Copy" (10 characters); a
            // 252-character name gives 257, over 255, so the copy keeps its name. A null name with
            // no suffix becomes "".
            string newName = string.IsNullOrEmpty(copy.Name) ? "" : copy.Name;
            if (!string.IsNullOrEmpty(suffix))
            {
                newName += " " + suffix;
            }
            
            if (newName.Length <= maxNameLength)
            {
                copy.Name = newName;
            }

            SaveBaseObjectCopy(baseObject, copy);
            return convertErrors ;
        }
    }
}
