namespace aqua.Interfaces
{
    /// <summary>
    /// Remoting interface of the server's RelationManager (exposed at "RelationManager.soap").
    /// </summary>
    public interface IRelationManager
    {
    }
}
