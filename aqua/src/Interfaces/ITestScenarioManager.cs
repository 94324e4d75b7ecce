namespace aqua.Interfaces
{
    /// <summary>
    /// Remoting interface of the server's TestScenarioManager (exposed at "TestScenarioManager.soap").
    /// </summary>
    public interface ITestScenarioManager
    {
    }
}
