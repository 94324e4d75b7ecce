using System;
using NHibernate.Proxy;

namespace aqua.Dto.TestScenarios
{
    /// <summary>
    /// NHibernate lazy-load proxy of TestScenarioExecution; the initializer loads the entity on first access.
    /// </summary>
    [Serializable]
    public class TestScenarioExecutionLazyLoadProxy : TestScenarioExecution, aqua.LazyLoadSupport.ILazyLoadProxy, INHibernateProxy
    {
        public ILazyInitializer HibernateLazyInitializer { get; set; }
    }
}
