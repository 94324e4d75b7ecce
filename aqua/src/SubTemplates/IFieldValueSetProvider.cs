namespace aqua.SubTemplates
{
    /// <summary>
    /// A field whose values come from a field value set of the project template.
    /// </summary>
    public interface IFieldValueSetProvider
    {
        /// <summary>
        /// Unique id of the field value set.
        /// </summary>
        string FieldSetUniqueId { get; }
    }
}
