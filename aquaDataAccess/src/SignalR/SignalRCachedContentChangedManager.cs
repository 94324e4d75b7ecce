using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using log4net;

namespace aqua.DataAccess.SignalR
{
    /// <summary>
    /// Collects the "cached content changed" events of the current call. Events are registered
    /// inside a read-write scope and raised when it commits (events of a scope that is not
    /// committed are never raised); the remoting sink sends the raised events to the client in a
    /// response header and then clears them.
    /// </summary>
    public class SignalRCachedContentChangedManager
    {
        private const string CallContextKey = "aqua.DataAccess.SignalR.SignalRCachedContentChangedManager";

        private static readonly ILog log = LogManager.GetLogger(typeof(SignalRCachedContentChangedManager));

        private readonly List<object> _RegisteredEvents = new List<object>();
        private readonly List<object> _RaisedEvents = new List<object>();

        /// <summary>The manager of the current call context, created on first use.</summary>
        public static SignalRCachedContentChangedManager GetInstanceInCallContext()
        {
            var manager = CallContext.GetData(CallContextKey) as SignalRCachedContentChangedManager;
            if (manager == null)
            {
                manager = new SignalRCachedContentChangedManager();
                CallContext.SetData(CallContextKey, manager);
            }
            return manager;
        }

        /// <summary>Registers an event that is raised at the next commit.</summary>
        public void RegisterEvent(object signalREvent)
        {
            if (signalREvent == null)
            {
                return;
            }
            lock (_RegisteredEvents)
            {
                _RegisteredEvents.Add(signalREvent);
            }
        }

        /// <summary>Raises the registered events (called after a successful commit).</summary>
        public void RaiseSignalREvents()
        {
            lock (_RegisteredEvents)
            {
                if (_RegisteredEvents.Count == 0)
                {
                    return;
                }
                log.DebugFormat("Raising {0} cached content changed event(s)", _RegisteredEvents.Count);
                _RaisedEvents.AddRange(_RegisteredEvents);
                _RegisteredEvents.Clear();
            }
        }

        /// <summary>The raised events, or null when there are none.</summary>
        public IList<object> GetAllSignalREvents()
        {
            lock (_RegisteredEvents)
            {
                return _RaisedEvents.Count == 0 ? null : _RaisedEvents.ToList();
            }
        }

        /// <summary>Forgets all events, raised or not (at the end of a call).</summary>
        public void ClearEvents()
        {
            lock (_RegisteredEvents)
            {
                _RegisteredEvents.Clear();
                _RaisedEvents.Clear();
            }
        }
    }
}
