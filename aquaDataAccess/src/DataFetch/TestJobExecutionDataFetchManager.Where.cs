using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using aqua.DataAccess.Filtering;
using aqua.Dto;
using aqua.Dto.Reports;
using aqua.Dto.TestScenarios;
using aqua.Utils.Touples;
using DevExpress.Data.Filtering;

namespace aqua.DataAccess.DataFetch
{
    public partial class TestJobExecutionDataFetchManager
    {
        /// <summary>
        /// The where clause over "tje" (TestJobExecutionHeader): the executions of the test cases
        /// (or test scenarios) in each project part, joined with OR, whose test case (or scenario)
        /// is not in the recycle bin, and the filter. The filter names properties of the
        /// execution header ("Status", "TestCase.Name"). Rebuilds the criteria and parameter
        /// lists, so it must run before the parameters are bound.
        /// </summary>
        private string GenerateWhereClause(IDictionary<string, OuterJoinInfo> _outerJoins)
        {
            _AdditionalFilterParameterValues = new List<Pair<string, object>>();
            _FilterCriteria = null;

            var where = new StringBuilder();
            where.Append(" ( 1=0 ");
            int index = 0;
            foreach (ObjectTypeDataFetchProjectInfo projectInfo in _ProjectInfos)
            {
                string alias = projectInfo.ObjectType == ObjectType.TestScenario
                    ? _outerJoins["TestScenario"].GeneratedName
                    : _outerJoins["TestCase"].GeneratedName;
                string prefix = string.Format("p{0}_{1}_", projectInfo.DataFetchProjectInfo.ProjectId, index);
                string recycledParam = prefix + "recycled";
                where.AppendFormat(" OR ( {0} AND {1}.InRecycleBin = :{2} ) ",
                    projectInfo.DataFetchProjectInfo.GenerateProjectFolderWhereClauseEntry(_AdditionalFilterParameterValues, alias, prefix),
                    alias, recycledParam);
                _AdditionalFilterParameterValues.Add(new Pair<string, object>(recycledParam, false));
                index++;
            }
            where.Append(" ) ");

            CriteriaOperator criteria = CriteriaOperator.Parse(_Filter);
            if (!ReferenceEquals(criteria, null))
            {
                var targets = new HashSet<FilterTarget>(Enum.GetValues(typeof(FilterTarget)).Cast<FilterTarget>());
                _FilterCriteria = new FilterCriteria(criteria, targets);
                where.Append(_FilterCriteria.GetQuery("tje", typeof(TestJobExecutionHeader), "tjef", null));
            }
            return where.ToString();
        }
    }
}
