using System;

namespace aquaSyncConfiguration.Connectivity.Remote
{
    /// <summary>
    /// This exception can be thrown by <see cref="RemoteCall&lt;T&gt;"/>.
    /// </summary>
    [Serializable]
    public class RemoteCallFailedException : Exception
    {
        /// <summary>
        /// Keeps the underlying exception as InnerException; ExecuteWithDefaults rethrows that
        /// inner one.
        /// </summary>
        public RemoteCallFailedException(Exception _e)
            : base("General exception", _e)
        {
        }
    }
}
