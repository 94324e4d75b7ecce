namespace aqua.Interfaces
{
    /// <summary>
    /// Remoting interface of the server's ProjectPlanManager (exposed at "ProjectPlanManager.soap").
    /// </summary>
    public interface IProjectPlanManager
    {
    }
}
