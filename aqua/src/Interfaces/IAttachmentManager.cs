namespace aqua.Interfaces
{
    /// <summary>
    /// Remoting interface of the server's AttachmentManager (exposed at "AttachmentManager.soap").
    /// </summary>
    public interface IAttachmentManager
    {
    }
}
