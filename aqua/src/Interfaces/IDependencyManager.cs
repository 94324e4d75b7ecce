namespace aqua.Interfaces
{
    /// <summary>
    /// Remoting interface of the server's DependencyManager (exposed at "DependencyManager.soap").
    /// </summary>
    public interface IDependencyManager
    {
    }
}
