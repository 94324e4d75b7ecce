namespace aqua.Interfaces
{
    /// <summary>
    /// Remoting interface of the server's HistoryManager (exposed at "HistoryManager.soap").
    /// </summary>
    public interface IHistoryManager
    {
    }
}
