using aqua.DataAccess.Databases;
using aqua.DataAccess.Util;
using aqua.Dto.Customization;
using log4net;
using NHibernate;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using aqua.LazyLoadSupport;

namespace aqua.DataAccess.Caching
{
    /// <summary>
    /// This class provides access to the complete list of all field values of the current customer (selected by URL sub-domain name or call context).
    /// The list will be initialized during web gateway startup (see OnCustomerSpecificStartup in Global.asax.cs).
    /// </summary>
    /// <remarks>
    /// We use this cache in transactions where no nhibernate session or where a multiple-session context has to be used.
    /// In this case we can use this cache to retrieve a field value by simple dictionary look-up. If we get a cache
    /// miss the FV has to be loaded from the transaction's session and is added to the cache (as we assume field values to be
    /// immutable aggregates).
    /// </remarks>
    public class FieldValueCache : IFieldValueCache
    {
        private static ILog _Log = LogManager.GetLogger(typeof(FieldValueCache));

        private int _CustomerContextId;

        private static DbSpecificSingleton<FieldValueCache> _DbSpecificSingleton =
            new DbSpecificSingleton<FieldValueCache>(() => new FieldValueCache());

        public static FieldValueCache Instance
        {
            get { return _DbSpecificSingleton.Instance; }
        }

        /// <summary>
        /// Reads through TryGetValue happen without taking the lock. Writes are made only while
        /// holding _LockFieldValues.
        /// </summary>
        private ConcurrentDictionary<int, FieldValue> _FieldValueDictionary = new ConcurrentDictionary<int, FieldValue>();
        private object _LockFieldValues = new object();

        protected FieldValueCache()
        {
            // The customer context is captured when the instance is created and is used later to
            // detect calls made under a different customer.
            _CustomerContextId = GetCurrentCustomerContextId();
        }

        public FieldValue GetFieldValue(int _id)
        {
            FieldValue toReturn;

            // On a cache miss, the value is loaded from the current thread's session and added to
            // the cache. Field values are treated as immutable, so they never expire.
            if (!_FieldValueDictionary.TryGetValue(_id, out toReturn))
            {
                lock (_LockFieldValues)
                {
                    CheckCustomerContext();
                    var session = NHibernateHelper.GetCurrentSession();

                    // Get returns null when the id does not exist, and that null is then stored
                    // and returned.
                    toReturn = session.Get<FieldValue>(_id);

                    // The entry stored is the non-proxy instance, but the method returns toReturn,
                    // which is the value loaded just before.
                    _FieldValueDictionary[_id] = EnsureFieldValueNoProxy(session, toReturn);
                }
            }

            return toReturn;
        }

        public int GetCount()
        {
            return _FieldValueDictionary.Count;
        }

        /// <summary>
        /// Will fill the cache with all the field values and field value items that are stored in the database.
        /// </summary>
        public void FillCompleteFieldValuesAndDictionary(ISession session)
        {
            _Log.DebugFormat("Initialization of FieldValueCache for CustomerContextId:{0} is in progress",
                GetCurrentCustomerContextId());

            lock (_LockFieldValues)
            {
                CheckCustomerContext();

                // All field values are loaded in a single query before the cache is cleared, so a
                // failing query leaves the old contents in place.
                var allFieldValues = session.CreateCriteria(typeof(FieldValue)).List<FieldValue>();

                _FieldValueDictionary.Clear();

                foreach (var value in allFieldValues)
                {
                    _FieldValueDictionary[value.Id] = EnsureFieldValueNoProxy(session, value);
                }
            }

            _Log.DebugFormat(
                "Initialization of FieldValueCache for CustomerContextId:{0} has finished. Number of FV: {1}",
                GetCurrentCustomerContextId(), _FieldValueDictionary.Count);
        }

        // There is a bug that arises from lazy loading of the FieldValueItems that define allowed values per FieldValue. If this collection is fetched and lazy NHibernate
        // will populate the collection with proxies that bring only the ID with them. This proxy becomes part of the FieldValue and thus FieldValues stored in the cache may have
        // lazy proxies. This is bad, because if they are used outside NHibernate session context the program will crash.
        // (To fix it, configure the FieldValueItems access strategy to field - see aqua.FieldValue.hbm.xml).
        // But this method this should have no effect as we will not use the FieldValue FromCache if a lazy proxy is found.
        private FieldValue EnsureFieldValueNoProxy(ISession session, FieldValue fv)
        {
            if (fv is ILazyLoadProxy)
            {
                _Log.WarnFormat(
                    "FieldValue Id:{0} was identified as proxy and needed to be reloaded in session. This should never happen. Stack trace: {1}",
                    fv.Id, new System.Diagnostics.StackTrace());
                var nonProxyFieldValue = NHibernateHelper.EvictAndReGet(session, fv, fv.Id);
                return nonProxyFieldValue;
            }

            return fv;
        }

        private int GetCurrentCustomerContextId()
        {
            return CustomerDatabaseManager.CustomerIdInCallContext;
        }
        /// <summary>
        /// A context mismatch is only logged, and the operation still continues.
        /// </summary>
        private void CheckCustomerContext()
        {
            var currCustomerContextId = GetCurrentCustomerContextId();

            // Check consistency of customer-context-id
            if (currCustomerContextId != _CustomerContextId)
            {
                _Log.ErrorFormat(
                    "Incorrect customer context detected: expected customer-id: {0}, actual customer-id: {1}",
                    _CustomerContextId, currCustomerContextId);
            }
        }
    }
}
