namespace aqua.Logging
{
    /// <summary>
    /// Gives the logging context (customer, user, session, trace id) of the current call.
    /// </summary>
    public interface ILoggingContextHelper
    {
        LoggingContext GetLoggingContext();
    }
}
