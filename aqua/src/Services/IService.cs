namespace aqua.Services
{
    /// <summary>
    /// Marker of the services that the old <see cref="ServiceLocator"/> holds.
    /// </summary>
    public interface IService
    {
    }
}
