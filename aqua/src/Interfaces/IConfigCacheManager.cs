namespace aqua.Interfaces
{
    /// <summary>
    /// Remoting interface of the server's ConfigCacheManager (exposed at "ConfigCacheManager.soap").
    /// </summary>
    public interface IConfigCacheManager
    {
    }
}
