/*
 * Records a manual test execution for each test case in a batch, applying one request's status,
 * actual result, labels, version and finalize flag to every item. ProcessItem checks permissions
 * and the project, then loads the test case with its steps. It builds a TestJob and a
 * ManualTestJobExecution over the case and its nested cases, and saves the execution through the
 * test scenario manager. Values shared by all items (converted labels, the last editor user and
 * the login session id) are fetched on the first item that needs them and kept in fields for the
 * rest of the run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using aqua.DataAccess;
using aqua.Dto;
using aqua.Dto.Attachments;
using aqua.Dto.BaseObject;
using aqua.Dto.Interfaces;
using aqua.Dto.RightsManagement;
using aqua.Dto.Label;
using aqua.Dto.TestData;
using aqua.Dto.TestCases;
using aqua.Dto.TestScenarios;
using aqua.DI;
using aqua.Fields.Update;
using aqua.Logging;
using aqua.Fields;
using aqua.LongRunningTask;
using aqua.LazyLoadSupport;
using aqua.Services.Lookup;

using Microsoft.Extensions.DependencyInjection;

namespace aqua.BusinessLogic.ServerSide.LongRunningTask.BatchItemUpdate.Worker
{
    class BulkExecutionsWorker : BaseBatchItemUpdateTaskWorker
    {
        readonly BatchOperationBulkExecutionsRequest _request;
        readonly IUserRightsInCustomer _userRightsInCustomer;
        readonly IUserDataManager _userDataManager;
        readonly IServerLabelManager _serverLabelManager;
        readonly IServerTestCaseManager _serverTestCaseManager;
        readonly ILookupService _lookupService;
        readonly ITestCaseDataManager _testCaseDataManager;
        readonly ITestDataLookupService _testDataLookupService;
        readonly IServerTestScenarioManager _serverTestScenarioManager;
        readonly ISecurityManager _securityManager;

        /// <summary>
        /// Null until first computed; a computed empty list also counts as set and stops further
        /// lookups.
        /// </summary>
        IList<LabelReference> _convertedLabels;
        User _lastEditor;

        string _sessionId;

        /// <summary>
        /// Resolves every service from the given provider up front; the second constructor passes
        /// the global ServiceLocator provider.
        /// </summary>
        public BulkExecutionsWorker(BatchOperationBulkExecutionsRequest request, IUserRightsInCustomer userRightsInCustomer, IServiceProvider serviceProvider) : base()
        {
            _request = request;
            _userRightsInCustomer = userRightsInCustomer;

            _userDataManager = serviceProvider.GetRequiredService<IUserDataManager>();
            _serverLabelManager = serviceProvider.GetRequiredService<IServerLabelManager>();
            _serverTestCaseManager = serviceProvider.GetRequiredService<IServerTestCaseManager>();
            _lookupService = serviceProvider.GetRequiredService<ILookupService>();
            _testCaseDataManager = serviceProvider.GetRequiredService<ITestCaseDataManager>();
            _testDataLookupService = serviceProvider.GetRequiredService<ITestDataLookupService>();
            _serverTestScenarioManager = serviceProvider.GetRequiredService<IServerTestScenarioManager>();
            _securityManager = serviceProvider.GetRequiredService<ISecurityManager>();
        }

        public BulkExecutionsWorker(BatchOperationBulkExecutionsRequest request, IUserRightsInCustomer userRightsInCustomer) : this(request, userRightsInCustomer, ServiceLocator.ServiceProvider)
        {
            _userRightsInCustomer = userRightsInCustomer;
        }

        /// <summary>
        /// Looks up the request's labels in the project, restricted to the test-job mask, and
        /// caches the result in _convertedLabels as well as returning it. For example, labels with
        /// ids 3 and 7 become LabelReference entries for whatever the lookup returns, each marked
        /// as a super label when it has any sub-labels.
        /// </summary>
        IList<LabelReference> ConvertedLabels(int projectId, List<LabelInfo> labels)
        {
            if (labels.Count == 0)
            {
                _convertedLabels = Array.Empty<LabelReference>();
            }
            else
            {
                var labelIds = labels.Select(l => l.Id).ToArray();
                var labelList = _serverLabelManager.GetLabelList(projectId, ObjectTypeMask.TestJob, labelIds);
                _convertedLabels = labelList.Select(label => new LabelReference
                {
                    Id = label.Id,
                    Name = label.Name,
                    IsSuperLabel = label.SubLabels.Any()
                }).ToList();
            }

            return _convertedLabels;
        }

        public override ICollection<BatchItemUpdateIssueDetails> ProcessItem(aquaThinBaseObject item)
        {
            // Any precondition failure returns just that one issue before the test case is loaded.
            var preconditionsResult = CheckValidity(item);
            if (preconditionsResult.Length > 0)
            {
                return preconditionsResult;
            }

            TestCase testCase = _serverTestCaseManager.GetTestCaseById(item.Id, true, false, null, out _, _userRightsInCustomer.UserId);

            if (testCase == null)
            {
                return new[] { new BatchItemUpdateIssueDetails(BatchItemUpdateIssueDetailsType.ItemNotFound) };
            }
            if (testCase.TestSteps == null || testCase.TestSteps.Count == 0)
            {
                return new[] { new BatchItemUpdateIssueDetails(BatchItemUpdateIssueDetailsType.BulkExecutionTestCaseHasNoSteps) };
            }

            var issues = new List<BatchItemUpdateIssueDetails>();

            var testJob = new TestJob(testCase);

            // The value set guid is applied only when the request maps this test case id to a guid
            // that resolves to a named value set in the case's test data. Otherwise the job keeps
            // the ValueSetKey that the TestJob constructor set.
            if (_request.ValueSetGuids != null
                && _request.ValueSetGuids.TryGetValue(testCase.Id, out var guid)
                && ValidateValueSetGuid(testCase.Id, guid))
            {
                testJob.ValueSetKey = guid;
            }

            var labels = _request.Labels;
            // Labels are converted on the first item only. When the request has no labels,
            // _convertedLabels stays null and every job gets null labels.
            if (_convertedLabels == null && labels != null)
            {
                testJob.Labels = ConvertedLabels(_request.ProjectId, _request.Labels);
            }
            else
            {
                testJob.Labels = _convertedLabels;
            }

            if (!string.IsNullOrEmpty(_request.Version))
            {
                testJob.TestedVersion = _request.Version;
            }

            // Nested cases are loaded with the same call and user as the outer case.
            var nestedTestCases = testCase.CalculateNestedTestCasesDeep(id =>
            {
                return _serverTestCaseManager.GetTestCaseById(id, true, false, null, out _, _userRightsInCustomer.UserId);
            }, false);

            var execution = new ManualTestJobExecution(testJob, nestedTestCases, _lookupService, _testDataLookupService);

            // Screenshots from the request come first, followed by the test case's own.
            var screenshots = new List<ScreenShotInfo>();
            if (_request.ScreenShots != null)
            {
                screenshots.AddRange(_request.ScreenShots);
            }
            screenshots.AddRange(testCase.ScreenShots);

            execution.ScreenShots = screenshots;

            if (_lastEditor == null)
            {
                _lastEditor = _userDataManager.GetUserInfo(_userRightsInCustomer.UserId, false);
            }
            execution.LastEditor = _lastEditor;

            // Every executed step gets the same actual result and status from the request.
            foreach (TestStepExecution testStep in execution.ExecutedTestSteps)
            {
                testStep.ActualResults = _request.ActualResult;
                testStep.Status = _request.Status;
            }
            execution.IsFinalized = _request.Finalize;

            // The login check fills the session id once, and later items reuse it for saving.
            if (string.IsNullOrEmpty(_sessionId))
            {
                _securityManager.checkAquaLogin(out _sessionId);
            }
            _serverTestScenarioManager.SaveTestJobExecutions(new[] { execution }, _sessionId, _userRightsInCustomer.UserId, true, true);

            return issues;
        }

        /// <summary>
        /// Checks run in order and the first failure wins: manual-execute permission, recycle bin
        /// (reported as not found), project match, then finalize permission on the request's
        /// folder, checked only when finalizing. An empty array lets the item proceed.
        /// </summary>
        private BatchItemUpdateIssueDetails[] CheckValidity(IaquaThinBaseObject item)
        {
            if (_userRightsInCustomer.AllowExecuteTestCaseManual(item) != PermissionCheckResult.Allowed)
            {
                return new[] {new BatchItemUpdateIssueDetails(BatchItemUpdateIssueDetailsType.NotPermittedToUpdateItem)};
            }
            if (item.InRecycleBin)
            {
                return new[] {new BatchItemUpdateIssueDetails(BatchItemUpdateIssueDetailsType.ItemNotFound)};
            }
            if (item.ProjectId != _request.ProjectId)
            {
                return new[] {new BatchItemUpdateIssueDetails(BatchItemUpdateIssueDetailsType.ItemInOtherProject)};
            }
            if (_request.Finalize && _userRightsInCustomer.AllowFinalizeTestExecution(_request.ProjectId, _request.FolderId) != PermissionCheckResult.Allowed)
            {
                return new[] { new BatchItemUpdateIssueDetails(BatchItemUpdateIssueDetailsType.FinalizeTestExecutionNotPermitted) };
            }

            return new BatchItemUpdateIssueDetails[0];
        }

        /// <summary>
        /// True only when the test case has a data set with a first info entry and the guid maps to
        /// a non-empty value set name there. A missing data set or an unknown guid gives false.
        /// </summary>
        private bool ValidateValueSetGuid(int testCaseId, string guid)
        {
            if (!_testCaseDataManager.GetTestDataSetsInfos(new [] {testCaseId}).TryGetValue(testCaseId, out TestDataSet testDataSet)
                || testDataSet.FirstInfo == null)
            {
                return false;
            }

            return !string.IsNullOrEmpty(testDataSet.FirstInfo.FindValueSetNameByGuid(guid));
        }
    }
}
