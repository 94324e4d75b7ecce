using NHibernate;
using NHibernate.Cfg;

namespace aqua.DataAccess.NHibernateSupport
{
    /// <summary>
    /// The NHibernate configuration with its properties and event listeners.
    /// </summary>
    internal interface INHibernateConfig
    {
        Configuration Configuration { get; }

        ISessionFactory BuildSessionFactory();

        string GetProperty(string name);

        void SetProperty(string name, string value);

        NHibernateConfig.INHibernateEventListeners EventListeners { get; }
    }
}
