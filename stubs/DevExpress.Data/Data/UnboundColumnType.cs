// Small stand-in for the DevExpress.Data library, written from the project's callers.
namespace DevExpress.Data
{
    /// <summary>Type of the values of an unbound grid column.</summary>
    public enum UnboundColumnType
    {
        Bound,
        Integer,
        Decimal,
        DateTime,
        String,
        Boolean,
        Object
    }
}
