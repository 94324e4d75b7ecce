using System.Collections.Generic;
using System.Linq;

using aqua.DataAccess;
using aqua.Dto.TestScenarios;
using aqua.Dto.ProcessEngine;

namespace aqua.BusinessLogic.ProcessEngine.Ranorex
{
	/// <summary>
	/// Runs one or more Ranorex elements. All of them go to the agent as one shared task.
	/// </summary>
	public class RanorexProcessElementRunner: IProcessElementRunner
	{
		private static log4net.ILog _Log = log4net.LogManager.GetLogger(typeof(RanorexProcessElementRunner));

		private List<aqua.Dto.ProcessEngine.Ranorex.RanorexProcessElement> _ProcessElements;

		#region constructor

		public RanorexProcessElementRunner(aqua.Dto.ProcessEngine.Ranorex.RanorexProcessElement _processElement)
		{
			_ProcessElements = new List<aqua.Dto.ProcessEngine.Ranorex.RanorexProcessElement>();
			_ProcessElements.Add(_processElement);
		}

		/// <summary>
		/// The list is kept as passed, not copied. Run pairs it by position with _stepIndexes.
		/// </summary>
		public RanorexProcessElementRunner(List<aqua.Dto.ProcessEngine.Ranorex.RanorexProcessElement> _processElement)
		{
			_ProcessElements = _processElement;
		}

		#endregion constructor

		/// <summary>
		/// _stepIndexes[i] is the executed-step index for _ProcessElements[i]. If there are fewer
		/// indexes than elements, the lookup throws.
		/// </summary>
		public List<ProcessElementExecution> Run(IList<VariableValue> _variables, AutomatedTestJobExecution _tje, IList<int> _stepIndexes)
		{
			var session = NHibernateHelper.GetCurrentSession();

			aqua.ProcessEngine.Ranorex.RanorexTask rt = new aqua.ProcessEngine.Ranorex.RanorexTask();
			aqua.Dto.ProcessEngine.Ranorex.RanorexProcessElementExecution firstPee = null;

			List<ProcessElementExecution> resultList = new List<ProcessElementExecution>();

			// Global Variables etc. must be gathered from the Active Test
			rt.VariableValues = _variables.Where(vv => !vv.StepIndex.HasValue).ToList();

			// there is only one task sent to the agent, so we handle all PEEs in one task
			for (int i = 0; i < _ProcessElements.Count; i++)
			{
				aqua.Dto.ProcessEngine.Ranorex.RanorexProcessElement pe = _ProcessElements[i];
				int stepIndex = _stepIndexes[i];

				TestStepExecution tse = _tje.ExecutedTestSteps[stepIndex];

				aqua.Dto.ProcessEngine.Ranorex.RanorexProcessElementExecution peex = new aqua.Dto.ProcessEngine.Ranorex.RanorexProcessElementExecution();

				peex.ProcessingElement = pe;
				peex.Status = aqua.Dto.ProcessElementExecutionStatus.Executing;

				// variables are currently stored by the TestJobExecution class
				peex.InputVariables = null;

				// Only the first execution is routed to the agent, so it stands for the whole
				// batch.
				if (firstPee == null)
				{
					firstPee = peex;
				}

				peex.TestJobExecution = _tje;
				peex.TestStepExecution = tse;
				// Saved before rt.Add, which passes peex.Id into the task.
				session.SaveOrUpdate(peex);

				// The LazyLoadProxy confuses the Access Right calculation used afterwards. This is a short workaround:
				if (tse.TestStep is Dto.TestCases.TestStepLazyLoadProxy)
				{
					session.Evict(tse.TestStep);
					tse.TestStep = session.Get<Dto.TestCases.TestStep>(tse.TestStep.Id);
				}

				// the task that will be sent to the agent
				rt.Add(pe, peex.Id, true, tse.Name, stepIndex);
 
				// Variables that reference script parameters are passed on to the agent
				_variables.Where(vv => vv.StepIndex == stepIndex).ToList().ForEach(vv =>
					{
						rt.VariableValues.Add(vv);
					});

				// generate script of task that contains the test: execute utility scripts first

				if (tse.TestStep.ScriptId != 0)
				{
					aqua.Dto.ProcessEngine.Script script = aqua.DataAccess.ScriptDataManager.GetScriptById(tse.TestStep.ScriptId, true, true);
					AddUtilityScripts(rt, script);
				}

				// Every execution gets the same rt instance, which keeps growing as later steps
				// are added.
				peex.Task = rt;

				resultList.Add(peex);
			}

			// One message for the whole batch, sent after all steps and utility scripts are in rt.
			AgentMessageRouter.RouteMessage(firstPee, firstPee, _tje);

			return resultList;
		}


		/// <summary>
		/// Follows AdditionalScript dependencies where _script is ItemA. Each utility is added
		/// before its own utilities.
		/// </summary>
		private void AddUtilityScripts(aqua.ProcessEngine.Ranorex.RanorexTask _rt, aqua.Dto.ProcessEngine.Script _script)
		{
			// Starts empty and is only handed to the lookup.
			List<int> dependObjISIds = new List<int>();
			foreach (aqua.Dto.Dependency d in aqua.DataAccess.DependencyDataManager.GetFirstLevelDependencyInfoByObject(_script.Id, dependObjISIds))
			{
				// we need to run these scripts as _first_ scripts
				if (d.DependencyType == aqua.Dto.DependencyType.AdditionalScript && d.ItemA.Id == _script.Id)
				{
					aqua.Dto.ProcessEngine.Script uScript = aqua.DataAccess.ScriptDataManager.GetScriptById(d.ItemB.Id, true, true);
					// The building block must be a SimpleProcessBuildingBlock. Otherwise the cast
					// yields null and this line throws.
					_rt.AddUtility((uScript.ProcessBuildingBlock as aqua.Dto.ProcessEngine.SimpleProcessBuildingBlock).ProcessElement as aqua.Dto.ProcessEngine.Ranorex.RanorexProcessElement, true);

					AddUtilityScripts(_rt, uScript);
				}
			}
		}
	}
}
