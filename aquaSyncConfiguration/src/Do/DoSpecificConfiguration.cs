/*
 * Read-only view of a configuration's remote server, path and XML form, with a separate interface
 * for updating one from XML.
 */
namespace aquaSyncConfiguration.Do
{
    public interface IDoSpecificConfiguration
    {
        string RemoteServer
        {
            get;
        }
        string RemotePath
        {
            get;
        }
        string GetXml();
    }
    public interface IUpdateableDoSpecificConfiguration
    {
        void UpdateFromXml(string _configurationXml);
    }
}
