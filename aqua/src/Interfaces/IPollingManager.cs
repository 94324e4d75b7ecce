namespace aqua.Interfaces
{
    /// <summary>
    /// Remoting interface of the server's PollingManager (exposed at "PollingManager.soap").
    /// </summary>
    public interface IPollingManager
    {
    }
}
