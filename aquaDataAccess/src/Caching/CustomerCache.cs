/*
 * Keeps customers in two concurrent indexes, one by id and one by lowercased name, filled by
 * AddCustomer and emptied by RemoveCustomer or Reset. Lookups return null for unknown keys instead
 * of throwing, while the two status setters change the cached customer and throw for unknown ids.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using aqua.Dto.RightsManagement;
using aqua.Exceptions;

namespace aqua.DataAccess.Caching
{
    public class CustomerCache : ICustomerCache
    {
        private readonly ConcurrentDictionary<string, Customer> _CustomersByName = new ConcurrentDictionary<string, Customer>();

        private readonly ConcurrentDictionary<int, Customer> _CustomersById = new ConcurrentDictionary<int, Customer>();

        public static CustomerCache Singleton { get; } = new CustomerCache();

        /// <summary>
        /// Matching ignores case because names are both stored and looked up with ToLowerInvariant;
        /// a null name throws.
        /// </summary>
        public Customer GetCustomerByName(string _name)
        {
            _CustomersByName.TryGetValue(_name.ToLowerInvariant(), out var customer);
            return customer;
        }

        public Customer GetCustomerById(int _id)
        {
            _CustomersById.TryGetValue(_id, out var customer);
            return customer;
        }

        /// <summary>
        /// Linear scan over a snapshot of all customers; the account must match exactly, including
        /// case, and the first match in unspecified order wins.
        /// </summary>
        public Customer GetCustomerByAccount(string _account)
        {
            return _CustomersById.Values.ToList().Find(c => c.Account == _account);
        }

        public IList<Customer> GetCustomers()
        {
            return _CustomersById.Values.ToList();
        }

        /// <summary>
        /// Throws when the cache holds zero customers or more than one.
        /// </summary>
        public Customer GetSingleCustomer()
        {
            if (_CustomersById.Count != 1)
            {
                throw new DataAccessException("The cache does not contain exactly one customer");
            }

            return _CustomersById.Values.Single();
        }

        /// <summary>
        /// A duplicate id throws before anything is written; a second customer with the same
        /// lowercased name replaces the first in the name index.
        /// </summary>
        public void AddCustomer(Customer customer)
        {
            if (_CustomersById.ContainsKey(customer.Id))
            {
                throw new DataAccessException($@"The cache already contains a customer with ID {customer.Id}");
            }
            
            _CustomersById[customer.Id] = customer;
            _CustomersByName[customer.Name.ToLowerInvariant()] = customer;
        }

        /// <summary>
        /// Unknown ids are ignored; the name entry is removed first, using the name of the customer
        /// still found by id.
        /// </summary>
        public void RemoveCustomer(int customerId)
        {
            if (_CustomersById.TryGetValue(customerId, out var customer))
            {
                _CustomersByName.TryRemove(customer.Name.ToLowerInvariant(), out _);
            }

            _CustomersById.TryRemove(customerId, out _);
        }

        public void Reset()
        {
            _CustomersById.Clear();
            _CustomersByName.Clear();
        }

        public void SetIsTemporarilyDisabled(int customerId, bool isTemporarilyDisabled)
        {
            if (!_CustomersById.TryGetValue(customerId, out var customer))
            {
                throw new DataAccessException($@"The cache does not contain a customer with ID {customerId}");
            }

            customer.IsTemporarilyDisabled = isTemporarilyDisabled;
        }

        public void UpdateCustomerStatus(int customerId, CustomerStatus status)
        {
            if (!_CustomersById.TryGetValue(customerId, out var customer))
            {
                throw new DataAccessException($@"The cache does not contain a customer with ID {customerId}");
            }

            customer.CustomerStatus = status;
        }
    }
}
