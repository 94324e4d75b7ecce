namespace aqua.Dto.Interfaces
{
    /// <summary>
    /// An element that its owner keeps private or publishes to the project.
    /// </summary>
    public interface IPublishableElement
    {
        int Id { get; }

        int ProjectId { get; }

        int OwnerId { get; }

        bool IsPublic { get; }
    }
}
