namespace aqua.Interfaces
{
    /// <summary>
    /// Remoting interface of the server's WorkflowManager (exposed at "WorkflowManager.soap").
    /// </summary>
    public interface IWorkflowManager
    {
    }
}
