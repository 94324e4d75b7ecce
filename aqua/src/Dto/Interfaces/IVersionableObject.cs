namespace aqua.Dto.Interfaces
{
    /// <summary>
    /// An object with a version number that rises with each change; caches compare it.
    /// </summary>
    public interface IVersionableObject
    {
        int Version { get; }
    }
}
