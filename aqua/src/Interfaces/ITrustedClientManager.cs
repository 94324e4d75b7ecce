namespace aqua.Interfaces
{
    /// <summary>
    /// Remoting interface of the server's TrustedClientManager (exposed at "TrustedClientManager.soap").
    /// </summary>
    public interface ITrustedClientManager
    {
    }
}
