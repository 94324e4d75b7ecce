/*
 * Builds a where-clause fragment that limits base objects to a project's folder, together with the
 * named parameters that fragment needs. The constructor asks the project info to write the clause
 * and fill the parameter list. Callers put GetWhereClause into their query text, then call
 * SetParameters on the resulting IQuery to bind each collected value. Without project info no
 * parameters are collected and nothing is bound.
 */
using System.Collections.Generic;

using NHibernate;

using aqua.DataAccess.DataFetch;
using aqua.Utils.Touples;

namespace aqua.DataAccess.Filtering {
	internal class BaseObjectsInProjectFolderQuery {
		private IList<Pair<string, object>> _Parameters = null;
		private string _WhereClause = " 1 = 0 "; // default is do not return anything if no project info available

		public BaseObjectsInProjectFolderQuery(IDataFetchProjectInfo _dataFetchProjectInfo, string _baseObjectName) {
			if (_dataFetchProjectInfo != null) {
				_Parameters = new List<Pair<string, object>>();

				// The prefix is built from the project id: project 7 gives "p7_". It is passed to
				// the generator together with the list the generator fills.
				string projectParamPrefix = string.Format("p{0}_", _dataFetchProjectInfo.ProjectId);
				string projectFolderQuery = _dataFetchProjectInfo.GenerateProjectFolderWhereClauseEntry(_Parameters, _baseObjectName, projectParamPrefix);
				_WhereClause = projectFolderQuery;
			}
		}

		public string GetWhereClause() {
			return _WhereClause;
		}

		public void SetParameters(IQuery _query) {
			if (_Parameters != null) {
				foreach (var entry in _Parameters) {
					BaseObjectDataFetchManager.SetParameterValue(_query, entry);
				}
			}
		}
	}
}
