using System;
using System.Linq;
using aqua.DataAccess.Caching;
using aqua.DataAccess.Databases;
using aqua.DataAccess.NHibernateSupport;
using aqua.DI;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using NHibernate;

namespace aqua.DataAccess.Util
{
    /// <summary>
    /// Runs code in the context of each customer database, the default database or a given customer.
    /// </summary>
    public interface IMultiCustomerDatabaseIterator
    {
        void ExecuteForAllCustomerDatabases(Action action);
        void ExecuteForDefaultCustomerDatabase(Action action);
        T ExecuteForDefaultCustomerDatabase<T>(Func<T> func);
        void ExecuteForGivenCustomerDatabase(int customerId, Action action);
        T ExecuteForGivenCustomerDatabase<T>(int customerId, Func<T> func);
    }
}
