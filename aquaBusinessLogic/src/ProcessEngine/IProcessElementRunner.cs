/*
 * Runs process elements with the given variables for an automated test job execution and step
 * indexes, and returns their executions.
 */
using System.Collections.Generic;
using aqua.Dto.ProcessEngine;
using aqua.Dto.TestScenarios;

namespace aqua.BusinessLogic.ProcessEngine
{
	public interface IProcessElementRunner
	{
		List<ProcessElementExecution> Run(IList<VariableValue> _variables, AutomatedTestJobExecution _tje, IList<int> _stepIndexes);
	}
}
