/*
 * Starts a JMeter load test for one step of an automated test job. It creates a load-test
 * execution in Executing state, saves it in the current NHibernate session and routes it through
 * AgentMessageRouter.
 */
using System;
using System.Collections.Generic;

using aqua.DataAccess;
using aqua.Dto.ProcessEngine.JMeter;
using aqua.Dto.ProcessEngine;
using aqua.Dto.TestScenarios;
using aqua.Dto.ProcessEngine.LoadTest;

namespace aqua.BusinessLogic.ProcessEngine.JMeter
{
	public class JMeterProcessElementRunner : IProcessElementRunner
	{
		private static log4net.ILog _Log = log4net.LogManager.GetLogger(typeof (JMeterProcessElementRunner));

		private JMeterProcessElement _ProcessElement;

		public JMeterProcessElementRunner(JMeterProcessElement _processElement)
		{
			_ProcessElement = _processElement;
		}

		public List<ProcessElementExecution> Run(IList<VariableValue> _variables, AutomatedTestJobExecution _tje, IList<int> _stepIndexes)
		{
			var session = NHibernateHelper.GetCurrentSession();

			// Only the first entry of _stepIndexes is read.
			int stepIndex = _stepIndexes[0];

			// get correct TestStepExecution by Index
			TestStepExecution tse = _tje.ExecutedTestSteps[stepIndex];
			// Narrows the variable values by the step index before they are stored as inputs.
			_variables = VariableValue.GetVariableValuesForStep(_variables, stepIndex);

			LoadTestProcessElementExecution peex = new LoadTestProcessElementExecution();

			peex.ProcessingElement = _ProcessElement;
			peex.Status = aqua.Dto.ProcessElementExecutionStatus.Executing;
			peex.InputVariables = new List<VariableValue>(_variables);
			peex.TestJobExecution = _tje;
			peex.TestStepExecution = tse;
			// The element's AggregationPeriod is recorded on the execution itself when the run
			// starts.
			peex.AggregationPeriod = _ProcessElement.AggregationPeriod;
			session.SaveOrUpdate(peex);

			AgentMessageRouter.RouteMessage(peex, peex, _tje);

			List<ProcessElementExecution> resultList = new List<ProcessElementExecution>();
			resultList.Add(peex);

			return resultList;
		}
	}
}
