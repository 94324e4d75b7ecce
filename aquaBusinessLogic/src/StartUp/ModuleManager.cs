using System;
using System.Collections.Generic;
using System.Reflection;

namespace aqua.BusinessLogic.StartUp {
  /// <summary>
  /// Class to hold loaded internal interfaces.
  /// </summary>
  class ModuleManager {

    /// <summary>
    /// Singleton instance
    /// </summary>
    private static ModuleManager _Singleton = new ModuleManager();

    /// <summary>
    /// List of loaded interfaces
    /// </summary>
    private List<object> _Interfaces = new List<object>();

    /// <summary>
    /// Constructor
    /// </summary>
    public ModuleManager() {
    }

    /// <summary>
    /// Retrieves the singleton instance of the module manager.
    /// </summary>
    /// <returns></returns>
    public static ModuleManager GetSingleton() {
      return _Singleton;
    }

    /// <summary>
    /// This method adds an internal object to the persistent list.
    /// </summary>
    /// <param name="_obj"></param>
    public void LoadInternalInterface(object _obj) {
      _Interfaces.Add(_obj);
    }

    /// <summary>
    /// Method to retrieve an internal interface
    /// </summary>
    /// <param name="_t"></param>
    /// <returns></returns>
    public object GetInteralInterfaceWithType(Type _t) {
      foreach (object i in _Interfaces) {
        // Returns the first registered object that fits, so registration order decides which one
        // wins when several are assignable to _t.
        if (_t.IsAssignableFrom(i.GetType())) {
          return i;
        }
      }
      return null;
    }
  }
}
