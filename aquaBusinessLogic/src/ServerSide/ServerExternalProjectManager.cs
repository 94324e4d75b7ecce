using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using aqua.DataAccess;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess.Util;
using aqua.Dto;
using aqua.Dto.Tree;
using aqua.External.Interfaces;
using System.Reflection;
using aqua.Dto.ProcessEngine.AgentServer;
using aqua.Dto.ProcessEngine.LoadTest;
using aqua.Dto.ProcessEngine;
using NHibernate;
using aqua.Dto.ProcessEngine.Queue;
using System.Configuration;
using aqua.Server.Configuration;
using aqua.BusinessLogic.ProcessEngine;

namespace aqua.BusinessLogic.ServerSide {
  /// <summary>
  /// Manager of the external project connectors.
  /// Note: External projects are implemented using external connectors, each supporting a certain project type.
  /// </summary>
  internal static class ServerExternalProjectManager {
    /// <summary>
    /// Log
    /// </summary>
    private static readonly log4net.ILog _Log = log4net.LogManager.GetLogger(typeof(ServerExternalProjectManager));

    /// <summary>
    /// Dictionary of external connectors
    /// </summary>
    private static IDictionary<ProjectType, IExternalProjectConnector> _ExternalConnectors = new Dictionary<ProjectType, IExternalProjectConnector>();

    /// <summary>
    /// Static initializer for all external project connectors
    /// </summary>
    static ServerExternalProjectManager() {
      // Runs once, on first use of the class. A missing "ExternalProjects" section leaves the
      // dictionary empty rather than failing.
      ExternalProjectConnectorsSection section = ConfigurationManager.GetSection("ExternalProjects") as ExternalProjectConnectorsSection;
      if (section!=null) {
        foreach (ExternalProjectConnector epc in section.ExternalProjectConnectors) {
          // An unknown ProjectType string throws here, outside the try, so it aborts the static
          // initializer and makes the type unusable.
          ProjectType projectType = (ProjectType)Enum.Parse(typeof(ProjectType), epc.ProjectType);
          string className = epc.ExternalProjectConnectorClass;
          string dll = epc.DllPath;
          // Activator doesn't seem to work here as it leads to a ExecutionContext Exception
          try {
            // Assembly.Load takes an assembly name, not a file path, despite the DllPath setting
            // name.
            Assembly ass = Assembly.Load(dll);

            Type type = ass.GetType(className, true, false);
            // Requires a public parameterless constructor. A connector that fails here is only
            // logged and skipped, so other connectors still load.
            IExternalProjectConnector extconnector = (IExternalProjectConnector)type.GetConstructor(new Type[] { }).Invoke(new object[] { });
            // A duplicate project type throws on Add and is logged like a load failure; the first
            // connector registered for that type stays.
            _ExternalConnectors.Add(projectType, extconnector);
            _Log.DebugFormat("Successfully initialized external project connector; projType={0}, className={1}, dll={2}", projectType, className, dll);
          } catch (Exception e) {
            string msg = string.Format("Cannot initialize external project connector; projType={0}, className={1}, dll={2}", projectType, className, dll);
            _Log.Error(msg, e);
          }
        }
      }

      _Log.DebugFormat("Static initializer of ServerExternalProjectManager ends here");
    }

    /// <summary>
    /// Returns the external connector for a certain project type.
    /// </summary>
    /// <param name="_projectType">ProjectType</param>
    /// <returns>external connector instance (or null, if there's no external connector instantiated for that type)</returns>
    public static IExternalProjectConnector GetExternalProjectConnector(ProjectType _projectType) {
      if (!_ExternalConnectors.ContainsKey(_projectType)) {
        _Log.ErrorFormat("External connector for project type {0} has not been initialized", _projectType);
        return null;
      }
      return _ExternalConnectors[_projectType];
    }

    /// <summary>
    /// Overloaded method
    /// </summary>
    /// <param name="_projectId"></param>
    /// <returns></returns>
    public static IExternalProjectConnector GetExternalProjectConnector(int _projectId) {
      Project p = ProjectDataManager.GetProjectById(_projectId, false);
      // This overload relies on the project lookup returning a project; it has no null check of
      // its own.
      return GetExternalProjectConnector(p.ProjectType);
    }



    /// <summary>
    /// This method calls all external project connectors to execute maintenance jobs.
    /// </summary>
    public static void MaintenanceExternalProjectConnectors() {
      foreach (IExternalProjectConnector epc in _ExternalConnectors.Values) {
        // An exception from one connector's Maintenance stops the remaining connectors from
        // running in this call.
        epc.Maintenance();
      }
    }

    public static IList<ProjectType> GetSupportedProjectTypes() {
      // The returned list is a copy, so callers cannot change the registered connectors through
      // it.
      if (_ExternalConnectors != null) return new List<ProjectType>(_ExternalConnectors.Keys);
      return null;
    }
  }
}
