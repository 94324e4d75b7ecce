namespace aqua.Interfaces
{
    /// <summary>
    /// Remoting interface of the server's ItemDescriptionManager (exposed at "ItemDescriptionManager.soap").
    /// </summary>
    public interface IItemDescriptionManager
    {
    }
}
