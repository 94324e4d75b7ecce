using System;
using NHibernate.Proxy;

namespace aqua.Dto.TestCases
{
    /// <summary>
    /// NHibernate lazy-load proxy of TestStep; the initializer loads the entity on first access.
    /// </summary>
    [Serializable]
    public class TestStepLazyLoadProxy : TestStep, aqua.LazyLoadSupport.ILazyLoadProxy, INHibernateProxy
    {
        public ILazyInitializer HibernateLazyInitializer { get; set; }
    }
}
