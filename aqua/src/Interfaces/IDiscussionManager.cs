namespace aqua.Interfaces
{
    /// <summary>
    /// Remoting interface of the server's DiscussionManager (exposed at "DiscussionManager.soap").
    /// </summary>
    public interface IDiscussionManager
    {
    }
}
