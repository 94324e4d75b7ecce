namespace aqua.Interfaces
{
    /// <summary>
    /// Remoting interface of the server's DefectManager (exposed at "DefectManager.soap").
    /// </summary>
    public interface IDefectManager
    {
    }
}
