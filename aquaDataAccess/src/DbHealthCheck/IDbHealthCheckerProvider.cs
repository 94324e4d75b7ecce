namespace aqua.DataAccess.DbHealthCheck
{
    /// <summary>
    /// A dialect that names the health checker of its database.
    /// </summary>
    public interface IDbHealthCheckerProvider
    {
        IDbHealthChecker GetDbHealthChecker();
    }
}
