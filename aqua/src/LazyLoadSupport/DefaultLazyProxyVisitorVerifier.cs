using log4net;

namespace aqua.LazyLoadSupport
{
    /// <summary>
    /// Handler for <see cref="LazyProxyVisitor"/> that notes (and logs) every lazy-load proxy found.
    /// </summary>
    public class DefaultLazyProxyVisitorVerifier
    {
        private static readonly ILog _Log = LogManager.GetLogger(typeof(DefaultLazyProxyVisitorVerifier));

        /// <summary>
        /// True once a proxy has been reported.
        /// </summary>
        public bool AnyProxyFound { get; private set; }

        public void VerifyLazyProxy(object _proxy)
        {
            AnyProxyFound = true;
            _Log.DebugFormat("Lazy-load proxy found: {0}", _proxy?.GetType());
        }
    }
}
