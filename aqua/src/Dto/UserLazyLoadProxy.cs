using System;
using NHibernate.Proxy;

namespace aqua.Dto
{
    /// <summary>
    /// NHibernate lazy-load proxy of User; the initializer loads the entity on first access.
    /// </summary>
    [Serializable]
    public class UserLazyLoadProxy : User, aqua.LazyLoadSupport.ILazyLoadProxy, INHibernateProxy
    {
        public ILazyInitializer HibernateLazyInitializer { get; set; }
    }
}
