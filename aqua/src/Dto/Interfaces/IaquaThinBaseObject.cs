namespace aqua.Dto.Interfaces
{
    /// <summary>
    /// What the rights checks need to know of an item.
    /// </summary>
    public interface IaquaThinBaseObject
    {
        int Id { get; }

        int ProjectId { get; }

        int ProjectFolderId { get; }

        bool InRecycleBin { get; }

        ObjectType ObjectType { get; }

        User Owner { get; }

        User AssignedTo { get; }
    }
}
