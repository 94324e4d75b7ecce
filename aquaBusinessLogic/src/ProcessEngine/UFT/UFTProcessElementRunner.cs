/*
 * Starts a UFT process element for a test step without any profile handling. The execution is
 * created with status EXECUTING, saved in the current NHibernate session and routed to an agent,
 * and the returned list holds just that one execution.
 */
using System.Collections.Generic;
using aqua.Dto.ProcessEngine;
using aqua.Dto;
using aqua.DataAccess;
using aqua.Dto.TestScenarios;
using aqua.Dto.ProcessEngine.UFT;
using log4net;

namespace aqua.BusinessLogic.ProcessEngine.UFT
{
    public class UFTProcessElementRunner : IProcessElementRunner
    {
        private UFTProcessElement _ProcessElement;
        public UFTProcessElementRunner(UFTProcessElement _processElement)
        {
            _ProcessElement = _processElement;
        }
        private static ILog _Log = LogManager.GetLogger(typeof(UFTProcessElementRunner));

        public List<ProcessElementExecution> Run(IList<VariableValue> _variables, AutomatedTestJobExecution _tje, IList<int> _stepIndexes)
        {
            NHibernate.ISession session = aqua.DataAccess.NHibernateHelper.GetCurrentSession();
            // Only the first entry of _stepIndexes selects the step and the step-specific
            // variables, so the list must not be empty.
            int index = _stepIndexes[0];
            TestStepExecution testStepExec = _tje.ExecutedTestSteps[index];
            _variables = VariableValue.GetVariableValuesForStep(_variables, index);

            UFTProcessElementExecution uftProcessElementExec = new UFTProcessElementExecution();
            uftProcessElementExec.ProcessingElement = _ProcessElement;
            uftProcessElementExec.Status = ProcessElementExecutionStatus.EXECUTING;
            uftProcessElementExec.InputVariables = new List<VariableValue>(_variables);
            uftProcessElementExec.TestJobExecution = _tje;
            uftProcessElementExec.TestStepExecution = testStepExec;
            session.SaveOrUpdate(uftProcessElementExec);

            AgentMessageRouter.RouteMessage(uftProcessElementExec, uftProcessElementExec, _tje);

            return new List<ProcessElementExecution>() { uftProcessElementExec };
        }
    }
}
