namespace aqua.BusinessLogic.ServerSide.Util
{
  /// <summary>
  /// The directories of this server (below LocalServerBaseDir\ServerIdentity).
  /// </summary>
  public interface IServerDirectoryHelper
  {
    string CustomizationPluginsDirectory { get; }

    string FileRepositoryDirectory { get; }

    string LicensesDirectory { get; }

    string LogsDirectory { get; }

    string ReportPluginsDirectory { get; }

    string UpdatesDirectory { get; }

    /// <summary>
    /// Creates every directory that does not exist yet.
    /// </summary>
    void EnsureDirectoriesExist();
  }
}
