using System;
using Unity;
using aqua.Utils.Unity.ContainerAccessor;

namespace aqua.Utils.Unity
{
    /// <summary>
    /// <para>Utility class that contains static method and properties of usage for IUnityContainer objects</para>
    /// </summary>
    public static class UnityUtils
    {
        /// <summary>
        /// Inject dependencies into the current building up object
        /// </summary>
        public static void InjectDependencies<T>(IContainerAccessor _containerAccessor, T _target)
        {
            // The accessor decides where the container comes from, such as the web application or
            // a static instance.
            IUnityContainer _unityContainer = _containerAccessor.Container;
            if (_unityContainer == null) throw new InvalidOperationException("No Unity container found");

            // Fills the injectable properties and methods of an existing object instead of
            // creating a new one.
            _unityContainer.BuildUp<T>(_target);
        }

        /// <summary>
        /// Creates a containeraccessor from the given class name
        /// </summary>
        /// <param name="_containerAccessorClassName"></param>
        /// <returns></returns>
        public static IContainerAccessor CreateContainerAccessorFromClassName(String _containerAccessorClassName)
        {
            if (_containerAccessorClassName == null) throw
                    new InvalidOperationException("Cannot inject dependencies because continer accessor class is null");

            // The class name has to be one Type.GetType can resolve, usually assembly-qualified,
            // and the type needs a public parameterless constructor.
            IContainerAccessor _containerAccessor = Activator.CreateInstance(Type.GetType(_containerAccessorClassName)) as IContainerAccessor;

            // Also reached when the type exists but does not implement IContainerAccessor.
            if (_containerAccessor == null)
            {
                throw
                    new InvalidOperationException("Cannot inject dependencies because accessor cannot be instantianated");
            }

            return _containerAccessor;
        }
    }
}
