namespace aqua.Dto.TestDataMapping
{
    /// <summary>
    /// Marks an object that only refers to a stored entity by its id; the entity itself is loaded
    /// when saving.
    /// </summary>
    public interface IEntityReference
    {
        int Id { get; }
    }
}
