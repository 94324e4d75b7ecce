/*
 * Derives the server's working directories from two app settings and can create them on disk.
 * Every path is LocalServerBaseDir combined with ServerIdentity and a fixed subfolder name,
 * computed once in the constructor and exposed as read-only properties.
 */
using System;
using System.Collections.Specialized;
using System.IO;

namespace aqua.BusinessLogic.ServerSide.Util
{
  public class ServerDirectoryHelper : IServerDirectoryHelper
  {
    private const string CUSTOMIZAITONPLUGINS_SUBDIR = "CustomizationPlugins";
    private const string FILEREPOSITORY_SUBDIR = "FileRepository";
    private const string LICENSES_SUBDIR = "Licenses";
    private const string LOGS_SUBDIR = "Logs";
    private const string REPORTPLUGINS_SUBDIR = "ReportPlugins";
    private const string UPDATES_SUBDIR = "Updates";

    public ServerDirectoryHelper(NameValueCollection appSettings)
    {
      // Both settings are required; a missing or empty value makes construction fail with
      // ArgumentException instead of producing a partial path.
      string baseDirConfigParam = appSettings["LocalServerBaseDir"];
      if (string.IsNullOrEmpty(baseDirConfigParam))
      {
        throw new ArgumentException("The parameter LocalServerBaseDir is not defined in the app settings", "appSettings");
      }

      string serverIdentity = appSettings["ServerIdentity"];
      if (string.IsNullOrEmpty(serverIdentity))
      {
        throw new ArgumentException("The parameter ServerIdentity is not defined in the app settings", "appSettings");
      }
      // For example, LocalServerBaseDir "Data" and ServerIdentity "S1" give LogsDirectory
      // "Data\S1\Logs" on Windows.
      string serverBasePath = Path.Combine(baseDirConfigParam, serverIdentity);

      CustomizationPluginsDirectory = Path.Combine(serverBasePath, CUSTOMIZAITONPLUGINS_SUBDIR);
      FileRepositoryDirectory = Path.Combine(serverBasePath, FILEREPOSITORY_SUBDIR);
      LicensesDirectory = Path.Combine(serverBasePath, LICENSES_SUBDIR);
      LogsDirectory = Path.Combine(serverBasePath, LOGS_SUBDIR);
      ReportPluginsDirectory = Path.Combine(serverBasePath, REPORTPLUGINS_SUBDIR);
      UpdatesDirectory = Path.Combine(serverBasePath, UPDATES_SUBDIR);
    }

    public string CustomizationPluginsDirectory { get; }

    public string FileRepositoryDirectory { get; }

    public string LicensesDirectory { get; }

    public string LogsDirectory { get; }

    public string ReportPluginsDirectory { get; }

    public string UpdatesDirectory { get; }

    /// <summary>
    /// Only four of the six directories are created; the customization and report plugin
    /// directories are not created here.
    /// </summary>
    public void EnsureDirectoriesExist()
    {
      EnsureDirectoryExists(FileRepositoryDirectory);
      EnsureDirectoryExists(LicensesDirectory);
      EnsureDirectoryExists(LogsDirectory);
      EnsureDirectoryExists(UpdatesDirectory);
    }

    private void EnsureDirectoryExists(string path)
    {
      // CreateDirectory also creates any missing parent folders, including the base and identity
      // folders.
      if (!Directory.Exists(path))
      {
        Directory.CreateDirectory(path);
      }
    }
  }
}
