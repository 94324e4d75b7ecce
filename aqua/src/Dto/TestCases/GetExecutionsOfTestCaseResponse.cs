using System;
using System.Collections.Generic;
using aqua.Dto.TestScenarios;

namespace aqua.Dto.TestCases
{
    /// <summary>
    /// One page of the executions of a test case and their total number.
    /// </summary>
    [Serializable]
    public class GetExecutionsOfTestCaseResponse
    {
        public GetExecutionsOfTestCaseResponse()
        {
        }

        public GetExecutionsOfTestCaseResponse(List<TestJobExecutionHeader> _executions, int _totalNumber)
        {
            Executions = _executions;
            TotalNumber = _totalNumber;
        }

        public virtual List<TestJobExecutionHeader> Executions { get; set; }

        public virtual int TotalNumber { get; set; }
    }
}
