/*
 * Declares customer administration operations: login check, listing, activation, creation,
 * deletion, marking for deletion and statistics. Every operation takes the user name and password
 * as byte arrays, so each call is passed its own credentials.
 */
using System.Collections.Generic;

using aqua.Dto.RightsManagement;
using aqua.Dto.Management.CustomerManagement;

namespace aqua.Interfaces
{

    public interface ICustomerManager
    {
        bool CheckLogin(byte[] _userName, byte[] _password);

        IList<Customer> GetCustomers(byte[] _userName, byte[] _password);
        void ActivateCustomer(byte[] _userName, byte[] _password, int _customerId, bool _activate);
        CreateCustomerResponse CreateCustomer(byte[] _userName, byte[] _password, CreateCustomerRequest _request);
        void DeleteCustomer(byte[] _userName, byte[] _password, int _customerId);
        void MarkCustomerForDelete(byte[] _userName, byte[] _password, int _customerId);

        IList<CustomerStatisticsEntry> GetCustomerStatistics(byte[] _userName, byte[] _password, int _customerId);
    }


}
