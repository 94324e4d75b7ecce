namespace aqua.Fields
{
    /// <summary>
    /// Whether and how a field can be used in filters.
    /// </summary>
    public enum FilterableType
    {
        None,
        Filterable
    }
}
