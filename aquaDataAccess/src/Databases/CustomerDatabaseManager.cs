/*
 * Holds the customer id of the running call in the remoting CallContext and reads two application
 * settings about customer databases. The static members do the work, and the explicit interface
 * members forward to them, so code using the interface and code using the statics read and write
 * the same slot.
 */
using System.Configuration;
using System.Runtime.Remoting.Messaging;
using Microsoft.Extensions.DependencyInjection;
using aqua.DI;
using aqua.Exceptions;

namespace aqua.DataAccess.Databases
{
    public class CustomerDatabaseManager : ICustomerDatabaseManager
    {

        #region const

        private const string CUSTOMER_ID_CONTEXT_NAME = "CustomerId";

        #endregion

        #region static
        /// <summary>
        /// Throws DataAccessException when no customer id is set; CustomerIdInCallContextNoCheck
        /// returns null instead.
        /// </summary>
        public static int CustomerIdInCallContext
        {
            get
            {
                return GetCustomerIdInCallContextWithCheck();
            }
            set
            {
                SetCustomerIdInCallContext(value);
            }
        }

        public static int? CustomerIdInCallContextNoCheck
        {
            get
            {
                return GetCustomerIdInCallContext();
            }
            // Setting null here is the only way to clear the id, as the checked property takes an
            // int.
            set
            {
                SetCustomerIdInCallContext(value);
            }
        }


        public static bool SupportsSeparateCustomerDatabases
        {
            get
            {
                // A missing setting means false. A present value goes to bool.Parse, which accepts
                // only true or false, ignoring case and surrounding white space, and throws
                // FormatException otherwise.
                return ConfigurationManager.AppSettings["SeparateCustomerDatabases"] != null && bool.Parse(ConfigurationManager.AppSettings["SeparateCustomerDatabases"]);
            }
        }

        public static string DefaultCustomerName
        {
            get
            {
                // Null when the setting is absent.
                return ConfigurationManager.AppSettings["DefaultCustomerName"];
            }
        }

        private static int? GetCustomerIdInCallContext()
        {
            return (int?)CallContext.GetData(CUSTOMER_ID_CONTEXT_NAME);
        }

        private static int GetCustomerIdInCallContextWithCheck()
        {
            int? cid = GetCustomerIdInCallContext();
            if (cid == null)
            {
                throw new DataAccessException("No customer context found");
            }

            return cid.Value;
        }

        private static void SetCustomerIdInCallContext(int? _customerId)
        {
            // SetData, unlike LogicalSetData, stores a value that is not ILogicalThreadAffinative
            // in the current thread's call context, so it does not flow to other threads.
            CallContext.SetData(CUSTOMER_ID_CONTEXT_NAME, _customerId);
        }
        #endregion


        #region CustomerDatabaseManager

        #region ICustomerDatabaseManager

        int ICustomerDatabaseManager.CustomerIdInCallContext
        {
            get
            {
                return CustomerDatabaseManager.CustomerIdInCallContext;
            }
            set
            {
                CustomerDatabaseManager.CustomerIdInCallContext = value;
            }
        }

        int? ICustomerDatabaseManager.CustomerIdInCallContextNoCheck
        {
            get
            {
                return CustomerDatabaseManager.CustomerIdInCallContextNoCheck;
            }
            set
            {
                CustomerDatabaseManager.CustomerIdInCallContextNoCheck = value;
            }
        }

        bool ICustomerDatabaseManager.SupportsSeparateCustomerDatabases
        {
            get
            {
                return CustomerDatabaseManager.SupportsSeparateCustomerDatabases;
            }
        }

        #endregion

        #endregion
    }
}
