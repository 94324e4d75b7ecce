using aqua.LongRunningTask;
using aqua.Services.DistributedCache;
using aqua.SignalR.BackEnd;
using log4net;
using Newtonsoft.Json;

namespace aqua.BusinessLogic.ServerSide
{
    /// <summary>
    /// The server hosts no SignalR endpoint and no web client connects to it, so the events are
    /// only logged.
    /// </summary>
    public class ServerSideSignalRService : ISignalRService
    {
        private static readonly ILog _Log = LogManager.GetLogger(typeof(ServerSideSignalRService));

        public void PublishDiscussionChangedSignalREvent(DiscussionChangedSignalREvent _event) => Publish(_event);

        public void PublishLockStateChangedSignalREvent(LockStateChangedSignalREvent _event) => Publish(_event);

        public void PublishLongRunningTaskFinishedSignalREvent(LongRunningTaskFinishedSignalREvent _event) => Publish(_event);

        private static void Publish(object _event)
        {
            _Log.DebugFormat("{0}: {1}", _event.GetType().Name, JsonConvert.SerializeObject(_event));
        }
    }
}
