namespace aqua.Interfaces
{
    /// <summary>
    /// Remoting interface of the server's RequirementManager (exposed at "RequirementManager.soap").
    /// </summary>
    public interface IRequirementManager
    {
    }
}
