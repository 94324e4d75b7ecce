/*
 * Fetches one page of test job executions for a project folder, optionally with statistics on the
 * scenario executions in that page. GetExecutionsInProject builds per-object-type project infos
 * through PrepareDataFetchProjectInfos. It passes them to a TestJobExecutionDataFetchManager with
 * the user id, archive flag, filter, sort and paging values, then reads the count and the items
 * from the current NHibernate session. PrepareDataFetchProjectInfos asks
 * BaseObjectDataFetchManagerAccessor for a test case info and a test scenario info and keeps each
 * one that is not null.
 */
using aqua.DataAccess;
using aqua.DataFetch;
using aqua.Dto;
using aqua.Dto.Interfaces;
using aqua.Dto.RightsManagement;
using aqua.Dto.TestScenarios;
using aqua.Utils;
using System.Collections.Generic;
using System.Linq;

namespace aqua.DataAccess.DataFetch
{
    public static class TestJobExecutionDataFetchManagerAccessor
    {
        /// <summary>
        /// Получение списка результатов выполнения сценариев в проекте
        /// </summary>
		public static TestJobExecutionDataFetchResult GetExecutionsInProject(TestJobExecutionDataFetchParameters parameters)
        {
            // A one-element array of project/folder pairs; the loop gathers the infos of each pair
            // into one list.
            ProjectFolderHolder[] prjFolderArr = new ProjectFolderHolder[] { new ProjectFolderHolder(parameters.ProjectId, parameters.FolderId) };
            List<ObjectTypeDataFetchProjectInfo> resultDataProjectInfos = new List<ObjectTypeDataFetchProjectInfo>();
            foreach (ProjectFolderHolder prjFolder in prjFolderArr)
            {
                int _projectId = prjFolder.ProjectId;
                int _folderId = prjFolder.FolderId;
                resultDataProjectInfos.AddRange(PrepareDataFetchProjectInfos(_projectId, _folderId, parameters.Recursive, parameters.UserRightsInCustomer));
            }

            // Count and items are read in two separate calls on the same current session, and the
            // result carries both together with FirstResult and MaxResults.
            TestJobExecutionDataFetchManager dataFetchManager = new TestJobExecutionDataFetchManager(parameters.UserRightsInCustomer.UserId, resultDataProjectInfos, parameters.IncludeArchived, parameters.Filter, parameters.Sort, parameters.FirstResult, parameters.MaxResults);
            int count = dataFetchManager.GetCount(NHibernateHelper.GetCurrentSession());
            IList<TestJobExecutionHeader> items = dataFetchManager.GetItems(NHibernateHelper.GetCurrentSession());
            TestJobExecutionDataFetchResult result = new TestJobExecutionDataFetchResult(parameters.FirstResult, parameters.MaxResults, count, items);

            if (parameters.IncludeStatistics)
            {
                // Statistics cover only the scenario executions of the returned items, not of all
                // matching rows.
                var ids = result.Items
                        .Select(i => i.TestScenarioExecution.Id)
                        .OrderBy(x => x);

                // The set drops repeated ids, e.g. executions 7, 3, 7 give the two ids 3 and 7.
                HashSet<int> idsSorted = new HashSet<int>(ids);

                result.Statistics = TestJobExecutionDataFetchManager.GetTestScenarioExecutionStatistics(NHibernateHelper.GetCurrentSession(), idsSorted);
            }

            return result;
        }

        /// <summary>
        /// Prepares the data fetch parameters.
        /// </summary>
        /// <param name="_projectId">The project id.</param>
        /// <param name="_folderId">The folder id.</param>
        /// <param name="_recursive">Additionaly load object from child folders.</param>
        public static IList<ObjectTypeDataFetchProjectInfo> PrepareDataFetchProjectInfos(int _projectId, int _folderId, bool _recursive, UserRightsInCustomer _userRightsInCustomer)
        {
            List<ObjectTypeDataFetchProjectInfo> ret = new List<ObjectTypeDataFetchProjectInfo>();
            // A null info leaves that object type out of the list; if both calls return null, the
            // list is empty.
            IDataFetchProjectInfo projectTestCaseInfo = BaseObjectDataFetchManagerAccessor.PrepareDataFetchProjectInfo(ObjectType.TestCase, _projectId, _folderId, _recursive, _userRightsInCustomer);
            if (projectTestCaseInfo != null)
            {
                ret.Add(new ObjectTypeDataFetchProjectInfo(ObjectType.TestCase, projectTestCaseInfo));
            }
            IDataFetchProjectInfo projectTestScenarioInfo = BaseObjectDataFetchManagerAccessor.PrepareDataFetchProjectInfo(ObjectType.TestScenario, _projectId, _folderId, _recursive, _userRightsInCustomer);
            if (projectTestScenarioInfo != null)
            {
                ret.Add(new ObjectTypeDataFetchProjectInfo(ObjectType.TestScenario, projectTestScenarioInfo));
            }

            return ret;
        }
    }
}
