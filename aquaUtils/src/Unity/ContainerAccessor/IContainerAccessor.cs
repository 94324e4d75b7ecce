using Unity;

namespace aqua.Utils.Unity.ContainerAccessor
{
    /// <summary>
    /// <para>Interface for objects able to access to a container</para>
    /// </summary>
    public interface IContainerAccessor
    {
        /// <summary>
        /// Can be null when no container is available; UnityUtils checks for this.
        /// </summary>
        IUnityContainer Container { get; }
    }
}
