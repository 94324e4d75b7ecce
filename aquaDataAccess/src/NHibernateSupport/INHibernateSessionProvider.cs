using aqua.Dto.RightsManagement;
using NHibernate;

namespace aqua.DataAccess.NHibernateSupport
{
    /// <summary>
    /// Opens sessions on the database of the customer in the call context; customers with a
    /// database of their own are registered here.
    /// </summary>
    public interface INHibernateSessionProvider
    {
        ISession CreateSession();

        void RegisterCustomer(Customer customer);

        void UnregisterCustomer(Customer customer);
    }
}
