using System;
using NHibernate.Proxy;

namespace aqua.Dto.Requirements
{
    /// <summary>
    /// NHibernate lazy-load proxy of Requirement; the initializer loads the entity on first access.
    /// </summary>
    [Serializable]
    public class RequirementLazyLoadProxy : Requirement, aqua.LazyLoadSupport.ILazyLoadProxy, INHibernateProxy
    {
        public ILazyInitializer HibernateLazyInitializer { get; set; }
    }
}
