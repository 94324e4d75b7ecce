namespace aqua.Interfaces
{
    /// <summary>
    /// Remoting interface of the server's OperationLogManager (exposed at "OperationLogManager.soap").
    /// </summary>
    public interface IOperationLogManager
    {
    }
}
