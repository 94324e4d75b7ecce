namespace aqua.Interfaces
{
    /// <summary>
    /// Remoting interface of the server's UserViewManager (exposed at "UserViewManager.soap").
    /// </summary>
    public interface IUserViewManager
    {
    }
}
