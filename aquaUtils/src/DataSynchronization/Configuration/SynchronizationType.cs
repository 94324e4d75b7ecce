/*
 * Two synchronization modes; Full is the zero value.
 */
namespace aqua.Utils.DataSynchronization.Configuration
{
    public enum SynchronizationType
    {
        Full,
        OnlyCreatedInAqua
    }
}
