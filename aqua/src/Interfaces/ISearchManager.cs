namespace aqua.Interfaces
{
    /// <summary>
    /// Remoting interface of the server's SearchManager (exposed at "SearchManager.soap").
    /// </summary>
    public interface ISearchManager
    {
    }
}
