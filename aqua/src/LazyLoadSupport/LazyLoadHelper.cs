using NHibernate;

namespace aqua.LazyLoadSupport
{
    public static class LazyLoadHelper
    {
        /// <summary>
        /// False for an NHibernate proxy or collection that has not been loaded yet; true for anything else.
        /// </summary>
        public static bool IsInitialized(object _object)
        {
            return NHibernateUtil.IsInitialized(_object);
        }
    }
}
