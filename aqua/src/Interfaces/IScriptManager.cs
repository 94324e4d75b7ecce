namespace aqua.Interfaces
{
    /// <summary>
    /// Remoting interface of the server's ScriptManager (exposed at "ScriptManager.soap").
    /// </summary>
    public interface IScriptManager
    {
    }
}
