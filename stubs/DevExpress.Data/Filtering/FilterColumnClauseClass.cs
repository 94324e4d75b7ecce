// Small stand-in for the DevExpress.Data library, written from the project's callers.
namespace DevExpress.Data.Filtering.Helpers
{
    /// <summary>Kind of filter clauses a column offers in a filter editor.</summary>
    public enum FilterColumnClauseClass
    {
        Generic,
        Lookup,
        String,
        DateTime,
        Blob
    }
}
