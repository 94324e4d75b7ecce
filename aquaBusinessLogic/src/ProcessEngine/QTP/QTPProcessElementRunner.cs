/*
 * Launches execution of a QTP process element for one step of an automated test job. It records a
 * QTP execution in Executing state, saves it in the current NHibernate session and passes it to
 * AgentMessageRouter, returning it as the only list element.
 */
using System;
using System.Collections.Generic;

using aqua.DataAccess;
using aqua.Dto.ProcessEngine.QTP;
using aqua.Dto.ProcessEngine;
using aqua.Dto.TestScenarios;

namespace aqua.BusinessLogic.ProcessEngine.QTP
{
	public class QTPProcessElementRunner : IProcessElementRunner
	{
		private static log4net.ILog _Log = log4net.LogManager.GetLogger(typeof (QTPProcessElementRunner));

		private QTPProcessElement _ProcessElement;

		public QTPProcessElementRunner(QTPProcessElement _processElement)
		{
			_ProcessElement = _processElement;
		}

		public List<ProcessElementExecution> Run(IList<VariableValue> _variables, AutomatedTestJobExecution _tje, IList<int> _stepIndexes)
		{
			var session = NHibernateHelper.GetCurrentSession();

			int stepIndex = _stepIndexes[0];

			// get correct TestStepExecution by Index
			TestStepExecution tse = _tje.ExecutedTestSteps[stepIndex];
			_variables = VariableValue.GetVariableValuesForStep(_variables, stepIndex);

			QTPProcessElementExecution peex = new QTPProcessElementExecution();

			peex.ProcessingElement = _ProcessElement;
			peex.Status = aqua.Dto.ProcessElementExecutionStatus.Executing;
			// Inputs are stored as a new list built from the step-filtered values, so later
			// changes to the caller's list do not alter them.
			peex.InputVariables = new List<VariableValue>(_variables);
			peex.TestJobExecution = _tje;
			peex.TestStepExecution = tse;
			session.SaveOrUpdate(peex);

			AgentMessageRouter.RouteMessage(peex, peex, _tje);

			List<ProcessElementExecution> resultList = new List<ProcessElementExecution>();
			resultList.Add(peex);

			return resultList;
		}
	}
}
