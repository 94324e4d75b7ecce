/*
 * Extends the base startup check with three database checks run through the current NHibernate
 * session. It checks that the server version suits the configured dialect, that snapshot isolation
 * and read-committed snapshot are enabled on the current database, and that full-text search is
 * installed. Each failure adds a fatal issue to the list inherited from the base. That list is
 * returned whether or not any issue was found.
 */
using System.Collections.Generic;
using System.Text;
using aqua.DataAccess.NHibernateSupport;
using aqua.Dto.Management.HealthCheck;
using NHibernate;


namespace aqua.DataAccess.DbHealthCheck
{
    public class MsSqlDbHealthChecker : AbstractDbHealthChecker
    {
        public override IList<HealthCheckIssue> PerformStartupDbHealthCheck()
        { 
            var healthCheckIssues = base.PerformStartupDbHealthCheck();
            
            ISession session = NHibernateHelper.GetCurrentSession();


            // The version check applies only to the 2012 extended dialect, and SQL Server 2012
            // reports major version 11. For example, a ProductVersion of "10.50.1600.1" gives
            // Major 10 and adds a fatal issue.
            if (NHibernateHelper.GetDialect(session) is MsSql2012ExtendedDialect)
            {
                var dbVersionString = session.CreateSQLQuery("select CONVERT(VARCHAR(128),  serverproperty('ProductVersion')) AS version")
                                             .UniqueResult<string>();
                
                // System.Version throws if the returned text can't be parsed, which ends the whole
                // check with an exception instead of an issue.
                var dbVersion = new System.Version(dbVersionString);
                
                if (dbVersion.Major < 11)
                {
                    healthCheckIssues.Add(new HealthCheckIssue
                    {
                        Fatal = true, 
                        Message = "The MsSql2012ExtendedDialect is intended to be used only with SQL Server 2012 and later. Please use MsSqlExtendedDialect dialect instead - see hibernate.cfg.xml file."
                    });
                }
            }
            

            // The current database's name selects its own row in sys.databases for the isolation
            // settings below.
            string databaseName = session.CreateSQLQuery("SELECT DB_NAME()").UniqueResult<string>();
            var result = session.CreateSQLQuery("SELECT snapshot_isolation_state, is_read_committed_snapshot_on FROM sys.databases WHERE name=:name")
                .SetString("name", databaseName).UniqueResult<object[]>();

            // The casts rely on the column types: tinyint maps to byte and bit maps to bool. Only
            // a snapshot state of 0 counts as disabled here; any other state passes.
            byte snapshotIsolation = (byte)result[0];
            bool isReadCommittedSnapOn = (bool)result[1];
            if (snapshotIsolation == 0 || !isReadCommittedSnapOn)
            {
                // Both problems share one fatal issue, one line each. For example, with both
                // settings off the message holds the header plus two ALTER DATABASE lines.
                StringBuilder sb = new StringBuilder();
                sb.Append("The MS SQL database is incorrectly configured:");
                if (snapshotIsolation == 0)
                {
                    sb.AppendLine();
                    sb.AppendFormat("Snapshort isolation must be enabled. Please execute ALTER DATABASE [{0}] SET ALLOW_SNAPSHOT_ISOLATION ON", databaseName);
                }
                if (!isReadCommittedSnapOn)
                {
                    sb.AppendLine();
                    sb.AppendFormat("Read committed snapshot must be enabled. Please execute ALTER DATABASE [{0}] SET READ_COMMITTED_SNAPSHOT ON", databaseName);
                }
                healthCheckIssues.Add(new HealthCheckIssue { Fatal = true, Message = sb.ToString() });
            }

            var hasFTS = session.CreateSQLQuery("SELECT FULLTEXTSERVICEPROPERTY('IsFullTextInstalled')")  
                .UniqueResult<int>(); 
            // Only a property value of 0 adds the issue; any other returned value passes.
            if (hasFTS == 0)
            {                              
                healthCheckIssues.Add(new HealthCheckIssue { Fatal = true, Message = "The SQL Server instance you are using does not support fulltext search. Please activate the fulltext search feature in the SQL Server installer." });
            }
            return healthCheckIssues;
        }
    }
}
