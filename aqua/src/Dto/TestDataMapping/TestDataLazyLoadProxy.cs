using System;
using NHibernate.Proxy;

namespace aqua.Dto.TestDataMapping
{
    /// <summary>
    /// NHibernate lazy-load proxy of aqua.Dto.TestData.TestData; the initializer loads the entity on first access.
    /// </summary>
    [Serializable]
    public class TestDataLazyLoadProxy : aqua.Dto.TestData.TestData, aqua.LazyLoadSupport.ILazyLoadProxy, INHibernateProxy
    {
        public ILazyInitializer HibernateLazyInitializer { get; set; }
    }
}
