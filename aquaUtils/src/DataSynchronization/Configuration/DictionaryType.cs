/*
 * Names four dictionary kinds for data-synchronization configuration.
 */
namespace aqua.Utils.DataSynchronization.Configuration
{
    public enum DictionaryType
    {
        Default,
        Version,
        ImplicitMapping,
        Custom
    }
}
