/*
 * Subclass that adds nothing to the base check and returns the base's new empty issue list.
 */
using System.Collections.Generic;
using aqua.Dto.Management.HealthCheck;


namespace aqua.DataAccess.DbHealthCheck
{
    public class PostgresDbHealthChecker : AbstractDbHealthChecker
    {
        public override IList<HealthCheckIssue> PerformStartupDbHealthCheck()
        { 
            return base.PerformStartupDbHealthCheck();
        }
    }
}
