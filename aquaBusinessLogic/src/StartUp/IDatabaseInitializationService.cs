using aqua.Dto.RightsManagement;

namespace aqua.BusinessLogic.StartUp
{
    /// <summary>
    /// Connects to the databases and brings them to the current state (health check, migrations).
    /// </summary>
    public interface IDatabaseInitializationService
    {
        void InitializeDefaultDatabase();

        void InitializeCustomerDatabase(Customer customer);
    }
}
