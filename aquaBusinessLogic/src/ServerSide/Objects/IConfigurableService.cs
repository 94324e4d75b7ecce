namespace aqua.BusinessLogic.ServerSide.Objects
{
    /// <summary>
    /// A service whose collaborator can be swapped after construction (the import swaps in its
    /// own data manager).
    /// </summary>
    public interface IConfigurableService
    {
        /// <summary>
        /// Throws ArgumentException for a service the implementation cannot take.
        /// </summary>
        void SetService<TService>(TService service);
    }
}
