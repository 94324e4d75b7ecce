namespace aqua.Interfaces
{
    /// <summary>
    /// Remoting interface of the server's DashboardManager (exposed at "DashboardManager.soap").
    /// </summary>
    public interface IDashboardManager
    {
    }
}
