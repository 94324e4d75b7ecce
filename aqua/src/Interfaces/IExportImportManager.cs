namespace aqua.Interfaces
{
    /// <summary>
    /// Remoting interface of the server's ExportImportManager (exposed at "ExportImportManager.soap").
    /// </summary>
    public interface IExportImportManager
    {
    }
}
