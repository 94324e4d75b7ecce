/*
 * Central switch and sink for database timing logs. A single lazily created instance reads its
 * settings from the application config. EnableDbPerformanceLogging takes an NHibernate
 * configuration, swaps in a timing driver that matches the dialect and registers event listeners.
 * The wrappers for commands, readers, transactions and batches then report through Log or
 * LogForced. Log decides per message whether to write at error level, at debug level or not at
 * all.
 */
using aqua.Remoting;
using log4net;
using NHibernate.Event;
using System;
using System.Configuration;

namespace aqua.DataAccess.NHibernateSupport.PerformanceLogging
{
    public class DbPerformanceLogger
    {
        // ---------- ---------- ---------- ---------- //

        private static ILog _Log = LogManager.GetLogger(typeof(DbPerformanceLogger));

        /// <summary>
        /// When false, Log writes nothing and EnableDbPerformanceLogging leaves the configuration
        /// unchanged.
        /// </summary>
        private readonly bool _DbLogEnabled;
        /// <summary>
        /// Threshold in milliseconds; a message at or above it is written at error level.
        /// </summary>
        private readonly long _DbLogLimit;
        /// <summary>
        /// When true, messages below the threshold are still written, at debug level.
        /// </summary>
        private readonly bool _DbLogAll;
        /// <summary>
        /// Stored and exposed, but Log does not consult it.
        /// </summary>
        private readonly long _DbLogFlushSizeLimit;

        // ---------- ---------- ---------- ---------- //

        private static readonly Lazy<DbPerformanceLogger> _lazy = new Lazy<DbPerformanceLogger>(() =>
        {
            bool dbLogEnabled;
            // A missing or unparsable setting falls back to its default: logging disabled, log-all
            // off, and 1000 for both limits.
            if (!bool.TryParse(ConfigurationManager.AppSettings["DbLogEnabled"], out dbLogEnabled)) dbLogEnabled = false;

            bool dbLogAll;
            if (!bool.TryParse(ConfigurationManager.AppSettings["DbLogAll"], out dbLogAll)) dbLogAll = false;

            long dbLogLimit;
            if (!long.TryParse(ConfigurationManager.AppSettings["DbLogLimit"], out dbLogLimit)) dbLogLimit = 1000;

            long dbLogFlushSizeLimit;
            if (!long.TryParse(ConfigurationManager.AppSettings["DbLogFlushSizeLimit"], out dbLogFlushSizeLimit)) dbLogFlushSizeLimit = 1000;

            return new DbPerformanceLogger(dbLogEnabled, dbLogLimit, dbLogAll, dbLogFlushSizeLimit);
        });
        /// <summary>
        /// Lazy&lt;T&gt; builds the instance once, on first access, and is thread-safe in its
        /// default mode.
        /// </summary>
        public static DbPerformanceLogger Instance => _lazy.Value;

        // ---------- ---------- ---------- ---------- //

        public DbPerformanceLogger(bool _dbLogEnabled, long _dbLogLimit, bool _dbLogAll, long _dbLogFlushSizeLimit)
        {
            _DbLogEnabled = _dbLogEnabled;
            _DbLogLimit = _dbLogLimit;
            _DbLogAll = _dbLogAll;
            _DbLogFlushSizeLimit = _dbLogFlushSizeLimit;
        }

        // ---------- ---------- ---------- ---------- //

        public bool DbLogEnabled { get { return _DbLogEnabled; } }
        public long DbLogFlushSizeLimit { get { return _DbLogFlushSizeLimit; } }
        public long DbLogLimit { get { return _DbLogLimit; } }

        // ---------- ---------- ---------- ---------- //

        public void EnableDbPerformanceLogging(NHibernate.Cfg.Configuration _configuration)
        {
            if (_DbLogEnabled)
            {
                _Log.Info("Database performance logging activated. Wrapping database access.");

                string dialect = _configuration.GetProperty("dialect");
                // Dialects are matched by their exact assembly-qualified names, and both SQL
                // Server variants get the same driver.
                if (dialect == "aqua.DataAccess.NHibernateSupport.MsSqlExtendedDialect, aquaDataAccess" || dialect == "aqua.DataAccess.NHibernateSupport.MsSql2012ExtendedDialect, aquaDataAccess")
                {
                    _configuration.SetProperty("connection.driver_class", "aqua.DataAccess.NHibernateSupport.PerformanceLogging.PerfLogSqlClientDriver, aquaDataAccess");
                }
                else if (dialect == "aqua.DataAccess.NHibernateSupport.Oracle10gExtendedDialect, aquaDataAccess")
                {
                    // For Oracle, the wrapper is chosen from the driver already configured; any
                    // other driver class is left unchanged and nothing is logged.
                    var driverClass = _configuration.GetProperty("connection.driver_class");
                    if (driverClass == "NHibernate.Driver.OracleDataClientDriver")
                    {
                        _configuration.SetProperty("connection.driver_class", "aqua.DataAccess.NHibernateSupport.PerformanceLogging.PerfLogOracleDataClientDriver, aquaDataAccess");
                    }
                    else if (driverClass == "NHibernate.Driver.OracleManagedDataClientDriver")
                    {
                        _configuration.SetProperty("connection.driver_class", "aqua.DataAccess.NHibernateSupport.PerformanceLogging.PerfLogOracleManagedDataClientDriver, aquaDataAccess");
                    }
                }
                else if (dialect == "aqua.DataAccess.NHibernateSupport.PostgresExtendedDialect, aquaDataAccess")
                {
                    _configuration.SetProperty("connection.driver_class", "aqua.DataAccess.NHibernateSupport.PerformanceLogging.PerfLogNpgsqlDriver, aquaDataAccess");
                }
                else
                {
                    // An unrecognised dialect keeps its driver, but the listeners below are still
                    // registered.
                    _Log.ErrorFormat("Database performance logging does not support the dialect: {0}", dialect);
                }

                _configuration.SetListener(ListenerType.FlushEntity, new AquaFlushEntityEventListener());
                _configuration.SetListener(ListenerType.Autoflush, new AquaAutoFlushEventListener());
                _configuration.SetListener(ListenerType.Flush, new AquaFlushEventListener());
                _configuration.SetListener(ListenerType.Load, new AquaLoadEventListener());
            }
        }

        private void Log(string _message, bool _forced, params object[] _params)
        {
            string endToEndGuid = CallContextDataHelper.EndToEndGuidInCallContext;
            // Every message starts with the call's end-to-end id in angle brackets, or with a
            // placeholder when none is set.
            string guidPart = endToEndGuid != null ? string.Format("<{0}> ", endToEndGuid) : "<no-end-to-end-guid> ";

            // The first parameter must be the elapsed time boxed as a long, and every caller here
            // passes ElapsedMilliseconds first. The cast runs even when logging is disabled.
            long timeElapsed = (long)_params[0];

            if (_DbLogEnabled)
            {
                // Example with the default limit of 1000: 1200ms is written as an error, while
                // 300ms is written at debug level only if DbLogAll is set. A forced message is
                // written as an error regardless of its time.
                if (timeElapsed >= _DbLogLimit || _forced)
                {
                    _Log.ErrorFormat(guidPart + _message, _params);
                }
                else if (_DbLogAll)
                {
                    _Log.DebugFormat(guidPart + _message, _params);
                }
            }
        }

        public void Log(string _message, params object[] _params)
        {
            Log(_message, false, _params);
        }

        /// <summary>
        /// Writes at error level whenever logging is enabled, whatever the elapsed time.
        /// </summary>
        public void LogForced(string _message, params object[] _params)
        {
            Log(_message, true, _params);
        }
    }
}
