// Small stand-in for the Oracle.ManagedDataAccess library, written from the project's callers.
// Oracle is not run here; the type only lets callers name the provider assembly.
namespace Oracle.ManagedDataAccess.Client
{
    /// <summary>Plain stand-in of the Oracle command type.</summary>
    public sealed class OracleCommand
    {
    }
}
