/*
 * Starts a SoapUI process element for one test step. It creates a SoapUI execution with status
 * EXECUTING, the step's variables and links to the job and step execution. The execution is saved
 * in the current NHibernate session, routed to an agent, and returned as the only element of the
 * list.
 */
using System.Collections.Generic;
using aqua.Dto.ProcessEngine;
using aqua.Dto;
using aqua.DataAccess;
using aqua.Dto.TestScenarios;
using aqua.Dto.ProcessEngine.SoapUI;
using log4net;

namespace aqua.BusinessLogic.ProcessEngine.SoapUI
{
    public class SoapUIProcessElementRunner : IProcessElementRunner
    {
        private SoapUIProcessElement _ProcessElement;
        public SoapUIProcessElementRunner(SoapUIProcessElement _processElement)
        {
            _ProcessElement = _processElement;
        }
        private static ILog _Log = LogManager.GetLogger(typeof(SoapUIProcessElementRunner));

        public List<ProcessElementExecution> Run(IList<VariableValue> _variables, AutomatedTestJobExecution _tje, IList<int> _stepIndexes)
        {
            NHibernate.ISession session = aqua.DataAccess.NHibernateHelper.GetCurrentSession();
            // Only the first step index is used, and the variables are narrowed to that step
            // before being copied into the execution.
            int index = _stepIndexes[0];
            TestStepExecution testStepExec = _tje.ExecutedTestSteps[index];
            _variables = VariableValue.GetVariableValuesForStep(_variables, index);

            SoapUIProcessElementExecution soapUIProcessElementExec = new SoapUIProcessElementExecution();
            soapUIProcessElementExec.ProcessingElement = _ProcessElement;
            soapUIProcessElementExec.Status = ProcessElementExecutionStatus.EXECUTING;
            soapUIProcessElementExec.InputVariables = new List<VariableValue>(_variables);
            soapUIProcessElementExec.TestJobExecution = _tje;
            soapUIProcessElementExec.TestStepExecution = testStepExec;
            session.SaveOrUpdate(soapUIProcessElementExec);

            AgentMessageRouter.RouteMessage(soapUIProcessElementExec, soapUIProcessElementExec, _tje);

            return new List<ProcessElementExecution>() { soapUIProcessElementExec };
        }
    }
}
