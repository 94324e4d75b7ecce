namespace aqua.Interfaces
{
    /// <summary>
    /// Remoting interface of the server's BaseObjectManager (exposed at "BaseObjectManager.soap").
    /// </summary>
    public interface IBaseObjectManager
    {
    }
}
