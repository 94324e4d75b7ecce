using System;

namespace aqua.BusinessLogic.ServerSide.Notification
{
    /// <summary>
    /// Sends notifications over one connection: Connect, Notify for each, Disconnect.
    /// </summary>
    public interface INotifier : IDisposable
    {
        void Connect();

        /// <summary>
        /// False when the notification could not be sent; the caller retries it later.
        /// </summary>
        bool Notify(aqua.Dto.Notification.Notification notification);

        void Disconnect();
    }
}
