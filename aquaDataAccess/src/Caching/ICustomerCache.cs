/*
 * Declares customer lookups by id, name and account, calls that change single cached entries (add,
 * remove, status, temporary disable), and Reset for the whole cache. GetSingleCustomer takes no
 * key at all.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using aqua.Dto.RightsManagement;
using aqua.Exceptions;

namespace aqua.DataAccess.Caching
{
    /// <summary>
    /// All customers, by id, name and account.
    /// </summary>
    public interface ICustomerCache
    {
        Customer GetCustomerByName(string _name);
        Customer GetCustomerById(int _id);
        Customer GetCustomerByAccount(string _account);
        IList<Customer> GetCustomers();
        Customer GetSingleCustomer();
        void AddCustomer(Customer customer);
        void RemoveCustomer(int customerId);
        void Reset();
        void SetIsTemporarilyDisabled(int customerId, bool isTemporarilyDisabled);
        /// <summary>
        /// Changes only the status of the customer with that id.
        /// </summary>
        void UpdateCustomerStatus(int customerId, CustomerStatus status);
    }
}
