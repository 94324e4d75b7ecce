/*
 * Describes one field of an external item: title, name and value kind.
 */
namespace aqua.External.ProjectConfig.Common
{
    public interface IExternalItemField
    {
        string Title { get; }
        string Name { get; }
        ExternalItemFieldType FieldType { get; }
    }
}
