using System.Linq;
using aqua.Dto;
using aqua.Dto.InfoCenter;
using aqua.Dto.ItemDescription;
using aqua.Dto.Label;
using aqua.Dto.MindMaps;
using aqua.Dto.Tree;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess.NHibernateSupport.CommitCommands;
using log4net;
using NHibernate;
using aqua.DI;
using aqua.Exceptions;
using aqua.LazyLoadSupport;
using aqua.Utils;
using Microsoft.Extensions.DependencyInjection;
using NHibernate.Criterion;
using NHibernate.Dialect;
using NHibernate.Engine;
using NHibernate.Id.Enhanced;
using NHibernate.Persister.Entity;
using NHibernate.Stat;
using NHibernate.SqlCommand;
using NHibernate.Transaction;
using NHibernate.Type;
using System;
using System.Collections.Generic;

namespace aqua.DataAccess
{
    public sealed class NHibernateHelper : INHibernateHelper
    {
        private static readonly ILog _Log = LogManager.GetLogger(typeof(NHibernateHelper));

        private readonly INHibernateCallContextHelper _callContextHelper;

        internal NHibernateHelper(INHibernateCallContextHelper callContextHelper)
        {
            this._callContextHelper = callContextHelper;
        }

        /// <summary>
        /// Locks the row with the given id in T's root table, using a locking query from the
        /// dialect. T needs a parameterless constructor only so the persister can be resolved from
        /// an instance. The dialect must implement ICustomDbLockingDialect, otherwise the cast
        /// throws.
        /// </summary>
        public void AcquireDbLock<T>(ISession _session, int _id) where T : new()
        {
            var persister = (ILockable) _session.GetSessionImplementation().GetEntityPersister(null, new T());

            var dialect = (ICustomDbLockingDialect) GetDialect(_session);

            string identifierColumn = persister.RootTableIdentifierColumnNames[0];

            var table = persister.RootTableName;

            // Avoid auto-flush because it's releasing all the locks on the involved rows!
            FlushMode origFlushMode = _session.FlushMode;
            // FlushMode.Commit stops the SQL query from triggering an automatic flush first.
            _session.FlushMode = FlushMode.Commit;

            var result = _session.CreateSQLQuery(dialect.CreateDbLockingQuery(table, identifierColumn))
                        .SetParameter("id", _id)
                        .List();

            // More than one row for one id is unexpected but only logged. An empty result is not
            // reported.
            if (result.Count > 1)
            {
                _Log.WarnFormat(
                    "Acquired row lock for object with id {0} in table {1}. Number of results: {2}", _id, table, result.Count);
            }

            // The original flush mode is not restored if the query throws.
            _session.FlushMode = origFlushMode;
        }

        ISession INHibernateHelper.GetCurrentSession()
        {
            return GetSessionScope().Session;
        }

        bool INHibernateHelper.IsSession()
        {
            return _callContextHelper.GetSessionScope() != null;
        }

        /// <summary>
        /// Commands and synchronizations can only be registered on a read-write session scope. A
        /// read-only scope or a missing scope throws DataAccessException.
        /// </summary>
        public void RegisterAfterCommitCommand(IAfterCommitCommand command)
        {
            var rwSessionScope = GetSessionScope() as IReadWriteSessionScope;
            if (rwSessionScope == null)
            {
                throw new DataAccessException("The session scope is not readwrite and does not support synchronizations");
            }
            rwSessionScope.RegisterAfterCommitCommand(command);
        }

        public void RegisterAfterRollbackCommand(IAfterRollbackCommand command)
        {
            var rwSessionScope = GetSessionScope() as IReadWriteSessionScope;
            if (rwSessionScope == null)
            {
                throw new DataAccessException("The session scope is not readwrite and does not support commit commands");
            }
            rwSessionScope.RegisterAfterRollbackCommand(command);
        }

        public void RegisterCommitCommand(ICommitCommand command)
        {
            var rwSessionScope = GetSessionScope() as IReadWriteSessionScope;
            if (rwSessionScope == null)
            {
                throw new DataAccessException("The session scope is not readwrite and does not support commit commands");
            }
            rwSessionScope.RegisterCommitCommand(command);
        }

        public void RegisterSynchronization(ITransactionCompletionSynchronization synchronization)
        {
            var rwSessionScope = GetSessionScope() as IReadWriteSessionScope;
            if (rwSessionScope == null)
            {
                throw new DataAccessException("The session scope is not readwrite and does not support commit commands");
            }
            rwSessionScope.RegisterSynchronization(synchronization);
        }

        /// <summary>
        /// Every session access goes through here, so calling outside a session scope fails with
        /// DataAccessException rather than returning null.
        /// </summary>
        private ISessionScope GetSessionScope()
        {
            ISessionScope sessionScope = _callContextHelper.GetSessionScope();
            if (sessionScope == null)
            {
                throw new DataAccessException("No session scope present!");
            }
            return sessionScope;
        }

        /// <summary>
        /// This methods is used by all Criteria Queries TimeSchedulingDelegates to workaround a problem in NHibernate.
        /// NHibernate does not care about the entity status when it evaluates the where clause of criteria queries.
        /// <p>
        /// If a preceeding query queried the exact same object returning a Transient version of this object (and NHibernate
        /// registers the queried object only after the query execution) then a criteria query based on it will return this 
        /// Transient object even if it is in the DB. The other way round it is the same.
        /// </p>
        /// <p>
        /// Calling this method removes this object from the NHibernate session cache so that a criteria query will return the
        /// correct object or no object depending on if !it is in the DB or not.
        /// </p>
        /// </summary>
        /// <typeparam name="T">The Type to evict from the Session</typeparam>
        /// <param name="_session"></param>
        /// <param name="_object"></param>
        /// <param name="_id"></param>
        public static T EvictAndReGet<T>(ISession _session, T _object, int _id)
        {
            // Evicting first forces Get to load the row from the database instead of returning the
            // cached instance, which may be in a stale transient state.
            try
            {
                _Log.DebugFormat("EvictAndReGet: {0}, Id:{1}", _object.GetType(), _id);
                _session.Evict(_object);
            }
            catch (KeyNotFoundException)
            {
                // wenn das Object nicht im Cache ist muss der Evict nicht funktionieren
            }
            // Returns null when no row with the id exists.
            return _session.Get<T>(_id);
        }

        #region Static helpers

        /// <summary>
        /// Returns the current (request bound) Session
        /// </summary>
        /// <returns></returns>
        public static ISession GetCurrentSession()
        {
            // Resolves the helper from the service provider on every call; the scope lookup itself
            // goes through the call context helper.
            return ServiceLocator.ServiceProvider.GetRequiredService<INHibernateHelper>().GetCurrentSession();
        }

        Dialect INHibernateHelper.GetDialect(ISession session)
        {
            return GetDialect(session);
        }
        
        /// <summary>
        /// Get the NHibernate Dialect from a Session
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        public static Dialect GetDialect(ISession session)
        {
            return session.GetSessionImplementation().Factory.Dialect;
        }
        
        /// <summary>
        /// Convenience method to determine if Oracle or PostgreSql is used today
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        public static bool IsRunningOnOracle(ISession session)
        {
            // Checks the configured dialect type against Oracle8iDialect, so subclasses of it
            // count as Oracle as well.
            return GetDialect(session) is Oracle8iDialect;
        }

        /// <summary>
        /// Unlike GetCurrentSession, this never throws when no session scope exists.
        /// </summary>
        public static bool IsSession()
        {
            return ServiceLocator.ServiceProvider.GetRequiredService<INHibernateHelper>().IsSession();
        }

        /// <summary>
        /// Dumps the Session statistic to the log file. If you pass _detailed as true then all entities and all collections
        /// are dumped. If not then only the total count and the top ten entities and collections are dumped.
        /// </summary>
        /// <param name="_session"></param>
        /// <param name="_marker"></param>
        /// <param name="_detailed"></param>
        public static void DumpSessionStatistics(ISession _session, String _marker, bool _detailed)
        {
            // Everything is written at debug level, but the entity keys are still gathered and
            // counted when debug logging is off.
            ISessionStatistics stat = _session.Statistics;
            _Log.DebugFormat("NHibernate session statistics of session {0} starts here ({1})",
                             _session.GetSessionImplementation().SessionId, _marker);
            _Log.DebugFormat("  number of entities: {0}", stat.EntityCount);
            _Log.DebugFormat("  number of collections: {0}", stat.CollectionCount);
            if (_detailed)
            {
                _Log.DebugFormat("  Entities:");
                foreach (var entityKey in stat.EntityKeys)
                {
                    // Get may load lazy proxies or hit the database, so the detailed dump can
                    // change what the session holds.
                    var entity = _session.Get(entityKey.EntityName, entityKey.Identifier);
                    // determine also the lazy load status of the object
                    var isAquaInitialized = LazyLoadHelper.IsInitialized(entity);
                    var isNHInitialized = NHibernateUtil.IsInitialized(entity);
                    _Log.DebugFormat("     {0}: {1} (Initialized: Aqua:{2} NH: {3})", entityKey.EntityName, entityKey.Identifier, isAquaInitialized, isNHInitialized);
                }
                _Log.DebugFormat("  Collections:");
                foreach (var collectionKey in stat.CollectionKeys)
                {
                    _Log.DebugFormat("     {0}: {1}", collectionKey.Role, collectionKey.Key);
                }
            }
            else
            {
                // The summary mode counts keys per entity name or collection role and logs only
                // the ten largest groups, assuming GetStatistics orders them by count.
                int countMax = 10;

                var entities = new StatsCounter<String>();
                entities.AddAll(stat.EntityKeys.Select(key => key.EntityName));

                _Log.DebugFormat("  Top {0} Entities:", countMax);
                foreach (var s in entities.GetStatistics().Take(countMax))
                {
                    _Log.DebugFormat("     {0}: {1}", s.Key, s.Value);
                }

                var collections = new StatsCounter<String>();
                collections.AddAll(stat.CollectionKeys.Select(key => key.Role));

                _Log.DebugFormat("  Top {0} Collections:", countMax);
                foreach (var s in collections.GetStatistics().Take(countMax))
                {
                    _Log.DebugFormat("     {0}: {1}", s.Key, s.Value);
                }
            }

            _Log.DebugFormat("NHibernate session statistics of session {0} ends here ({1})",
                             _session.GetSessionImplementation().SessionId, _marker);
        }

        #endregion
    }
}
