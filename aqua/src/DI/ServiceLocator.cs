using System;

namespace aqua.DI
{
    /// <summary>
    /// Gives code that is not created by the DI container (static managers, remoting singletons, forms)
    /// access to the container. The host sets it once at start with <see cref="SetServiceProvider"/>.
    /// </summary>
    public static class ServiceLocator
    {
        /// <summary>
        /// The application's service provider (null until <see cref="SetServiceProvider"/> is called).
        /// </summary>
        public static IServiceProvider ServiceProvider { get; private set; }

        /// <summary>
        /// Sets (or replaces) the application's service provider.
        /// </summary>
        public static void SetServiceProvider(IServiceProvider serviceProvider)
        {
            ServiceProvider = serviceProvider;
        }
    }
}
