namespace aqua.Interfaces
{
    /// <summary>
    /// Remoting interface of the server's TemporaryUploadManager (exposed at "TemporaryUploadManager.soap").
    /// </summary>
    public interface ITemporaryUploadManager
    {
    }
}
