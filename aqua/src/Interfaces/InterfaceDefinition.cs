namespace aqua.Interfaces
{
    /// <summary>
    /// Where the server publishes its remoting services: a service "XManager.soap" is registered (and looked up
    /// by the client) at http(s)://host:port/ + <see cref="INTERFACE_PREFIX"/> + "XManager.soap".
    /// </summary>
    public static class InterfaceDefinition
    {
        public const string INTERFACE_PREFIX = "aqua/";
    }
}
