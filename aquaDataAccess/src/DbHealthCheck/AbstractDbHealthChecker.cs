/*
 * Base startup database health check that reports no issues, returning a new empty list that
 * subclasses add to.
 */
using System.Collections.Generic;
using aqua.Dto.Management.HealthCheck;


namespace aqua.DataAccess.DbHealthCheck
{
    public class AbstractDbHealthChecker : IDbHealthChecker
    {
        public virtual IList<HealthCheckIssue> PerformStartupDbHealthCheck()
        { 
            return new List<HealthCheckIssue>();
        }
    }
}
