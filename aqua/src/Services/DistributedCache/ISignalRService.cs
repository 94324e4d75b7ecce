using aqua.LongRunningTask;
using aqua.SignalR.BackEnd;

namespace aqua.Services.DistributedCache
{
    /// <summary>
    /// Publishes change events to the connected (web) clients of a customer.
    /// </summary>
    public interface ISignalRService
    {
        void PublishDiscussionChangedSignalREvent(DiscussionChangedSignalREvent _event);

        void PublishLockStateChangedSignalREvent(LockStateChangedSignalREvent _event);

        void PublishLongRunningTaskFinishedSignalREvent(LongRunningTaskFinishedSignalREvent _event);
    }
}
