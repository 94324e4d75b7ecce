namespace aqua.Interfaces
{
    /// <summary>
    /// Remoting interface of the server's ProcessEngineManager (exposed at "ProcessEngineManager.soap").
    /// </summary>
    public interface IProcessEngineManager
    {
    }
}
