using NHibernate;

namespace aqua.DataAccess.NHibernateSupport
{
    /// <summary>
    /// Builds and holds the one session factory of the server.
    /// </summary>
    public interface INHibernateSessionFactoryProvider
    {
        ISessionFactory GetSessionFactory();

        void InitializeDefaultSessionFactory();
    }
}
