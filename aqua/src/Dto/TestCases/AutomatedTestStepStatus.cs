namespace aqua.Dto.TestCases
{
    /// <summary>
    /// The states of automated step executions by their automation names; they are
    /// <see cref="TestStepExecutionStatus"/> values.
    /// </summary>
    public static class AutomatedTestStepStatus
    {
        public const TestStepExecutionStatus Running = TestStepExecutionStatus.Running;
    }
}
