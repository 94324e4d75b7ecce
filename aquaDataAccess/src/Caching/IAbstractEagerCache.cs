using System;
using System.Collections.Concurrent;
using System.Threading;
using aqua.DataAccess.Databases;
using aqua.DataAccess.NHibernateSupport;
using aqua.DI;
using Microsoft.Extensions.DependencyInjection;
using aqua.Dto.Interfaces;
using log4net;
using NHibernate;

namespace aqua.DataAccess.Caching
{
    /// <summary>
    /// A cache that loads all its entries at start and reloads single entries.
    /// </summary>
    public interface IAbstractEagerCache
    {
        void PerformLoad(ISession existingSession, int id);
    }
}
