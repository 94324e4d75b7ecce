namespace aqua.Interfaces
{
    /// <summary>
    /// Remoting interface of the server's ErrorManager (exposed at "ErrorManager.soap").
    /// </summary>
    public interface IErrorManager
    {
    }
}
