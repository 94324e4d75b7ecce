namespace aqua.Fields
{
    /// <summary>
    /// How the UI handles a field: not at all, editable, or read-only.
    /// </summary>
    public enum HandleMode
    {
        None,
        Normal,
        ReadOnly
    }
}
