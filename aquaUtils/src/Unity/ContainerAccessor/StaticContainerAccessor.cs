/*
 * Gives every instance the same static Unity container, created and filled from the application
 * configuration file once, when the type is first initialized.
 */
using Microsoft.Practices.Unity.Configuration;
using Unity;

namespace aqua.Utils.Unity.ContainerAccessor
{
    /// <summary>
    /// <para>Can access to a container stored in memory</para>
    /// </summary>
    public class StaticContainerAccessor : IContainerAccessor
    {
        #region Private Members

        /// <summary>
        /// An error while loading the configuration surfaces as a type initialization exception.
        /// </summary>
        private static IUnityContainer _StaticContainer = new UnityContainer().LoadConfiguration();

        #endregion

        #region IContainerAccessor Members

        public IUnityContainer Container
        {
            get { return _StaticContainer; }
        }

        #endregion
    }
}
