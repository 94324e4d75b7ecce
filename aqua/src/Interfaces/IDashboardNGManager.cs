namespace aqua.Interfaces
{
    /// <summary>
    /// Remoting interface of the server's DashboardNGManager (exposed at "DashboardNGManager.soap").
    /// </summary>
    public interface IDashboardNGManager
    {
    }
}
