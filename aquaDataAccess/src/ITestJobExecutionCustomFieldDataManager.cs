using aqua.Dto.TestCases;
using aqua.Dto.TestScenarios;

namespace aqua.DataAccess
{
    /// <summary>
    /// Stores the custom field values (name to value) of test jobs, test job executions and
    /// test case execution defaults; called just before the owner is saved or merged.
    /// </summary>
    public interface ITestJobExecutionCustomFieldDataManager
    {
        void SaveCustomFields(TestJob _testJob);

        void SaveCustomFields(TestJobExecution _testJobExecution);

        void SaveCustomFields(TestCaseExecutionDefaults _executionDefaults);
    }
}
