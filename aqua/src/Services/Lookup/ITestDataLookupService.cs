namespace aqua.Services.Lookup
{
    /// <summary>
    /// Looks up the test data of test cases for new executions.
    /// </summary>
    public interface ITestDataLookupService
    {
    }
}
