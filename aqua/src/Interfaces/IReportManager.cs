namespace aqua.Interfaces
{
    /// <summary>
    /// Remoting interface of the server's ReportManager (exposed at "ReportManager.soap").
    /// </summary>
    public interface IReportManager
    {
    }
}
