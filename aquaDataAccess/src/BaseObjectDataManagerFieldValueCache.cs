using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using aqua.Dto;
using NHibernate;
using aqua.DataAccess.Databases;
using log4net;
using aqua.Dto.Customization;

namespace aqua.DataAccess
{
    /// <summary>
    /// Cache responsible for holding and providing an object's field values for exactly one customer. 
    /// </summary>
    internal class BaseObjectDataManagerFieldValueCache
    {
        private static ILog _Log = LogManager.GetLogger(typeof(BaseObjectDataManagerFieldValueCache));

        #region Members

        //Identification of the cache by customer-id
        private int _CustomerId;

        private ConcurrentDictionary<int, FieldValue> _FieldValueDictionary = new ConcurrentDictionary<int, FieldValue>();

        //Locking mechanism for multi-thread access
        private object _LockFieldValues = new object();

        #endregion
        #region CTORs

        /// <summary>
        /// CTOR
        /// </summary>
        /// <param name="_customerId"></param>
        public BaseObjectDataManagerFieldValueCache(int _customerId)
        {
            _Log.DebugFormat("Creating BaseObjectDataManagerFieldValueCache for customer-id: {0}", _customerId);
            _CustomerId = _customerId;
            FillCompleteFieldValuesAndDictionary();
        }
        #endregion
        #region Methods

        /// <summary>
        /// Get the field value identified by the handed-over id.
        /// 
        /// Once the field value has been loaded from the database, it is stored in the cache for future access.
        /// 
        /// This is a multi-thread access safety method.
        /// </summary>
        /// <param name="_id"></param>
        /// <returns></returns>
        public FieldValue GetFieldValue(int _id)
        {
            FieldValue result;

            // The dictionary is read here without the lock; only cache misses take the lock, so a
            // hit never touches the database or the customer check.
            if (!_FieldValueDictionary.TryGetValue(_id, out result))
            {
                lock (_LockFieldValues)
                {
                    // A customer mismatch is only logged; the value is still loaded from the
                    // current session and cached for this cache's customer.
                    CheckCustomerContext();

                    ISession session = NHibernateHelper.GetCurrentSession();
                    result = session.Get<FieldValue>(_id);

                    // A null from the session is stored too, so an id with no row is not queried
                    // again on later calls.
                    _FieldValueDictionary[_id] = result;
                }
            }

            return result;
        }
        /// <summary>
        /// Fill the field-value cache with all available field values of a customer.
        /// </summary>
        public void FillCompleteFieldValuesAndDictionary()
        {
            lock (_LockFieldValues)
            {
                CheckCustomerContext();

                ISession session = NHibernateHelper.GetCurrentSession();

                ICriteria crit = session.CreateCriteria(typeof(FieldValue));
                IList<FieldValue> fvResult = crit.List<FieldValue>();

                // The dictionary is cleared only after the query has returned, so if the query
                // throws, the previous entries stay in place.
                _FieldValueDictionary.Clear();

                foreach (FieldValue fv in fvResult)
                {
                    // Indexer assignment rather than Add, so a duplicate id keeps the last row
                    // instead of throwing.
                    _FieldValueDictionary[fv.Id] = fv;
                }
            }
        }


        #endregion

        #region Private area

        /// <summary>
        /// Check if the customer-id linked with the call context is the one this cache was created for. If no customer-id is linked
        /// with the call context, 0 is assumed. A mismatch is logged as an error.
        /// </summary>
        private void CheckCustomerContext()
        {
            // With no customer-id in the call context, 0 is compared, so a cache created for
            // customer 0 passes the check then.
            int currentCustomerIdInContext = CustomerDatabaseManager.CustomerIdInCallContextNoCheck.HasValue ? CustomerDatabaseManager.CustomerIdInCallContextNoCheck.Value : 0;

            // A mismatch is only logged as an error; the calling method carries on either way.
            if (currentCustomerIdInContext != _CustomerId)
            {
                _Log.ErrorFormat("Incorrect customer context detected: expected customer-id: {0}, actual customer-id: {1}", _CustomerId, currentCustomerIdInContext);
            }
        }

        #endregion
    }
}
