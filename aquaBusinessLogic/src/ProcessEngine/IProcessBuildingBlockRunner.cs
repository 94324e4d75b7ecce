/*
 * Extends the element runner with a finish callback that takes a process element and its test step
 * execution.
 */
using aqua.Dto.ProcessEngine;
using aqua.Dto.TestScenarios;

namespace aqua.BusinessLogic.ProcessEngine
{
	public interface IProcessBuildingBlockRunner : IProcessElementRunner
	{
		void Finished(ProcessElement _pe, TestStepExecution _atse);
	}
}
