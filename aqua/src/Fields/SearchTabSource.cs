namespace aqua.Fields
{
    /// <summary>
    /// Which tab of the search a field appears on.
    /// </summary>
    public enum SearchTabSource
    {
        None,
        Standard,
        Custom
    }
}
