using System;
using System.Collections;
using System.Collections.Generic;
using aqua.Dto.ProcessEngine;
using NHibernate;
using NHibernate.Transform;

namespace aqua.DataAccess
{
	public class ScriptDataManager
	{
		private ScriptDataManager()
		{
		}

        /// <summary>The script without initializing its process element collections.</summary>
        public static Script GetScriptById(int _id)
        {
            return GetScriptById(_id, false, false);
        }

        /// <summary>
        /// Returns null for an unknown id. _duringExecution is read only when the lazy collections
        /// are initialized.
        /// </summary>
        public static Script GetScriptById(int _id, bool _initlizeProcessElementLazyCollections, bool _duringExecution)
        {
            Script script = NHibernateHelper.GetCurrentSession()
                .CreateCriteria(typeof(Script))
                .Add(NHibernate.Criterion.Restrictions.Eq("Id", _id))
                .Fetch(SelectMode.Fetch, "Owner")
                .UniqueResult<Script>();


            if (script != null)
            {
                // We need to read the attached mindmap datas manually because the column is inserted
                // into the inheritance table instead of the subclasses' tables.
                MindMapDataManager.InitializeMindMaps(script);
            }

            if (script != null && script.ProcessBuildingBlock != null)
            {
                if (_initlizeProcessElementLazyCollections)
                {
                    if (_duringExecution)
                    {
                        ((ProcessElement)script.ProcessBuildingBlock).InitializeForExecution();
                    }
                    else
                    {
                        ((ProcessElement)script.ProcessBuildingBlock).InitializeFully();
                    }
                }
            }

            return script;
        }

		public static IList<aqua.Dto.aquaThinBaseObject> GetTestCasesUsingScript(int _scriptId)
		{
			// The untyped list is copied element by element into a list of int; the cast to int
			// throws if the query returns another numeric type.
			IList testIds = NHibernateHelper.GetCurrentSession().GetNamedQuery("TestCasesForScript").SetParameter<int>("scriptId", _scriptId).List();
			List<Int32> testIdsList = new List<int>();
			foreach (int id in testIds)
			{
				testIdsList.Add(id);
			}
            return BaseObjectDataManager.GetThinBaseObjects(testIdsList);
		}

		/// <summary>
		/// An empty _scriptIds list is passed on to SetParameterList unchanged.
		/// </summary>
		public static void GetTestCaseCountForScripts(List<int> _scriptIds, int _projectId, out long _testcaseCount, out long _scriptCount)
		{
			ISession session = NHibernateHelper.GetCurrentSession();
			IQuery query = session.GetNamedQuery("TestCaseCountForScriptIds").SetParameterList("scriptIds", _scriptIds).SetInt32("projectId", _projectId);
			_testcaseCount = query.UniqueResult<Int64>();

			query = session.GetNamedQuery("ScriptCountUsedInTestCases").SetParameterList("scriptIds", _scriptIds);
			_scriptCount = query.UniqueResult<Int64>();
		}

		/// <summary>
		/// Returns true iff scripts exist, that use the given process building block
		/// </summary>
		/// <param name="_pbb"></param>
		/// <returns></returns>
		public static bool IsAnyScriptUsingProcessBuildingBlock(ProcessBuildingBlock _pbb)
		{
			// The check is for a count above zero, so it returns true when one or more scripts
			// use the block.
			return (int)(NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(Script))
				.Add(NHibernate.Criterion.Restrictions.Eq("ProcessBuildingBlock", _pbb))
				.SetProjection(NHibernate.Criterion.Projections.Count("Id")).List()[0]) > 0;
		}
	}
}
