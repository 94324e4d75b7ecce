namespace aqua.BusinessLogic.ServerSide.Notification
{
    /// <summary>
    /// Creates a notifier for one sending run.
    /// </summary>
    public interface INotifierFactory
    {
        INotifier CreateNotifier();
    }
}
