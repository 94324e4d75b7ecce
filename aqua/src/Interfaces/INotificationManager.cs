namespace aqua.Interfaces
{
    /// <summary>
    /// Remoting interface of the server's NotificationManager (exposed at "NotificationManager.soap").
    /// </summary>
    public interface INotificationManager
    {
    }
}
