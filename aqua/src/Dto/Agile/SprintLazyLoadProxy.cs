using System;
using NHibernate.Proxy;

namespace aqua.Dto.Agile
{
    /// <summary>
    /// NHibernate lazy-load proxy of Sprint; the initializer loads the entity on first access.
    /// </summary>
    [Serializable]
    public class SprintLazyLoadProxy : Sprint, aqua.LazyLoadSupport.ILazyLoadProxy, INHibernateProxy
    {
        public ILazyInitializer HibernateLazyInitializer { get; set; }
    }
}
