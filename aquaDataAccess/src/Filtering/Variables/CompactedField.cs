namespace aqua.DataAccess.Filtering.Variables
{
    /// <summary>
    /// Field names of the filter grid. Stored filters name a field by its title; a null name
    /// (a field dropped from the filter) stays null.
    /// </summary>
    public static class CompactedField
    {
        /// <summary>The field title that a filter property name stands for.</summary>
        public static string ConvertGridSafeFieldNameToTitle(string _gridSafeFieldName)
        {
            return _gridSafeFieldName == null ? null : _gridSafeFieldName.Trim();
        }
    }
}
