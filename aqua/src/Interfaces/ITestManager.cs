namespace aqua.Interfaces
{
    /// <summary>
    /// Remoting interface of the server's TestManager (exposed at "TestManager.soap").
    /// </summary>
    public interface ITestManager
    {
    }
}
