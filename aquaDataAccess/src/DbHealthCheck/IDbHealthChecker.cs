using System.Collections.Generic;
using aqua.Dto.Management.HealthCheck;

namespace aqua.DataAccess.DbHealthCheck
{
    /// <summary>
    /// Checks the database settings at server start.
    /// </summary>
    public interface IDbHealthChecker
    {
        IList<HealthCheckIssue> PerformStartupDbHealthCheck();
    }
}
