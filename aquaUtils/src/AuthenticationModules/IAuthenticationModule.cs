/*
 * Contract for checking credentials, optionally for a customer, and looking up a user's customer.
 */
namespace aqua.Utils.AuthenticationModules
{
    public interface IAuthenticationModule
    {
        bool ValidateCredentials(string _userName, string _password, int? _customerId);

        bool CanGetCustomer();

        string GetCustomerByUserCredentials(string _userName, string _password);
    }
}
