using System;
using System.Collections.Generic;
using aqua.DataAccess.Databases;

namespace aqua.BusinessLogic.ServerSide.Util {
  /// <summary>
  /// Class that handles thread-safe singletons that are instantiated differently depending on the agent's database settings
  /// </summary>
  public class DbSpecificSingleton<T> {

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="_init">function that is used to create a new instance</param>
    public DbSpecificSingleton(Func<T> _init) {
      // _init runs at most once per customer id, lazily, on the first read of Instance in that
      // customer's context.
      _Init = _init;
      _ValueDictionary = new Dictionary<int, T>();
    }

    /// <summary>
    /// Dictionary with one singleton value per db/customer
    /// </summary>
    private IDictionary<int, T> _ValueDictionary;

    /// <summary>
    /// function that is used to create a new instance
    /// </summary>
    private Func<T> _Init;

    /// <summary>
    /// ID of customer the running code belongs to
    /// </summary>
    private static int _DefaultCustomerId = -1;




    /// <summary>
    /// The singleton instance for the customer database the application is operating on
    /// </summary>
    public T Instance {
      get {
        // Get the active customerId from the execution context
        int customerId =
          CustomerDatabaseManager.CustomerIdInCallContext ??
          _DefaultCustomerId;

        // Lock, then test, if a value for the instance has been created yet (everything must be executed thread-safe)
        lock (_ValueDictionary) {
        if (!_ValueDictionary.ContainsKey(customerId)) {
          lock (_ValueDictionary) {
            // check, if another thread has already inserted the related customer id while waiting on the lock
            // do not die-lock !!
            if (!_ValueDictionary.ContainsKey(customerId)) {
              // _Init runs inside the lock, so a slow factory blocks first-time creation for all
              // other customers of this singleton.
              _ValueDictionary[customerId] = _Init();
            }
          }
        }
        // Reads happen under the lock, so they never overlap another thread adding an entry for a
        // different customer.
        return _ValueDictionary[customerId];
        }
      }
    }
  }
}
