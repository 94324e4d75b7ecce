using System;
using NHibernate.Proxy;

namespace aqua.Dto
{
    /// <summary>
    /// NHibernate lazy-load proxy of aquaThinBaseObject; the initializer loads the entity on first access.
    /// </summary>
    [Serializable]
    public class aquaThinBaseObjectLazyLoadProxy : aquaThinBaseObject, aqua.LazyLoadSupport.ILazyLoadProxy, INHibernateProxy
    {
        public ILazyInitializer HibernateLazyInitializer { get; set; }
    }
}
