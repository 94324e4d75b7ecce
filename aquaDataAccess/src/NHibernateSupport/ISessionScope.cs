using System;
using NHibernate;

namespace aqua.DataAccess.NHibernateSupport
{
    /// <summary>
    /// One session with its transaction for the current call context; disposing ends it.
    /// </summary>
    public interface ISessionScope : IDisposable
    {
        ISession Session { get; }
    }

    /// <summary>
    /// A scope whose session is read-only and never flushed; disposing rolls back.
    /// </summary>
    public interface IReadOnlySessionScope : ISessionScope
    {
    }
}
