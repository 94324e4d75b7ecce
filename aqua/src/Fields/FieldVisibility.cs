namespace aqua.Fields
{
    /// <summary>
    /// Which fields <see cref="ReferenceFieldSet.GetCompactedFieldsForObjectType"/> returns.
    /// </summary>
    public enum FieldVisibility
    {
        All,
        Visible
    }
}
