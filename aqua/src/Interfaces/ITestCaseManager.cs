namespace aqua.Interfaces
{
    /// <summary>
    /// Remoting interface of the server's TestCaseManager (exposed at "TestCaseManager.soap").
    /// </summary>
    public interface ITestCaseManager
    {
    }
}
