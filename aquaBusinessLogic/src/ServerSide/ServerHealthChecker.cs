/*
 * Runs a database check at startup and stops startup when it finds a fatal problem.
 * PerformStartupHealthCheck collects issues from two helpers, and each helper opens its own
 * read-only session scope. One helper asks the NHibernate dialect for a database-specific checker
 * and, in test mode, limits the number of base-object rows. The other compares the server assembly
 * version with the latest database version. Issues are logged, and any fatal one throws
 * DataAccessException.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using aqua.DataAccess;
using aqua.DataAccess.DbHealthCheck;
using aqua.DataAccess.NHibernateSupport;
using aqua.DI;
using aqua.Dto;
using aqua.Dto.Management.HealthCheck;
using aqua.Exceptions;
using log4net;
using Microsoft.Extensions.DependencyInjection;

namespace aqua.BusinessLogic.ServerSide
{
    public class ServerHealthChecker : IServerHealthChecker
    {
        private static readonly ILog _Log = LogManager.GetLogger(typeof(ServerHealthChecker));
        /// <summary>
        /// Row limit for test mode: 21 or more aquaThinBaseObject rows give a fatal issue.
        /// </summary>
        private const int _maxItemsInTestMode = 20;

        private readonly ISessionScopeProvider _sessionScopeProvider;
        private readonly INHibernateHelper _nHibernateHelper;

        public ServerHealthChecker(ISessionScopeProvider sessionScopeProvider, INHibernateHelper nHibernateHelper)
        {
            _sessionScopeProvider = sessionScopeProvider;
            _nHibernateHelper = nHibernateHelper;
        }

        public void PerformStartupHealthCheck()
        {
            _Log.Debug("Performing database health check...");
            var issues = new List<HealthCheckIssue>();
            issues.AddRange(PerformCurrentDbHealthCheck());
            issues.AddRange(PerformCurrentDbAquaVersionCheck());

            if (!issues.Any())
            {
                _Log.Info("Database health check was successful");
                return;
            }

            // Every issue, warnings included, is logged before the fatal check, so the log holds
            // the full list even when startup is stopped.
            _Log.WarnFormat("Issues found during database health check:\n{0}", string.Join("\n", issues.Select(i => (i.Fatal ? "FATAL": "WARN") + ": " + i.Message)));

            if (issues.Any(i => i.Fatal))
            {
                throw new DataAccessException("Fatal issues found during database health check. Please fix the issues.");
            }
        }

        private IList<HealthCheckIssue> PerformCurrentDbHealthCheck()
        {
            var result = new List<HealthCheckIssue>();

            using (ISessionScope scope = _sessionScopeProvider.CreateReadOnlySessionScope())
            {
                // The dialect is cast through object to IDbHealthCheckerProvider, so a dialect
                // that does not implement that interface throws InvalidCastException here instead
                // of producing an issue.
                IDbHealthChecker healthChecker = ((IDbHealthCheckerProvider)(object)_nHibernateHelper.GetDialect(scope.Session)).GetDbHealthChecker();
                result.AddRange(healthChecker.PerformStartupDbHealthCheck());

                // A missing or unparsable EnableTesting setting makes TryParse return false, so
                // test mode is off unless the setting says true.
                if (bool.TryParse(ConfigurationManager.AppSettings["EnableTesting"], out var testMode) && testMode)
                {
                    _Log.WarnFormat("aqua is running in test mode");
                    if (scope.Session.QueryOver<aquaThinBaseObject>().RowCount() > _maxItemsInTestMode)
                    {
                        result.Add(new HealthCheckIssue{Fatal = true, Message = "Invalid aqua setup. Please contact aqua support."});
                    }
                }
            }

            return result;
        }

        private IList<HealthCheckIssue> PerformCurrentDbAquaVersionCheck()
        {
            string aquaVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            var result = new List<HealthCheckIssue>();

            using (ISessionScope scope = _sessionScopeProvider.CreateReadOnlySessionScope())
            {
                // Reads the version from the row with the highest ID. With no rows, UniqueResult
                // gives null, which becomes a fatal issue below.
                var dbVersion = scope.Session.CreateSQLQuery("select AquaVersion from AquaVersion where ID = (select max(id) from AquaVersion)")
                    .UniqueResult<string>();

                // The descriptor comes from the static service locator, not the constructor, and
                // its flag decides whether a version that does not match exactly can still pass.
                var serverDescriptorManager = ServiceLocator.ServiceProvider.GetRequiredService<IServerDescriptorManager>();
                var softDbVersionCheck = serverDescriptorManager.GetServerDescriptor().SoftDbVersionCheck;

                if (dbVersion == null)
                {
                    result.Add(new HealthCheckIssue { Fatal = true, Message = "Database version does not exist! Check database setup."});
                }
                else if (!ValidateDbVersion(dbVersion, aquaVersion, softDbVersionCheck))
                {
                    result.Add(new HealthCheckIssue{Fatal = true, Message = $"The server version ({aquaVersion}) is not compatible with database version ({dbVersion})"});
                }
            }

            return result;
        }

        private bool ValidateDbVersion(string dbVersion, string aquaVersion, bool softDbVersionCheck)
        {
            // An exact string match passes whatever the soft flag is, even for strings that would
            // not parse as a Version.
            if (dbVersion.Equals(aquaVersion))
                return true;

            try
            {
                if (!softDbVersionCheck)
                    return false;

                var dbVersionObject = new Version(dbVersion);
                var aquaVersionObject = new Version(aquaVersion);

                return aquaVersionObject.CompareTo(dbVersionObject) <= 0;
            }
            catch (Exception)
            {
                // A malformed version string on either side makes the Version constructor throw,
                // and that counts as incompatible.
                return false;
            }
        }
    }
}
