/*
 * Caches entities of type T by integer id, with one reader-writer lock per id so that a read and a
 * reload of the same id through these methods do not overlap. GetById reads under the read lock
 * and compares the element's Version with the database version from GetCurrentVersion, waiting and
 * retrying while the cache is behind. PerformLoad takes the write lock for the id, removes the
 * element and lets PerformReloadInternal put a fresh one in. Subclasses supply the version query
 * and the element loader.
 */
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
    public abstract partial class AbstractEagerCache<T> : IAbstractEagerCache 
        where T : IVersionableObject
    {
        /// <summary>
        /// Lock wait in milliseconds for GetById and PerformLoad, 3000 unless a subclass changes
        /// it.
        /// </summary>
        protected int TimeoutEnterLock { get; set; }

        private readonly ConcurrentDictionary<int, ReaderWriterLockSlim> _Locks = new ConcurrentDictionary<int, ReaderWriterLockSlim>();
        private readonly ConcurrentDictionary<int, T> _Elements = new ConcurrentDictionary<int, T>();

        /// <summary>
        /// Static fields exist once per closed generic type, so each T gets its own logger.
        /// </summary>
        private static ILog _Log = LogManager.GetLogger("aqua.DataAccess.Caching.AbstractEagerCache." + typeof(T).Name);

        public AbstractEagerCache()
        {
            this.TimeoutEnterLock = 3000;
        }

        /// <summary>
        /// Throws ArgumentException when the id is not cached or the read lock times out. A null
        /// session means the current NHibernate session is used for the version query. A stale
        /// element gets up to three attempts: attempt 0 sleeps 500 ms, attempt 1 sleeps 500 + 2000
        /// × 1 = 2500 ms, and attempt 2 throws.
        /// </summary>
        protected T GetById(int id, ISession session = null)
        {
            var locker = GetLockForId(id);
            
            var maxTries = 3;
            for (var i = 0; i < maxTries; i++)
            {
                if (locker.TryEnterReadLock(TimeoutEnterLock))
                {
                    try
                    {
                        T element;
                        if (this._Elements.TryGetValue(id, out element))
                        {
                            int? currentVersion = GetCurrentVersion(session ?? NHibernateHelper.GetCurrentSession(), id);
                            // Only a strictly newer database version counts as stale; a null
                            // version skips the check.
                            if (currentVersion != null && currentVersion > element.Version)
                            {
                                if (i == maxTries - 1)
                                {
                                    //last attempt - throw an exception
                                    throw new ArgumentException(
                                        $"{typeof(T).Name} with Id={id} was found in cache but the version was too old. Cached version: {element.Version}, latest version: {currentVersion}. This should never happen, please contact aqua support.");
                                }
                                else
                                {
                                    //it happens because wait for update of the cache takes longer for some element than our thread requested this element
                                    var sleepTime = 500 + 2000 * i;
                                    _Log.WarnFormat($"{typeof(T).Name} with Id={id} was found in cache but the version was too old. Cached version: {element.Version}, latest version: {currentVersion}. We will try to get the item again after a short sleep ({sleepTime} ms)), in order to let the reload happen. See RQ041146 (hatched zone).");
                                    // The sleep holds the read lock; the continue below passes
                                    // through finally, which releases it before the next attempt.
                                    Thread.Sleep(sleepTime);
                                    //continue aka retry
                                    continue;
                                }
                            }
                            if (i > 0)
                            {
                                _Log.WarnFormat($"{typeof(T).Name} with Id={id} was found in cache after waiting for reload. Cached version: {element.Version}, latest version: {currentVersion}. We will try to get the item again after a short sleep, in order to let the reload happen. See RQ041146 (hatched zone).");
                            }
                            return element;
                        }
                        else
                        {
                            throw new ArgumentException($"{typeof(T).Name} with Id={id} was not found in cache.");
                        }
                    }
                    finally
                    {
                        locker.ExitReadLock();
                    }
                }
                else
                {
                    // A lock timeout throws at once without using the remaining attempts.
                    throw new ArgumentException(string.Format("It was not possible to retrieve {0} with Id={1} from cache due to timeout ({2} ms).", typeof(T).Name, id, this.TimeoutEnterLock));
                }
            }
            throw new ArgumentException(string.Format("It was not possible to retrieve {0} with Id={1} from cache due unknown reason.", typeof(T).Name, id));
        }

        /// <summary>
        /// When existingSession is null, a read-only session scope is opened for the reload and
        /// disposed after the write lock is released. The old element is removed first, so if the
        /// reload throws, the id stays absent and GetById reports it as not found.
        /// </summary>
        public void PerformLoad(ISession existingSession, int id)
        {
            _Log.DebugFormat($"Reload of {typeof(T).Name} Id:{id} in customer context {CustomerDatabaseManager.CustomerIdInCallContext} starts here");
            
            var locker = GetLockForId(id);
            var result = -1;
            if (locker.TryEnterWriteLock(TimeoutEnterLock))
            {
                _Log.DebugFormat($"Reload of {typeof(T).Name} Id:{id}: we have edit write lock.");

                ISession session = existingSession;
                ISessionScope scopeToDispose = null;
                if (session == null)
                {
                    _Log.DebugFormat($"Reload of {typeof(T).Name} Id:{id}: Session not provided, we are going to request a new one");
                    scopeToDispose = ServiceLocator.ServiceProvider.GetRequiredService<ISessionScopeProvider>().CreateReadOnlySessionScope();
                    session = scopeToDispose.Session;
                }

                try
                {
                    T e;
                    this._Elements.TryRemove(id, out e);
                    result = PerformReloadInternal(session, id);
                }
                finally
                {
                    // The write lock is released before the scope is disposed, so a failing
                    // Dispose cannot keep it held.
                    locker.ExitWriteLock();
                    if (scopeToDispose != null)
                    {
                        _Log.DebugFormat($"Reload of {typeof(T).Name} Id:{id}: Session was not provided, we requested a new one and now disposing it.");
                        scopeToDispose.Dispose();
                    }
                }
            }
            else
            {
                throw new ArgumentException(string.Format("It was not possible to put {0} with Id={1} to cache due to timeout ({2} ms).", typeof(T).Name, id, this.TimeoutEnterLock));
            }
            _Log.DebugFormat($"Reload of {typeof(T).Name} Id:{id} ends here. Version of the reloaded element: {result}");
        }

        protected abstract T LoadElement(ISession session, int id);

        /// <summary>
        /// GetOrAdd may run the factory more than once under contention, but all callers get the
        /// single stored lock.
        /// </summary>
        private ReaderWriterLockSlim GetLockForId(int id)
        {
            return this._Locks.GetOrAdd(id, id2 => new ReaderWriterLockSlim());
        }

        /// <summary>
        /// Returns null when no version is known, which GetById treats as up to date.
        /// </summary>
        protected abstract int? GetCurrentVersion(ISession session, int id);
    }
}
