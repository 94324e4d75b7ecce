/*
 * Subclass that adds nothing to the base check, so it returns the base's new empty list of issues.
 */
using System.Collections.Generic;
using aqua.Dto;
using aqua.Dto.Management.HealthCheck;
using Oracle.ManagedDataAccess.Client;


namespace aqua.DataAccess.DbHealthCheck
{
    public class OracleDbHealthChecker : AbstractDbHealthChecker
    {
        public override IList<HealthCheckIssue> PerformStartupDbHealthCheck()
        { 
            return base.PerformStartupDbHealthCheck();
        }
    }
}
