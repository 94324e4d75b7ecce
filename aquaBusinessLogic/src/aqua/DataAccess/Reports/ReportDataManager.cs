/*
 * Assembles report data for requirements, defects, test cases and test scenarios, and looks up
 * saved report definitions through the current NHibernate session. Each full GetReport overload
 * first validates the title filter. It then collects objects either from an explicit id list or by
 * reading the folder of every involved project, and drops whatever the user may not view. After
 * that it adds pictures, attachments, linked issue relations, related-object reports or counts
 * and, on request, history. Related-object reports come from LoadRelatedObjects calling the
 * id-list overloads again, so one request can fan out into nested reports. Execution limits come
 * from two static settings read once per process.
 */
using aqua.DataAccess.Util;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using aqua.Dto.Attachments;
using aqua.DataAccess.Filtering;
using aqua.DataAccess.Filtering.FilterTranslators;
using aqua.Dto;
using aqua.Dto.Relations;
using aqua.Dto.Relations.Variants;
using aqua.Dto.Reports;
using aqua.Dto.Requirements;
using aqua.Dto.Reports.Store;
using aqua.Dto.History;
using aqua.Dto.RightsManagement;
using aqua.Dto.TestCases;
using aqua.Dto.TestData;
using aqua.Dto.TestScenarios;
using aqua.Exceptions;
using aqua.LazyLoadSupport;
using aqua.BusinessLogic.ServerSide;
using log4net;
using NHibernate;
using NHibernate.Criterion;
using System.Data.SqlTypes;
using aqua.BusinessLogic.ServerSide.Objects;
using aqua.Utils.Touples;
using aqua.DataAccess;
using aqua.DI;
using Microsoft.Extensions.DependencyInjection;

namespace aqua.DataAccess.Reports
{
    /// <summary>
    /// Implements IReportDataManager. Its instance fields hold only injected dependencies, so every
    /// per-request cache, such as the folder access dictionaries, is created inside each call and
    /// discarded afterwards.
    /// </summary>
    public class ReportDataManager : IReportDataManager
    {
        /// <summary>
        /// Shared logger, used to trace the execution limits read at start-up and the point where a
        /// scenario stops loading further executions.
        /// </summary>
        private static readonly ILog _Log = LogManager.GetLogger(typeof(ReportDataManager));
        private readonly IAttachmentDataManager _attachmentDataManager;
        private readonly IProjectBaseObjectsDataManager _projectBaseObjectsDataManager;
        private readonly IProjectDataManager _projectDataManager;
        private readonly IServerRightsManager _serverRightsManager;
        private readonly IRelationDataManager _relationDataManager;
        private readonly IDependencyDataManager _dependencyDataManager;
        /// <summary>
        /// Upper bound on test job executions loaded per test case in a test case report. It
        /// defaults to 100, and a configured 0 means no bound, because it is turned into
        /// int.MaxValue where it is used.
        /// </summary>
        private static int _MaxExecutionsTC = 100;
        /// <summary>
        /// Bound on test job executions collected per test scenario in a scenario report. It
        /// defaults to 1000, and 0 means no bound. It is only checked after a whole scenario
        /// execution has been added, so the real count can go above it.
        /// </summary>
        private static int _MaxExecutionsTS = 1000;

        /// <summary>
        /// Runs once before the type is first used and overrides the two bounds from appSettings. A
        /// missing, empty or non-numeric value keeps the default: for example "abc" leaves 100,
        /// while "250" sets 250. Any integer that int.TryParse accepts is stored as given.
        /// </summary>
        static ReportDataManager()
        {
            // Get Configuration Parameters for maximum number of TC executions to report
            var strMaxExecutionsTC = ConfigurationManager.AppSettings["Reports.MaxExecutionsTC"];

            if (!string.IsNullOrEmpty(strMaxExecutionsTC))
            {
                int nMaxExecutionsTC;
                if (int.TryParse(strMaxExecutionsTC, out nMaxExecutionsTC))
                    _MaxExecutionsTC = nMaxExecutionsTC;
            }
            _Log.DebugFormat("Using Reports.MaxExecutionsTC={0}", _MaxExecutionsTC);

            // Get Configuration Parameters for maximum number of TS executions to report.
            // This configuration option also applies to TJEs under the TS Executions.
            var strMaxExecutionsTS = ConfigurationManager.AppSettings["Reports.MaxExecutionsTS"];

            if (!string.IsNullOrEmpty(strMaxExecutionsTS))
            {
                int nMaxExecutionsTS;
                if (int.TryParse(strMaxExecutionsTS, out nMaxExecutionsTS))
                    _MaxExecutionsTS = nMaxExecutionsTS;
            }
            _Log.DebugFormat("Using Reports.MaxExecutionsTS={0}", _MaxExecutionsTS);
        }

        /// <summary>
        /// Only these six collaborators are injected. Other data managers, such as
        /// ServerRightsManager, TestScenarioDataManager or DefectDataManager, are reached through
        /// static accessors.
        /// </summary>
        public ReportDataManager(IAttachmentDataManager attachmentDataManager,
            IProjectBaseObjectsDataManager projectBaseObjectsDataManager,
            IProjectDataManager projectDataManager,
            IServerRightsManager serverRightsManager,
            IRelationDataManager relationDataManager,
            IDependencyDataManager dependencyDataManager)
        {
            _attachmentDataManager = attachmentDataManager;
            _projectBaseObjectsDataManager = projectBaseObjectsDataManager;
            _projectDataManager = projectDataManager;
            _serverRightsManager = serverRightsManager;
            _relationDataManager = relationDataManager;
            _dependencyDataManager = dependencyDataManager;
        }

        #region IReportDataManager Members

        /// <summary>
        /// Convenience overloads: passing null as the id list selects the folder-based collection
        /// path of the matching full overload.
        /// </summary>
        public RequirementReport GetReport(ReportOptions _options, RequirementReportOptions _requirementReportOptions, int _userId)
        {
            return GetReport(_options, _requirementReportOptions, null, _userId);
        }

        public DefectReport GetReport(ReportOptions _options, DefectReportOptions _defectReportOptions, int _userId)
        {
            return GetReport(_options, _defectReportOptions, null, _userId);
        }

        public TestCaseReport GetReport(ReportOptions _options, TestCaseReportOptions _testCaseReportOptions, int _userId)
        {
            return GetReport(_options, _testCaseReportOptions, null, _userId);
        }

        public TestScenarioReport GetReport(ReportOptions _options, TestScenarioReportOptions _testScenarioReportOptions, int _userId)
        {
            return GetReport(_options, _testScenarioReportOptions, null, _userId);
        }

        /// <summary>
        /// Builds a requirement report. When _onlyTheseObjects is given, as LoadRelatedObjects
        /// does, exactly those ids are fetched across projects. When it is null, each involved
        /// project's folder is read using the report's Recursive and IncludeArchived flags. Both
        /// paths remove objects the user cannot view before anything else is loaded for them.
        /// </summary>
        public RequirementReport GetReport(ReportOptions _options, RequirementReportOptions _requirementReportOptions, IList<int> _onlyTheseObjects, int _userId)
        {
            RequirementReport rep = new RequirementReport();
            rep.SetOptions(_requirementReportOptions);

            // The translator is built for the report's main project and the Requirement type and
            // is validated before any query runs. An invalid filter aborts the whole report with
            // InvalidFilterException carrying the criteria text. The same translated filter is
            // then used by both collection paths.
            TitleFilterTranslator titleFilterTranslator = new TitleFilterTranslator(_requirementReportOptions.FilterString, _options.ProjectId, ObjectType.Requirement, _userId);
            if (!titleFilterTranslator.IsFilterValid())
            {
                throw new InvalidFilterException(string.Format("Invalid filter provided for {0}s in project {1}. See DF027108 for more information.",
                                                         ObjectType.Requirement, _options.ProjectId),
                                                 _requirementReportOptions.FilterCriteria.ToString());
            }

            // Caches the view decision per (project, folder) pair for this call only, so the
            // rights lookup and AllowViewContent check run once per folder even when many
            // requested ids share it.
            Dictionary<Pair<int, int>, bool> projectsWithAccess = new Dictionary<Pair<int, int>, bool>();
            List<Requirement> requirements = null;
            if (_onlyTheseObjects != null)
            {
                bool bOnlyTheseInd = true;
                
                IList<int> objectsWithoutAccess;
                // The callback decides for each candidate object whether it may be fetched; a null
                // rights object for the project counts as denied. Refused ids come back through
                // objectsWithoutAccess but are not used further. Each returned element is cast to
                // Requirement, so any other type in the result would throw InvalidCastException.
                requirements = ProjectBaseObjectsDataManager.GetProjectFolderContentBaseDataForDifferentProjects(
                    new List<int>(_onlyTheseObjects), ObjectType.Requirement,
                    _IsOKtoFetch: info =>
                    {
                        Pair<int, int> pair = new Pair<int, int>(info.ProjectId, info.ProjectFolderId);
                        if (!projectsWithAccess.ContainsKey(pair))
                        {
                            UserRightsInProject userRights = ServerRightsManager.GetUserRightsInProjectWithoutCheckingNoSession(info.ProjectId);
                            projectsWithAccess[pair] = userRights != null && userRights.AllowViewContent(info.ObjectType, info.ProjectFolderId) ==
                                                       PermissionCheckResult.Allowed;
                        }
                        return projectsWithAccess[pair];
                    },
                    titleFilterTranslator.Convert(),
                    _requirementReportOptions.IncludeDescription, 
                    bOnlyTheseInd,
                    out objectsWithoutAccess)
                    .ConvertAll(x => (Requirement)x);
            }
            else
            {
                requirements = new List<Requirement>();
                // Requirements from all involved projects are appended into one list, project
                // after project, keeping each project's query order.
                foreach (var projectId in _options.GetInvolvedProjects())
                {
                    List<Requirement> folderRequirements;

                    // Custom fields are fetched per project, while FolderId, Recursive and
                    // IncludeArchived come from the shared options and are the same for every
                    // project.
                    folderRequirements = new List<Requirement>(ProjectBaseObjectsDataManager.GetProjectFolderRequirements(
                        ProjectDataManager.GetCustomFields(ObjectType.Requirement, projectId),
                        projectId, _options.FolderId, _options.Recursive, false, _options.IncludeArchived,
                        _requirementReportOptions.IncludeDescription,
                        new FilterCriteria(titleFilterTranslator.Convert()), QuerySortLimitInfo.None));

                    // now filter out what the user can't see
                    folderRequirements = aqua.BusinessLogic.ServerSide.Util.RightsManagementBackEndUtils.FilterBaseObjectsByUserRights(
                                            ServerRightsManager.GetUserRightsInProjectWithoutCheckingNoSession(projectId),
                                            folderRequirements).ToList();

                    requirements.AddRange(folderRequirements);
                }
            }

            // Report items are built from the already rights-filtered list. That means pictures,
            // attachments, history and related objects below are only ever looked up for visible
            // ids.
            rep.Requirements = RequirementReportItem.CreateList(requirements, _options);

            // objectIDs keeps the order of requirements and serves as the key list for pictures,
            // related objects and history.
            List<int> objectIDs = GetObjectIds(requirements);

            if (_requirementReportOptions.IncludePictures)
            {
                rep.Pictures = _attachmentDataManager.GetScreenShotInfosByBaseObjectIds(objectIDs);
            }

            // Attachment metadata is always read for items whose base object reports attachments.
            // IncludeAttachments only decides whether the file contents are loaded as well.
            InitializeAttachments(rep.Requirements, _requirementReportOptions.IncludeAttachments);
            InitializeJiraItems(rep.Requirements, _requirementReportOptions.IncludeJiraItems);
            // May call the other GetReport overloads to build nested reports, which in turn call
            // LoadRelatedObjects with their own related options.
            LoadRelatedObjects(rep, _options, _requirementReportOptions, objectIDs, _userId);

            // Called after LoadRelatedObjects, so the related reports or counts set there are
            // already on the report when the table is generated.
            rep.GenerateCrossTable();

            // History is read last and only for the ids of this report's own objects.
            if (_requirementReportOptions.IncludeHistory)
            {
                LoadHistoryData(rep, objectIDs);
            }

            return rep;
        }

        /// <summary>
        /// Uses the same collection scheme as the requirement report, for defects. In addition,
        /// each defect can be wrapped together with the test job executions linked to it.
        /// </summary>
        public DefectReport GetReport(ReportOptions _options, DefectReportOptions _defectReportOptions, IList<int> _onlyTheseObjects, int _userId)
        {
            DefectReport rep = new DefectReport();
            rep.SetOptions(_defectReportOptions);

            TitleFilterTranslator titleFilterTranslator = new TitleFilterTranslator(_defectReportOptions.FilterString, _options.ProjectId, ObjectType.Defect, _userId);
            if (!titleFilterTranslator.IsFilterValid())
            {
                throw new InvalidFilterException(string.Format("Invalid filter provided for {0}s in project {1}. See DF027108 for more information.",
                                                         ObjectType.Defect, _options.ProjectId),
                                                 _defectReportOptions.FilterCriteria.ToString());
            }

            Dictionary<Pair<int, int>, bool> projectsWithAccess = new Dictionary<Pair<int, int>, bool>();
            List<Defect> defects = null;
            if (_onlyTheseObjects != null)
            {
                bool bOnlyTheseInd = true;
                IList<int> objectsWithoutAccess;
                defects = ProjectBaseObjectsDataManager.GetProjectFolderContentBaseDataForDifferentProjects(
                    new List<int>(_onlyTheseObjects), ObjectType.Defect,
                    _IsOKtoFetch: info =>
                    {
                        Pair<int, int> pair = new Pair<int, int>(info.ProjectId, info.ProjectFolderId);
                        if (!projectsWithAccess.ContainsKey(pair))
                        {
                            UserRightsInProject userRights = ServerRightsManager.GetUserRightsInProjectWithoutCheckingNoSession(info.ProjectId);
                            projectsWithAccess[pair] = userRights != null && userRights.AllowViewContent(info.ObjectType, info.ProjectFolderId) ==
                                                       PermissionCheckResult.Allowed;
                        }
                        return projectsWithAccess[pair];
                    },
                    titleFilterTranslator.Convert(),
                    _defectReportOptions.IncludeDescription, 
                    bOnlyTheseInd,
                    out objectsWithoutAccess)
                    .ConvertAll(x => (Defect)x);
            }
            else
            {
                defects = new List<Defect>();
                foreach (var projectId in _options.GetInvolvedProjects())
                {
                    List<Defect> folderDefects;

                    // Unlike the requirement path, the injected instances are used here for the
                    // folder query, the custom fields and the rights lookup.
                    folderDefects = new List<Defect>(
                        _projectBaseObjectsDataManager.GetProjectFolderDefects(
                         _projectDataManager.GetCustomFields(ObjectType.Defect, projectId),
                         projectId, _options.FolderId, _options.Recursive, false, _options.IncludeArchived,
                         _defectReportOptions.IncludeDescription,
                         new FilterCriteria(titleFilterTranslator.Convert()), QuerySortLimitInfo.None));

                    // now filter out what the user can't see
                    folderDefects = aqua.BusinessLogic.ServerSide.Util.RightsManagementBackEndUtils.FilterBaseObjectsByUserRights(
                                            _serverRightsManager.GetUserRightsInProjectWithoutCheckingNoSession(projectId),
                                            folderDefects).ToList();
                    
                    defects.AddRange(folderDefects);
                }
            }

            var defectsWithRelatedTestJobExecutions = new List<ReportDefectWithRelatedTestJobExecutions>();
            foreach (Defect d in defects)
            {
                var repDefect = new ReportDefectWithRelatedTestJobExecutions
                {
                    Defect = d
                };

                // Each related execution is loaded in its latest version. It is kept only if the
                // user may view test cases in the folder of that execution's test case; a missing
                // rights object drops it.
                if (_defectReportOptions.IncludeRelatedExecutions)
                {
                    IList<RelationDefectTJE> relations = RelationDataManager.GetExecutionsRelatedToDefect(d.Id);

                    repDefect.RelatedTestJobExecutions =
                        relations.Select(rel => TestScenarioDataManager.GetTestJobExecutionById(rel.TestJobExecutionId, _assureLastVersion: true))
                            .Where(tje =>
                            {
                                // in tje load the test case + pj + folder - if pj is gone - else load the pj internals so that we can check user rights.
                                aquaThinBaseObject testCase = tje.TestCase;
                                // A lazy-load proxy is replaced by a thin base object fetched by
                                // id before ProjectId and ProjectFolderId are read for the rights
                                // check.
                                if (testCase is ILazyLoadProxy)
                                {
                                    testCase = BaseObjectDataManager.GetThinBaseObject(tje.TestCase.Id);
                                }

                                UserRightsInProject userRts = ServerRightsManager.GetUserRightsInProjectWithoutCheckingNoSession(testCase.ProjectId);
                                if (userRts == null)
                                {
                                    return false;
                                }

                                var checkResult = userRts.AllowViewContent(ObjectType.TestCase, testCase.ProjectFolderId);

                                return checkResult == PermissionCheckResult.Allowed;
                            }).ToList();
                }

                defectsWithRelatedTestJobExecutions.Add(repDefect);
            }

            // When IncludeRelatedExecutions is off, the wrappers are created with
            // RelatedTestJobExecutions left unset.
            rep.Defects = DefectReportItem.CreateList(defectsWithRelatedTestJobExecutions, _options);

            List<int> objectIDs = GetObjectIds(defects);

            if (_defectReportOptions.IncludePictures)
            {
                rep.Pictures = _attachmentDataManager.GetScreenShotInfosByBaseObjectIds(objectIDs);
            }

            InitializeAttachments(rep.Defects, _defectReportOptions.IncludeAttachments);
            InitializeJiraItems(rep.Defects, _defectReportOptions.IncludeJiraItems);
            LoadRelatedObjects(rep, _options, _defectReportOptions, objectIDs, _userId);

            rep.GenerateCrossTable();

            if (_defectReportOptions.IncludeHistory)
            {
                LoadHistoryData(rep, objectIDs);
            }

            return rep;
        }

        /// <summary>
        /// Builds a test case report. It collects test cases, optionally attaches test data and
        /// expands nested test case steps, adds executions together with their visible defects, and
        /// merges screenshots from all these sources into Pictures.
        /// </summary>
        public TestCaseReport GetReport(ReportOptions _options, TestCaseReportOptions _testCaseReportOptions, IList<int> _onlyTheseObjects, int _userId)
        {
            // The session is used to reload each test case with its steps when IncludeTestSteps is
            // set.
            ISession session = NHibernateHelper.GetCurrentSession();
            TestCaseReport report = new TestCaseReport();
            report.SetOptions(_testCaseReportOptions);

            TitleFilterTranslator titleFilterTranslator = new TitleFilterTranslator(_testCaseReportOptions.FilterString, _options.ProjectId, ObjectType.TestCase, _userId);
            if (!titleFilterTranslator.IsFilterValid())
            {
                throw new InvalidFilterException(string.Format("Invalid filter provided for {0}s in project {1}. See DF027108 for more information.",
                                                         ObjectType.TestCase, _options.ProjectId),
                                                 _testCaseReportOptions.FilterCriteria.ToString());
            }


            Dictionary<Pair<int, int>, bool> projectsWithAccess = new Dictionary<Pair<int, int>, bool>();
            List<TestCase> tcs = null;
            if (_onlyTheseObjects != null)
            {
                bool bOnlyTheseInd = true;
                IList<int> objectsWithoutAccess;
                tcs = ProjectBaseObjectsDataManager.GetProjectFolderContentBaseDataForDifferentProjects(
                    new List<int>(_onlyTheseObjects), ObjectType.TestCase,
                    _IsOKtoFetch: info =>
                    {
                        Pair<int, int> pair = new Pair<int, int>(info.ProjectId, info.ProjectFolderId);
                        if (!projectsWithAccess.ContainsKey(pair))
                        {
                            UserRightsInProject userRights = ServerRightsManager.GetUserRightsInProjectWithoutCheckingNoSession(info.ProjectId);
                            projectsWithAccess[pair] = userRights != null && userRights.AllowViewContent(info.ObjectType, info.ProjectFolderId) ==
                                                       PermissionCheckResult.Allowed;
                        }
                        return projectsWithAccess[pair];
                    },
                    titleFilterTranslator.Convert(),
                    _testCaseReportOptions.IncludeDescription,
                    bOnlyTheseInd,
                    out objectsWithoutAccess)
                    .ConvertAll(x => (TestCase)x);
            }
            else
            {
                tcs = new List<TestCase>();
                foreach (var projectId in _options.GetInvolvedProjects())
                {
                    // The folder query passes true for recursion, so subfolders are always
                    // included here whatever _options.Recursive says.
                    List<TestCase> folderedTCs = new List<TestCase>(
                        ProjectBaseObjectsDataManager.GetProjectFolderTestCases(
                            ProjectDataManager.GetCustomFields(ObjectType.TestCase, projectId),
                            projectId, _options.FolderId, true, false, _options.IncludeArchived, _testCaseReportOptions.IncludeDescription,
                            new FilterCriteria(titleFilterTranslator.Convert()), QuerySortLimitInfo.None));

                    // now filter out what the user can't see
                    folderedTCs = aqua.BusinessLogic.ServerSide.Util.RightsManagementBackEndUtils.FilterBaseObjectsByUserRights(
                                            ServerRightsManager.GetUserRightsInProjectWithoutCheckingNoSession(projectId),
                                            folderedTCs).ToList();

                    tcs.AddRange(folderedTCs);
                }
            }

            // Test data is copied into a new list only when the set and its list both exist;
            // otherwise the test case keeps the TestDataList it was fetched with.
            if (_testCaseReportOptions.IncludeTestData)
            {
                foreach (TestCase tc in tcs)
                {
                    TestDataSet testDataSet = TestCaseDataManager.GetTestDataSet(tc.Id);

                    if (testDataSet != null && testDataSet.TestDataList != null)
                    {
                        tc.TestDataList = new List<aqua.Dto.TestData.TestData>(testDataSet.TestDataList.Cast<aqua.Dto.TestData.TestData>());
                    }
                }
            }

            var screenShots = new List<ScreenShotInfo>();

            if (_testCaseReportOptions.IncludeTestSteps)
            {
                foreach (TestCase tc in tcs)
                {
                    // The entity is read again from the session and its step collection
                    // initialized, so the steps are loaded before they are assigned or copied.
                    var tcFromDb = session.Get<TestCase>(tc.Id);
                    NHibernateUtil.Initialize(tcFromDb.TestSteps);

                    // Test cases without nested test case steps simply take the loaded steps as
                    // they are.
                    if (!tcFromDb.IncludesNestedTestCases())
                    {
                        tc.TestSteps = tcFromDb.TestSteps;
                    }
                    else
                    {
                        // Calculate a look-up of nested TCs
                        IDictionary<int, TestCase> nTcs = tcFromDb.CalculateNestedTestCasesDeep(id => TestCaseDataManager.GetTestCaseById(id, false),
                            _assureLastVersion: false);

                        // copy test steps
                        var testSteps = new List<TestStep>(tcFromDb.TestSteps);

                        // replace Nested TC step with steps of the nested TC (recursively)
                        bool done;
                        // Each pass finds the first step of type TestCase, removes it, inserts the
                        // nested test case's steps at the same index and starts again from the
                        // top, so inserted nested steps are expanded on a later pass. Example: [A,
                        // N1, B] with N1 = [C, N2] and N2 = [D] becomes [A, C, N2, B], then [A, C,
                        // D, B]; the third pass finds nothing and the loop ends. A nested id
                        // missing from nTcs just removes its step.
                        do
                        {
                            done = false;
                            for (int i = 0; i < testSteps.Count; i++)
                            {
                                var testStep = testSteps[i];
                                if (testStep.StepType == StepType.TestCase)
                                {
                                    testSteps.RemoveAt(i);
                                    if (testStep.NestedTestCaseId != null && nTcs.ContainsKey(testStep.NestedTestCaseId.Value))
                                    {
                                        var tcNested = nTcs[testStep.NestedTestCaseId.Value];

                                        // Rights are checked against the nested test case's own
                                        // project and folder. The null-conditional makes a missing
                                        // rights object fail the check, which leads to the limited
                                        // step copies instead of the real steps.
                                        if (ServerRightsManager.GetUserRightsInProjectWithoutCheckingNoSession(tcNested.ProjectId)?.AllowViewContent(
                                                ObjectType.TestCase, tcNested.ProjectFolderId) == PermissionCheckResult.Allowed)
                                        {
                                            testSteps.InsertRange(i, tcNested.TestSteps);
                                        }
                                        else
                                        {
                                            // we do not have the rights to know what is  inside - return a dummy
                                            testSteps.InsertRange(i, tcNested.TestSteps.ToList().ConvertAll(ts => ts.GetLimitedyCopy()));
                                        }
                                    }

                                    done = true;
                                    break;
                                }
                            }
                        } while (done);

                        tc.TestSteps = testSteps;

                        // Screenshots of every nested test case are deduplicated by CheckSum
                        // across all test cases of this report before they are added to Pictures
                        // at the end.
                        if (_testCaseReportOptions.IncludePictures)
                        {
                            // Add screenshots of nested test cases to the top level test case so that
                            // they are available for the report.
                            foreach (TestCase nestedTC in nTcs.Values)
                            {
                                foreach (ScreenShotInfo screenShot in nestedTC.ScreenShots)
                                {
                                    if (!screenShots.Any(s => s.CheckSum == screenShot.CheckSum))
                                    {
                                        screenShots.Add(screenShot);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // This list collects execution screenshots, deduplicated by CheckSum across all test
            // cases.
            var tjes = new List<ScreenShotInfo>();
            var tceToTjeMapping = new Dictionary<int, IList<ReportTestJobExecutionWithRelatedDefects>>();

            if (_testCaseReportOptions.IncludeExecutions)
            {
                // Evaluate the filter exactly once
                var filter = new FilterCriteria(_testCaseReportOptions.FilterCriteria, new HashSet<FilterTarget>(new[] { FilterTarget.TestJobExecution }));
                foreach (TestCase tc in tcs)
                {
                    // A config file setting controls the max number of test executions to send to the report server
                    int maxResults = (_MaxExecutionsTC == 0)
                        ? int.MaxValue
                        : _MaxExecutionsTC;
                    int tcId = tc.Id;
                    // SqlDateTime.MaxValue is the latest date a SQL datetime can hold. It serves
                    // as the date bound together with maxResults, where a configured 0 has already
                    // become int.MaxValue.
                    DateTime date = SqlDateTime.MaxValue.Value;

                    var execs = TestScenarioDataManager.GetTestJobExecutionsByTestCaseAndDateOlder(tcId, date, maxResults, false);

                    // Remove the ones that do not match the filter
                    var execsToRemove = new List<TestJobExecutionHeader>();
                    // Non-matching executions are collected first and removed in a second loop,
                    // because removing from execs while enumerating it would throw.
                    foreach (var e in execs)
                    {
                        if (!filter.IsObjectMatching(e))
                        {
                            execsToRemove.Add(e);
                        }
                    }
                    foreach (var e in execsToRemove)
                    {
                        execs.Remove(e);
                    }

                    var tjesEx = new List<ReportTestJobExecutionWithRelatedDefects>();
                    foreach (var tje in execs)
                    {
                        // Each header is reloaded as a full execution in its latest version. That
                        // object supplies the screenshots and is the entry stored in the report.
                        TestJobExecution tjeFromDB = TestScenarioDataManager.GetTestJobExecutionById(tje.Id, _assureLastVersion: true);

                        if (_testCaseReportOptions.IncludePictures)
                        {
                            foreach (ScreenShotInfo ss in tjeFromDB.ScreenShots)
                            {
                                if (tjes.FirstOrDefault(elem => (elem.CheckSum == ss.CheckSum)) == null)
                                {
                                    tjes.Add(ss);
                                }
                            }
                        }

                        // do not use tjeFromDB.RelatedDefects, because it returns ALL entities (even for different project) and _thus_ does not respect
                        // the rights settings!
                        var relatedDefects = RelationDataManager.GetDefectsRelatedToExecution(tjeFromDB.Id).Select(rel => new ReportTJERelatedDefect
                        {
                            Defect = DefectDataManager.GetDefectById(rel.DefectId),
                            TestStepExecutionIndex = rel.TestStepExecutionIndex
                        }).Where(df => {
                            // Defects whose folder the user may not view are dropped, and so are
                            // all defects when there is no rights object for their project.
                            UserRightsInProject userRts = ServerRightsManager.GetUserRightsInProjectWithoutCheckingNoSession(df.Defect.ProjectId);
                            return userRts != null && userRts.AllowViewContent(ObjectType.Defect, df.Defect.ProjectFolderId) == PermissionCheckResult.Allowed;
                        }).ToList();
                        var tjeWithDefects = new ReportTestJobExecutionWithRelatedDefects
                        {
                            TestJobExecution = tjeFromDB,
                            RelatedDefects = relatedDefects
                        };
                        tjesEx.Add(tjeWithDefects);
                    }

                    // Indexer assignment means a repeated test case id overwrites its earlier
                    // entry instead of throwing.
                    tceToTjeMapping[tc.Id] = tjesEx;
                }
            }

            report.TestCases = new List<TestCaseReportItem>();
            foreach (TestCase tc in tcs)
            {
                // Test cases without an entry get a null execution list; this applies to all of
                // them when executions are not included.
                IList<ReportTestJobExecutionWithRelatedDefects> rtjWD = tceToTjeMapping.ContainsKey(tc.Id) ? tceToTjeMapping[tc.Id] : null;
                report.TestCases.Add(new TestCaseReportItem(tc, _options, rtjWD));
            }

            List<int> objectIDs = GetObjectIds(tcs);

            // Pictures combine the test cases' own screenshots with the nested-test-case and
            // execution screenshots gathered above. Each extra list is deduplicated only within
            // itself, not against the others or the first set.
            if (_testCaseReportOptions.IncludePictures)
            {
                report.Pictures = _attachmentDataManager.GetScreenShotInfosByBaseObjectIds(objectIDs);
                screenShots.ForEach(ssi => report.Pictures.Add(ssi));
                tjes.ForEach(ssi => report.Pictures.Add(ssi));
            }

            InitializeAttachments(report.TestCases, _testCaseReportOptions.IncludeAttachments);
            InitializeJiraItems(report.TestCases, _testCaseReportOptions.IncludeJiraItems);
            LoadRelatedObjects(report, _options, _testCaseReportOptions, objectIDs, _userId);

            // Test case reports call GenerateSummaryLists, whereas the other report types call
            // GenerateCrossTable.
            report.GenerateSummaryLists();

            if (_testCaseReportOptions.IncludeHistory)
            {
                LoadHistoryData(report, objectIDs);
            }

            return report;
        }


        /// <summary>
        /// Builds a test scenario report. It collects scenarios, optionally loads their test jobs
        /// with rights masking, gathers executions up to the configured bound and their visible
        /// defects, then resolves value set names for test jobs before related objects and history
        /// are added.
        /// </summary>
        public TestScenarioReport GetReport(ReportOptions _options, TestScenarioReportOptions _testScenarioReportOptions, IList<int> _onlyTheseObjects, int _userId)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            TestScenarioReport report = new TestScenarioReport();
            report.SetOptions(_testScenarioReportOptions);

            var projectsWithAccess = new Dictionary<Pair<int, int>, bool>();

            TitleFilterTranslator titleFilterTranslator = new TitleFilterTranslator(_testScenarioReportOptions.FilterString, _options.ProjectId, ObjectType.TestScenario, _userId);
            if (!titleFilterTranslator.IsFilterValid())
            {
                throw new InvalidFilterException(string.Format("Invalid filter provided for {0}s in project {1}. See DF027108 for more information.",
                                                         ObjectType.TestScenario, _options.ProjectId),
                                                 _testScenarioReportOptions.FilterCriteria.ToString());
            }

            List<TestScenario> tss = null;
            if (_onlyTheseObjects != null)
            {
                bool bOnlyTheseInd = true;
                IList<int> objectsWithoutAccess;
                tss = ProjectBaseObjectsDataManager.GetProjectFolderContentBaseDataForDifferentProjects(
                    new List<int>(_onlyTheseObjects), ObjectType.TestScenario,
                    _IsOKtoFetch: info =>
                    {
                        Pair<int, int> pair = new Pair<int, int>(info.ProjectId, info.ProjectFolderId);
                        if (!projectsWithAccess.ContainsKey(pair))
                        {
                            UserRightsInProject userRights = ServerRightsManager.GetUserRightsInProjectWithoutCheckingNoSession(info.ProjectId);
                            projectsWithAccess[pair] = userRights != null && userRights.AllowViewContent(info.ObjectType, info.ProjectFolderId) ==
                                                       PermissionCheckResult.Allowed;
                        }
                        return projectsWithAccess[pair];
                    },
                    titleFilterTranslator.Convert(),
                    _testScenarioReportOptions.IncludeDescription,
                    bOnlyTheseInd,
                    out objectsWithoutAccess)
                    .ConvertAll(x => (TestScenario)x);
            }
            else
            {
                tss = new List<TestScenario>();
                foreach (var projectId in _options.GetInvolvedProjects())
                {
                    // Recursion is forced to true here, and no description flag is passed for
                    // scenarios.
                    List<TestScenario> folderedTss = new List<TestScenario>(ProjectBaseObjectsDataManager.GetProjectFolderTestScenarios(
                        ProjectDataManager.GetCustomFields(ObjectType.TestScenario, projectId), projectId, _options.FolderId, true, 
                        false, _options.IncludeArchived, new FilterCriteria(titleFilterTranslator.Convert()), QuerySortLimitInfo.None));

                    // now filter out what the user can't see
                    folderedTss = aqua.BusinessLogic.ServerSide.Util.RightsManagementBackEndUtils.FilterBaseObjectsByUserRights(
                                            ServerRightsManager.GetUserRightsInProjectWithoutCheckingNoSession(projectId),
                                            folderedTss).ToList();

                    tss.AddRange(folderedTss);
                }
            }

            if (_onlyTheseObjects != null)
            {
                // filter out the Objects that are in the Project but Folder is NOT in our subtree.
                FilterForTheseObjects(tss, _onlyTheseObjects);
            }

            if (_testScenarioReportOptions.IncludeTestJobs)
            {
                // Replaces each scenario's TestJobs with the collection loaded from the session
                // and masks test cases the user may not view.
                LoadTestJobs(tss);
            }

            var screenShots = new List<ScreenShotInfo>();
            var tceToTjeMapping = new Dictionary<int, IList<ReportTestJobExecutionWithRelatedDefects>>();

            if (_testScenarioReportOptions.IncludeExecutions)
            {
                foreach (TestScenario ts in tss)
                {
                    var tjesEx = new List<ReportTestJobExecutionWithRelatedDefects>();

                    // Scenario executions are taken in reverse of the order the data manager
                    // returns them, and the bound below applies in that reversed order.
                    List<TestScenarioExecution> tseList = TestScenarioDataManager.GetTestScenarioExecutionsByTestScenario(
                        ts.Id).Reverse().ToList();

                    // A config file setting controls the max number of test executions to send to the report server
                    int maxResults = (_MaxExecutionsTS == 0)
                        ? int.MaxValue
                        : _MaxExecutionsTS;
                    foreach (TestScenarioExecution tse in tseList)
                    {
                        var tsId = ts.Id;
                        var tseId = tse.Id;
                        // SqlDateTime.MinValue is the earliest date a SQL datetime can hold and is
                        // used as the date bound for every scenario execution.
                        DateTime date = SqlDateTime.MinValue.Value;
                        var jobExecutions = (TestScenarioDataManager.GetTestJobExecutionsByTestScenarioExecutionAndDate(tsId, tseId, date));

                        foreach (var tje in jobExecutions)
                        {
                            // do not use tje.RelatedDefects, because it returns ALL entities (even for different project) and _thus_ does not respect
                            // the rights settings!
                            var relatedDefects = RelationDataManager.GetDefectsRelatedToExecution(tje.Id).Select(rel => new ReportTJERelatedDefect
                            {
                                Defect = DefectDataManager.GetDefectById(rel.DefectId),
                                TestStepExecutionIndex = rel.TestStepExecutionIndex
                            }).Where(df =>
                            {
                                UserRightsInProject userRts = ServerRightsManager.GetUserRightsInProjectWithoutCheckingNoSession(df.Defect.ProjectId);
                                return userRts != null && userRts.AllowViewContent(ObjectType.Defect, df.Defect.ProjectFolderId) == PermissionCheckResult.Allowed;
                            }).ToList();

                            TestJobExecution tjeFromDB = TestScenarioDataManager.GetTestJobExecutionById(tje.Id, _assureLastVersion: true);

                            var execWithDefects = new ReportTestJobExecutionWithRelatedDefects
                            {
                                TestJobExecution = tjeFromDB,
                                RelatedDefects = relatedDefects
                            };
                            tjesEx.Add(execWithDefects);
                        }

                        // The bound is tested only after all job executions of one scenario
                        // execution are added. Example: with 1000 and batches of 600, the first
                        // check sees 600 and goes on, the second sees 1200 and stops, and all 1200
                        // remain in the report.
                        if (tjesEx.Count >= maxResults)
                        {
                            _Log.DebugFormat("Do not load next TSE because we have already reached a maximum number of TJE ({0} >= {1})",
                                tjesEx.Count, maxResults);
                            break;
                        }
                    }

                    foreach (var tjeWithDefects in tjesEx)
                    {
                        TestJobExecution tje = tjeWithDefects.TestJobExecution;

                        // following code was added to deal with tje's that are only persisted because the
                        // TC was copied to another Project.
                        if (tje.TestCase != null && !LazyLoadHelper.IsInitialized(tje.TestCase))
                        {
                            // Evicting the uninitialized proxy first keeps the following Get from
                            // being served that same proxy out of the session.
                            session.Evict(tje.TestCase);
                            tje.TestCase = session.Get<TestCase>(tje.TestCase.Id);
                        }

                        // Screenshots from the executions kept above are deduplicated by CheckSum
                        // across all scenarios of the report.
                        if (_testScenarioReportOptions.IncludePictures)
                        {
                            foreach (ScreenShotInfo ss in tjeWithDefects.TestJobExecution.ScreenShots)
                            {
                                if (screenShots.FirstOrDefault(elem => (elem.CheckSum == ss.CheckSum)) == null)
                                {
                                    screenShots.Add(ss);
                                }
                            }
                        }
                    }

                    // Add throws ArgumentException if the same scenario id occurs twice in tss.
                    tceToTjeMapping.Add(ts.Id, tjesEx);
                }
            }

            report.TestScenarios = new List<TestScenarioReportItem>();
            foreach (TestScenario ts in tss)
            {
                // Scenarios without an entry, including all of them when executions are off,
                // receive a null execution list.
                IList<ReportTestJobExecutionWithRelatedDefects> rtjWD = tceToTjeMapping.ContainsKey(ts.Id) ? tceToTjeMapping[ts.Id] : null;
                report.TestScenarios.Add(new TestScenarioReportItem(ts, _options, rtjWD));
            }

            List<int> objectIDs = GetObjectIds(tss);

            if (_testScenarioReportOptions.IncludePictures)
            {
                if (_testScenarioReportOptions.IncludeTestJobs)
                {
                    // With test jobs included, the jobs' test case ids are appended so that their
                    // screenshots load too, and repeats are possible. The enlarged objectIDs list
                    // is also what LoadRelatedObjects and LoadHistoryData receive further down.
                    objectIDs.AddRange(tss.SelectMany(ts => ts.TestJobs.Select(tj => tj.TestCaseId)));
                }
                report.Pictures = _attachmentDataManager.GetScreenShotInfosByBaseObjectIds(objectIDs);
                screenShots.ForEach(ssi => report.Pictures.Add(ssi));
            }

            InitializeAttachments(report.TestScenarios, _testScenarioReportOptions.IncludeAttachments);
            InitializeJiraItems(report.TestScenarios, _testScenarioReportOptions.IncludeJiraItems);

            var testCasesForValueSerIds = new List<int>();
            //initialize test Data value sets only when test jobs are included
            foreach (TestScenarioReportItem tsri in report.TestScenarios)
            {
                // Only test jobs that carry a non-empty ValueSetKey contribute a test case id; the
                // ids are deduplicated before the test data sets are fetched in one call.
                if (tsri.TestJobs != null)
                {
                    foreach (TestJobReportItem tjri in tsri.TestJobs)
                    {
                        if (tjri.TestJob != null && !string.IsNullOrEmpty(tjri.TestJob.ValueSetKey))
                        {
                            testCasesForValueSerIds.Add(tjri.TestJob.TestCaseId);
                        }
                    }
                }
            }

            // remove doubles
            testCasesForValueSerIds = testCasesForValueSerIds.Distinct().ToList();

            // get test data sets
            var testDataSets = ServiceLocator.ServiceProvider.GetRequiredService<ITestCaseDataManager>().GetTestDataSetsInfos(testCasesForValueSerIds);

            // assign value set name instead of value set guid
            foreach (TestScenarioReportItem tsri in report.TestScenarios)
            {
                if (tsri.TestJobs != null)
                {
                    foreach (TestJobReportItem tjri in tsri.TestJobs)
                    {
                        if (tjri.TestJob != null && !string.IsNullOrEmpty(tjri.TestJob.ValueSetKey))
                        {
                            // Jobs whose test case has no entry in testDataSets, or whose set has
                            // no FirstInfo, keep ValueSet unset. Otherwise the stored key is
                            // looked up and replaced by the value set's name.
                            if (testDataSets.ContainsKey(tjri.TestJob.TestCaseId))
                            {
                                var testDataSetFromDB = testDataSets[tjri.TestJob.TestCaseId];

                                if (testDataSetFromDB.FirstInfo != null)
                                {
                                    tjri.ValueSet = testDataSetFromDB.FirstInfo.FindValueSetNameByGuid(tjri.TestJob.ValueSetKey);
                                }
                            }
                        }
                    }
                }
            }

            // Runs after value set names are filled, using objectIDs, which may now include the
            // test jobs' test case ids.
            LoadRelatedObjects(report, _options, _testScenarioReportOptions, objectIDs, _userId);

            report.GenerateCrossTable();

            if (_testScenarioReportOptions.IncludeHistory)
            {
                LoadHistoryData(report, objectIDs);
            }

            return report;
        }

        /// <summary>
        /// Handles four object types in turn. For each type, non-null related options produce a
        /// full nested report restricted to the dependent objects, attached together with a mapping
        /// back to the sources. Null options only store dependency counts per source object. Nested
        /// reports use the same general options and user id as the outer report.
        /// </summary>
        private void LoadRelatedObjects(BaseObjectReport _report, ReportOptions _generalOptions, BaseObjectReportOptions _options, IList<int> _objectIds, int _userId)
        {
            if (_options.RelatedRequirements != null)
            {
                // DependencyMapping is built from the outer object ids and the target type. Its
                // target ids decide exactly which objects the nested report loads, and GetMapping
                // links the nested report's items back to the source ids.
                var dep = new DependencyMapping(_objectIds, ObjectType.Requirement);
                RequirementReport repReq = GetReport(_generalOptions, _options.RelatedRequirements,
                    dep.GetTargetObjectIds(), _userId);
                _report.SetRelatedRequirementsReport(repReq, dep.GetMapping(repReq.Requirements));
            }
            else
            {
                // Without nested options, only the number of dependencies of this type per object
                // is recorded.
                var counts = _dependencyDataManager.GetDependenciesCountsForObjects(_objectIds,
                    ObjectType.Requirement);
                _report.SetRelatedRequirementsCounts(counts);
            }

            if (_options.RelatedDefects != null)
            {
                var dep = new DependencyMapping(_objectIds, ObjectType.Defect);
                DefectReport repDefect = GetReport(_generalOptions, _options.RelatedDefects, dep.GetTargetObjectIds(), _userId);
                _report.SetRelatedDefectsReport(repDefect, dep.GetMapping(repDefect.Defects));
            }
            else
            {
                var counts = _dependencyDataManager.GetDependenciesCountsForObjects(_objectIds, ObjectType.Defect);
                _report.SetRelatedDefectsCounts(counts);
            }

            if (_options.RelatedTestCases != null)
            {
                var dep = new DependencyMapping(_objectIds, ObjectType.TestCase);
                TestCaseReport repTC = GetReport(_generalOptions, _options.RelatedTestCases, dep.GetTargetObjectIds(), _userId);
                _report.SetRelatedTestCasesReport(repTC, dep.GetMapping(repTC.TestCases));
            }
            else
            {
                var counts = _dependencyDataManager.GetDependenciesCountsForObjects(_objectIds, ObjectType.TestCase);
                _report.SetRelatedTestCasesCounts(counts);
            }

            if (_options.RelatedTestScenarios != null)
            {
                var dep = new DependencyMapping(_objectIds, ObjectType.TestScenario);
                TestScenarioReport repTS = GetReport(_generalOptions, _options.RelatedTestScenarios, dep.GetTargetObjectIds(), _userId);
                _report.SetRelatedTestScenariosReport(repTS, dep.GetMapping(repTS.TestScenarios));
            }
            else
            {
                var counts = _dependencyDataManager.GetDependenciesCountsForObjects(_objectIds, ObjectType.TestScenario);
                _report.SetRelatedTestScenariosCounts(counts);
            }
        }

        /// <summary>
        /// Attaches linked issue relations to report items when loadData is set; with false it
        /// returns immediately and the items are left untouched.
        /// </summary>
        private void InitializeJiraItems(IEnumerable<ReportItem> report, bool loadData)
        {
            if (!loadData)
            {
                return;
            }

            // Keys are item ids in string form, so they can match relation SourceId. ToDictionary
            // throws ArgumentException if two items share an id.
            var lookup = report.ToDictionary(r => r.Id.ToString());

            // The string ids go to InClauseHelper.RetrieveWithInClause, which passes subsets of
            // them to the relation query. Only ReferencedBy relations whose target type is
            // JiraIssue are kept, grouped by source id.
            var toLookup = InClauseHelper.RetrieveWithInClause<string, Relation>(lookup.Keys.ToList(),
                    subItems => _relationDataManager.GetRelationsBySource(RelationType.ReferencedBy, RelationItemType.BaseObject, subItems))
                .Where(r => r.TargetType == RelationItemType.JiraIssue).ToLookup(r => r.SourceId);

            foreach (var grouping in toLookup)
            {
                // Each returned source id must be one of the lookup keys, otherwise the indexer
                // throws KeyNotFoundException. Items with no matching relations are never called.
                lookup[grouping.Key].SetRelatedJiraIssues(grouping.Select(relation => new JiraIssueReportItem(relation)).ToList());
            }
        }

        /// <summary>
        /// Hands the history items of all given ids to the report in one call.
        /// </summary>
        private void LoadHistoryData(BaseObjectReport _report, List<int> _objectIds)
        {
            _report.SetHistoryData(SimpleHistoryDataManager.GetSimpleHistoryItemsForBaseObjects(_objectIds));
        }

        /// <summary>
        /// Returns the ids in list order, keeping duplicates; an empty list gives an empty result.
        /// </summary>
        private List<int> GetObjectIds<T>(IList<T> _objects) where T : aquaThinBaseObject
        {
            var IDs = new List<int>();

            foreach (T t in _objects)
            {
                var to = t as aquaThinBaseObject;
                IDs.Add(to.Id);
            }

            return IDs;
        }

        /// <summary>
        /// Removes in place every object whose id is not in _objectsToKeep. A duplicate id in
        /// _objectsToKeep makes Dictionary.Add throw ArgumentException before anything is removed.
        /// </summary>
        private void FilterForTheseObjects<T>(List<T> _objects, IList<int> _objectsToKeep) where T : aquaThinBaseObject
        {
            var dict = new Dictionary<int, bool>();
            foreach (var obj in _objectsToKeep)
                dict.Add(obj, true);
            _objects.RemoveAll(_obj => !dict.ContainsKey(_obj.Id));
        }

        /// <summary>
        /// For each scenario, reloads it from the session, initializes its test job collection and
        /// copies that collection onto the passed object. Each job's test case is then loaded and
        /// checked against the user's view rights, with decisions cached per (project, folder).
        /// </summary>
        private void LoadTestJobs(IList<TestScenario> objects)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            var projectsWithAccess = new Dictionary<Pair<int, int>, bool>();

            foreach (var od in objects)
            {
                TestScenario ts = session.Get<TestScenario>(od.Id);

                // An uninitialized instance is evicted and fetched again, so that TestJobs is read
                // from a loaded entity.
                if (!LazyLoadHelper.IsInitialized(ts))
                {
                    ts = NHibernateHelper.EvictAndReGet<TestScenario>(session, ts, ts.Id);
                }

                NHibernateUtil.Initialize(ts.TestJobs);
                od.TestJobs = ts.TestJobs;

                foreach (TestJob td in od.TestJobs)
                {
                    if (td.TestCase != null && !LazyLoadHelper.IsInitialized(td.TestCase))
                    {
                        td.TestCase = NHibernateHelper.EvictAndReGet<TestCase>(session, td.TestCase, td.TestCase.Id);
                        // Reading Count forces the re-fetched test case's step collection to load;
                        // the value itself is not used.
                        var x = td.TestCase.TestSteps.Count;
                    }

                    // Jobs without a test case are skipped and are neither checked nor masked.
                    if (td.TestCase == null)
                    {
                        continue;
                    }

                    Pair<int, int> pair = new Pair<int, int>(td.TestCase.ProjectId, td.TestCase.ProjectFolderId);
                    if (!projectsWithAccess.ContainsKey(pair))
                    {
                        UserRightsInProject userRights = ServerRightsManager.GetUserRightsInProjectWithoutCheckingNoSession(td.TestCase.ProjectId);
                        projectsWithAccess[pair] = userRights != null && userRights.AllowViewContent(ObjectType.TestCase, td.TestCase.ProjectFolderId) ==
                                                PermissionCheckResult.Allowed;
                    }

                    // Test cases in folders the user may not view are replaced by a new TestCase
                    // holding only the original Id and Name. The job still shows which test case
                    // it runs without exposing its content.
                    if (!projectsWithAccess[pair])
                    {
                        string td_tcName = td.TestCase.Name;
                        int td_tcId = td.TestCase.Id;
                        td.TestCase = null;
                        td.TestCase = new TestCase();
                        td.TestCase.Id = td_tcId;
                        td.TestCase.Name = td_tcName;
                    }
                }
            }
        }

        /// <summary>
        /// Sets attachments only on items whose base object reports HasAttachment. The metadata is
        /// read for each such item; with _loadData, every file is also wrapped in a HostedFile with
        /// its contents.
        /// </summary>
        private void InitializeAttachments(IEnumerable<ReportItem> items, bool _loadData)
        {
            foreach (ReportItem item in items)
            {
                if (item.GetBaseObject().HasAttachment)
                {
                    IList<HostedFileInfo> infos = _attachmentDataManager.GetHostedFileInfoByBaseObjectId(item.Id);

                    if (_loadData)
                    {
                        var infosExtended = new List<HostedFileInfo>();
                        foreach (HostedFileInfo info in infos)
                        {
                            // HostedFile is built from the info and given the info's Id
                            // explicitly; its Data is then read with one call per file.
                            var infoExtended = new HostedFile(info);
                            infoExtended.Id = info.Id;

                            infoExtended.Data = _attachmentDataManager.GetHostedFileData(info.Id);

                            infosExtended.Add(infoExtended);
                        }

                        item.SetAttachments(infosExtended);
                    }
                    else
                    {
                        item.SetAttachments(infos);
                    }

                }
            }
        }

        /// <summary>
        /// Retrieves all report definition info objects in a project
        /// </summary>
        /// <param name="_projectId">project id</param>
        /// <param name="_currentUserId">the id of the current user</param>
        /// <returns>a list of report definition infos</returns>
        public IList<ReportDefinitionInfo> GetProjectReportDefinitions(int _projectId, int _currentUserId)
        {
            // Matches definitions in the project that are not in the recycle bin and are either
            // not private or owned by the current user. The owner comparison uses the user info
            // object returned for _currentUserId.
            return NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(ReportDefinitionInfo))
                .Add(Restrictions.Eq("ProjectId", _projectId))
                .Add(Restrictions.Eq("InRecycleBin", false))
                .Add(Restrictions.Or(
                        Restrictions.Eq("Private", false),
                        Restrictions.Eq("Owner", UserDataManager.GetUserInfo(_currentUserId, false)))
                ).List<ReportDefinitionInfo>();
        }

        /// <summary>
        /// Retrieves all report definition info objects in a project regardless if they
        /// are public or private (note that this method should be only used for export, as opposed to GetProjectReportDefinitions).
        /// </summary>
        /// <param name="_projectId">project id</param>
        /// <returns>a list of all report definition infos</returns>
        public IList<ReportDefinitionInfo> GetAllProjectReportDefinitions(int _projectId)
        {
            // Uses the same query without the privacy condition, so private definitions of every
            // user are returned as well.
            return NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(ReportDefinitionInfo))
                .Add(Restrictions.Eq("ProjectId", _projectId))
                .Add(Restrictions.Eq("InRecycleBin", false))
                .List<ReportDefinitionInfo>();
        }

        /// <summary>
        /// Gets a report definition by its id
        /// </summary>
        /// <param name="_id">the report definition id</param>
        /// <returns>a report definition, null if the id does not exist or the entity is in the Recycle Bin</returns>
        public ReportDefinition GetReportDefinition(int _id)
        {
            // The cast to ReportDefinitionInfo is what gives access to the InRecycleBin flag
            // checked below.
            var result = NHibernateHelper.GetCurrentSession().Get<ReportDefinition>(_id);

            // Exclude entities from Recycle Bin
            if (result != null && ((ReportDefinitionInfo)result).InRecycleBin)
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Gets a report definition info by its id
        /// </summary>
        /// <param name="_id">the report definition info id</param>
        /// <returns>a report definition, null if the id does not exist or the entity is in the Recycle Bin</returns>
        public ReportDefinitionInfo GetReportDefinitionInfo(int _id)
        {
            var result = NHibernateHelper.GetCurrentSession().Get<ReportDefinitionInfo>(_id);

            // Exclude entities from Recycle Bin
            if (result != null && result.InRecycleBin)
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Gets the names of all report definitions in the given project
        /// </summary>
        /// <param name="_targetProjectId">target project id</param>
        /// <returns>a list of report definition names</returns>
        public IList<string> GetReportDefinitionNames(int _targetProjectId)
        {
            // HQL query that returns only names of ReportDefinition entities in the target
            // project. It has no InRecycleBin condition, so names of recycle bin entries are
            // included.
            return NHibernateHelper.GetCurrentSession().CreateQuery("select rd.Name from ReportDefinition rd where rd.ProjectId=:ProjectId")
               .SetInt32("ProjectId", _targetProjectId)
               .List<string>();
        }

        #endregion
    }
}
