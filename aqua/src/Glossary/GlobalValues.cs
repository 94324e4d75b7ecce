namespace aqua.Glossary
{
    /// <summary>
    /// Names of fields that every item has.
    /// </summary>
    public static class GlobalValues
    {
        /// <summary>
        /// Title/property of the numeric item id.
        /// </summary>
        public const string IdFieldName = "Id";

        /// <summary>
        /// Property of the formatted item id (e.g. "TC000123").
        /// </summary>
        public const string FormattedIdFieldName = "FormattedId";
    }
}
