namespace aqua.BusinessLogic.StartUp
{
    /// <summary>
    /// Loads per-customer module data at customer start.
    /// </summary>
    public interface IModuleInitializationService
    {
        void InitializeItemNameSubstitution();
    }
}
