namespace aqua.Dto.Interfaces
{
    /// <summary>
    /// An element identified by an integer id.
    /// </summary>
    public interface IObjectWithId
    {
        int Id { get; }
    }
}
