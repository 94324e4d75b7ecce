namespace aqua.Interfaces
{
    /// <summary>
    /// Remoting interface of the server's InfoCenterManager (exposed at "InfoCenterManager.soap").
    /// </summary>
    public interface IInfoCenterManager
    {
    }
}
