namespace aqua.Interfaces
{
    /// <summary>
    /// Remoting interface of the server's LabelManager (exposed at "LabelManager.soap").
    /// </summary>
    public interface ILabelManager
    {
    }
}
