/*
 * Runs a batch of simple building blocks, each wrapping at most one nested process element, and
 * keeps a parent execution record for each block. Run creates and saves those parent records and
 * gathers the nested elements of filled blocks. It runs those elements through one runner from the
 * factory, copies back any final status, and recalculates step and job status. Finished is the
 * later callback that copies a nested element's status into its block's record once the agent
 * reports completion.
 */
using System;
using System.Collections.Generic;
using aqua.Dto.ProcessEngine;
using aqua.DataAccess;
using aqua.Dto;
using aqua.Dto.TestScenarios;
using log4net;
using NHibernate;

namespace aqua.BusinessLogic.ProcessEngine
{
    internal class SimpleProcessBuildingBlockRunner : IProcessBuildingBlockRunner
    {
        /// <summary>
        /// Kept in the same order as the step indexes passed to Run: entry i here pairs with entry
        /// i of that list.
        /// </summary>
        private List<SimpleProcessBuildingBlock> _BuildingBlocks;
        public SimpleProcessBuildingBlockRunner(List<SimpleProcessBuildingBlock> _bb)
        {
            _BuildingBlocks = _bb;
        }

        public SimpleProcessBuildingBlockRunner(SimpleProcessBuildingBlock _bb)
        {
            _BuildingBlocks = new List<SimpleProcessBuildingBlock>();
            _BuildingBlocks.Add(_bb);
        }
        private static ILog _Log = LogManager.GetLogger(typeof(SimpleProcessBuildingBlockRunner));

        /// <summary>
        /// waits somewhere for the execution of the process element and than saves the status of the _te and the _pe
        /// </summary>
        public List<ProcessElementExecution> Run(IList<VariableValue> _variables, AutomatedTestJobExecution _tje, IList<int> _stepIndexes)
        {
            ISession session = aqua.DataAccess.NHibernateHelper.GetCurrentSession();
            List<ProcessElement> nestedPes = new List<ProcessElement>();
            List<int> nestedStepIndexes = new List<int>();
            List<ProcessElementExecution> executedProcessElements = new List<ProcessElementExecution>();

            for (int i = 0; i < _BuildingBlocks.Count; i++)
            {
                SimpleProcessBuildingBlock spbb = _BuildingBlocks[i];

                _Log.Info("Executing SimpleProcessBuildingBlock " + spbb.Id);

                ProcessElementExecution pee = new ProcessElementExecution();
                pee.ProcessingElement = spbb;
                // An empty block has nothing to run, so its record is saved as FINISHED straight
                // away and the block is left out of the nested run.
                if (spbb.IsFilled())
                {
                    pee.Status = ProcessElementExecutionStatus.EXECUTING;
                }
                else
                {
                    pee.Status = ProcessElementExecutionStatus.FINISHED;
                }
                pee.InputVariables = new List<VariableValue>();
                pee.TestJobExecution = _tje;
                // Requires _stepIndexes to hold at least as many entries as there are blocks.
                pee.TestStepExecution = _tje.ExecutedTestSteps[_stepIndexes[i]];

                session.Save(pee);

                if (spbb.IsFilled())
                {
                    nestedPes.Add(spbb.ProcessElement);
                    nestedStepIndexes.Add(_stepIndexes[i]);
                }
                else
                {
                    _Log.Info("SimpleProcessBuildingBlock is empty, therefore just set it to ready and returning");
                }

                executedProcessElements.Add(pee);
            }

            // All nested elements go through a single runner, with their step indexes collected in
            // the same order, one index per element.
            List<ProcessElementExecution> nestedProcessElements = new ProcessElementRunnerFactory().CreateRunner(nestedPes).Run(_variables, _tje, nestedStepIndexes);

            foreach (ProcessElementExecution pee in nestedProcessElements)
            {
                ProcessElementExecution peeOfRunningSBB = null;
                for (int i = 0; i < _BuildingBlocks.Count; i++)
                {
                    // Results are mapped back to blocks by reference equality of the nested
                    // element; if two blocks hold the same element object, the later block's
                    // record is used.
                    if (_BuildingBlocks[i].ProcessElement == pee.ProcessingElement)
                    {
                        peeOfRunningSBB = executedProcessElements[i];
                    }
                }

                // Only ABORTED and FINISHED are copied; a nested execution still running leaves
                // the block's record EXECUTING until Finished is called.
                if (pee.Status == ProcessElementExecutionStatus.ABORTED)
                {
                    peeOfRunningSBB.Status = ProcessElementExecutionStatus.ABORTED;
                }
                else if (pee.Status == ProcessElementExecutionStatus.FINISHED)
                {
                    peeOfRunningSBB.Status = ProcessElementExecutionStatus.FINISHED;
                }
            }

            foreach (ProcessElementExecution pee in executedProcessElements)
            {
                pee.TestStepExecution.CalculateStatus(pee);
            }

            _tje.CalculateStatus();

            TestScenarioDataManager.TestJobExecutionModified(_tje);
            TestCaseDataManager.UpdateLastExecutionFields(_tje);

            return executedProcessElements;
        }

        // called from within the Agent
        public void Finished(ProcessElement _pe, TestStepExecution _atse)
        {
            // The block's record is found through the element's parent building block and the
            // nested element's own record for the same step execution, and the nested status is
            // then copied upward.
            ProcessElementExecution pee = TestScenarioDataManager.GetProcessElementExecutionByProcessElementAndStepExecution(_pe.ParentBuildingBlock, _atse, false);
            ProcessElementExecution subPEE = TestScenarioDataManager.GetProcessElementExecutionByProcessElementAndStepExecution(_pe, _atse, false);
            pee.Status = subPEE.Status;
            pee.TestStepExecution.CalculateStatus(pee);
            pee.TestJobExecution.CalculateStatus();
            pee.TestJobExecution.LastModified = DateTime.Now;
            TestScenarioDataManager.TestJobExecutionModified(pee.TestJobExecution);
            TestCaseDataManager.UpdateLastExecutionFields(pee.TestJobExecution);
        }
    }
}
