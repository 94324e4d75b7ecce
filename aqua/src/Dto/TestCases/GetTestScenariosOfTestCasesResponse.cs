using System;
using System.Collections.Generic;

namespace aqua.Dto.TestCases
{
    /// <summary>
    /// Per test case, the test scenarios that use it, and how many of those are deleted.
    /// </summary>
    [Serializable]
    public class GetTestScenariosOfTestCasesResponse
    {
        public GetTestScenariosOfTestCasesResponse()
        {
        }

        public GetTestScenariosOfTestCasesResponse(IDictionary<int, IList<aquaThinBaseObject>> _testScenarios, int _countOfDeletedTestScenarios)
        {
            TestScenarios = _testScenarios;
            CountOfDeletedTestScenarios = _countOfDeletedTestScenarios;
        }

        public virtual IDictionary<int, IList<aquaThinBaseObject>> TestScenarios { get; set; }

        public virtual int CountOfDeletedTestScenarios { get; set; }
    }
}
