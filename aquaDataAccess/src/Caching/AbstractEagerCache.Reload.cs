using NHibernate;

namespace aqua.DataAccess.Caching
{
    public abstract partial class AbstractEagerCache<T>
    {
        /// <summary>
        /// Loads the element and stores it under its id; called by PerformLoad with the write
        /// lock held and the old entry already removed. Returns the version of the loaded element,
        /// or -1 when the element no longer exists (it then stays out of the cache).
        /// </summary>
        private int PerformReloadInternal(ISession session, int id)
        {
            T element = LoadElement(session, id);
            if (element == null)
            {
                _Log.DebugFormat($"Reload of {typeof(T).Name} Id:{id}: element not found, it is not cached.");
                return -1;
            }
            this._Elements[id] = element;
            return element.Version;
        }
    }
}
