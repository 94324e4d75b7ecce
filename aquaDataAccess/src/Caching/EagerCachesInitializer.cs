/*
 * Fills the eager caches of the customer database named by the current call context, running the
 * loads in parallel. InitializeCaches first builds a list of load tasks inside one read-only
 * session: one per distinct project template, one per project for its sub templates, and a single
 * one for field values. It then runs the whole list through Parallel.ForEach, bounded by the
 * concurrent scheduler of a ConcurrentExclusiveSchedulerPair whose limit is fixed in the
 * constructor. Each task enters its customer database context and opens its own read-only session
 * scope for its load.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;
using aqua.DataAccess.Databases;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess.Util;
using aqua.Dto;
using aqua.Dto.Tree;
using aqua.Exceptions;
using log4net;
using NHibernate;
using NHibernate.Linq;
using Environment = System.Environment;

namespace aqua.DataAccess.Caching
{
    /// <summary>
    /// This implementation of <see cref="IEagerCachesInitializer"/> initializes all eager caches in a configurable degree of parallelism.
    /// </summary>
    public class EagerCachesInitializer : IEagerCachesInitializer
    {
        private static readonly ILog _Log = LogManager.GetLogger(typeof(EagerCachesInitializer));

        /// <summary>
        /// Only the pair's concurrent scheduler is handed to Parallel.ForEach; its
        /// MaximumConcurrencyLevel caps how many load tasks run at the same time.
        /// </summary>
        private readonly ConcurrentExclusiveSchedulerPair _schedulerPair; // used to control the degree of parallelism
        private readonly ICustomerDatabaseManager _customerDatabaseManager;
        private readonly ISessionScopeProvider _sessionScopeProvider;

        /// <param name="customerDatabaseManager">Is expected to be constructor-injected.</param>
        /// <param name="sessionScopeProvider">Is expected to be constructor-injected.</param>
        public EagerCachesInitializer(ICustomerDatabaseManager customerDatabaseManager, ISessionScopeProvider sessionScopeProvider)
        {
            _customerDatabaseManager = customerDatabaseManager;
            _sessionScopeProvider = sessionScopeProvider;

            // A missing or non-numeric setting makes TryParse leave the value at 0, which
            // CalculateDegreeOfParallelism treats as not configured.
            int.TryParse(ConfigurationManager.AppSettings["EagerCacheInitializationDegreeOfParallelism"], out var configuredDegreeOfParallelism);
            var degreeOfParallelism = CalculateDegreeOfParallelism(Environment.ProcessorCount, configuredDegreeOfParallelism);
            _schedulerPair = new ConcurrentExclusiveSchedulerPair(TaskScheduler.Default, degreeOfParallelism);
        }

        public void InitializeCaches()
        {
            _Log.InfoFormat("Going to populate eager caches (parallelism={0})...", _schedulerPair.ConcurrentScheduler.MaximumConcurrencyLevel);
            var loadTasks = PrepareLoadTasks();
            ExecuteLoadTasks(loadTasks);

            _Log.InfoFormat("Eager caches have been populated.");
        }

        /// <summary>
        /// A positive configured value is returned unchanged; zero or a negative value falls back
        /// to ten per processor, capped at 32, so 2 processors give 20 and 4 or more give 32.
        /// </summary>
        internal int CalculateDegreeOfParallelism(int processorCount, int valueFromAppSettings)
        {
            if (valueFromAppSettings > 0)
            {
                return valueFromAppSettings;
            }
            return Math.Min(processorCount * 10, 32);
        }

        internal IList<AbstractLoadTask> PrepareLoadTasks()
        {
            // Every load task carries this customer id, so all loads run against the same customer
            // database as this preparation step.
            int customerId = _customerDatabaseManager.CustomerIdInCallContext;

            // Build a common list of load tasks
            var loadTasks = new List<AbstractLoadTask>();

            using (var sessionScope = _sessionScopeProvider.CreateReadOnlySessionScope())
            {
                // The anonymous rows are materialized by ToList while the session scope is still
                // open, so the task list can be built after the query without touching the session
                // again.
                var projects = sessionScope.Session.Query<Project>()
                    .Select(p => new // getting IDs only should be safe regarding multi-session context
                    {
                        p.CustomerId, p.Id, ProjectTemplateId = p.ProjectTemplate.Id
                    }).ToList();

                // Consistency check
                if (projects.Any(p => p.CustomerId != customerId))
                {
                    // A single project with a different customer id aborts the whole
                    // initialization before any load task is created or run.
                    throw new DataAccessException($"Found project(s) for different customer in database of customer {customerId}");
                }

                // Distinct on the anonymous pair gives each template a single task; for example,
                // three projects on templates 5, 5 and 7 yield two template tasks but three
                // sub-template tasks.
                var projectTemplateLoadTasks = projects.Select(p => new {p.CustomerId, p.ProjectTemplateId})
                    .Distinct()
                    .Select(pt => new ProjectTemplateLoadTask(pt.CustomerId, pt.ProjectTemplateId)).ToList();
                loadTasks.AddRange(projectTemplateLoadTasks);

                var projectSubTemplatesLoadTasks = projects
                    .Select(p => new ProjectSubTemplatesLoadTask(p.CustomerId, p.Id)).ToList();
                loadTasks.AddRange(projectSubTemplatesLoadTasks);
            }

            // Added after the session scope is disposed, because this task only needs the customer
            // id and loads everything in its own session later.
            loadTasks.Add(new FieldValuesLoadTask(customerId));

            return loadTasks;
        }

        private void ExecuteLoadTasks(IList<AbstractLoadTask> tasks)
        {
            // Parallel.ForEach blocks until every task has finished, and the list order does not
            // set the run order; an exception from any task surfaces as an AggregateException
            // after the loop ends.
            Parallel.ForEach(tasks, new ParallelOptions {TaskScheduler = _schedulerPair.ConcurrentScheduler},
                task => { task.PerformLoad(); });
        }

        /// <summary>
        /// Holds the customer id that PerformLoad uses to select the database; subclasses supply
        /// only the load itself through PerformLoadInternal.
        /// </summary>
        internal abstract class AbstractLoadTask
        {
            protected readonly int _customerId;

            protected AbstractLoadTask(int customerId)
            {
                _customerId = customerId;
            }

            public int CustomerId
            {
                get { return _customerId; }
            }

            public void PerformLoad()
            {
                // We will eager-fetch in a read-only session scope with selected customer id as context
                MultiCustomerDatabaseIterator.ExecuteForGivenCustomerDatabase(_customerId, () =>
                {
                    // The session exists only for this one load and is disposed as soon as
                    // PerformLoadInternal returns.
                    using (var sessionScope = new ReadOnlySessionScope())
                    {
                        PerformLoadInternal(sessionScope.Session);
                    }
                });
            }

            protected abstract void PerformLoadInternal(ISession session);
        }

        internal sealed class FieldValuesLoadTask : AbstractLoadTask
        {
            public FieldValuesLoadTask(int customerId) : base(customerId)
            {
            }

            protected override void PerformLoadInternal(ISession session)
            {
                // Reloads the whole field value dictionary at once, so a single task covers every
                // field value of the customer.
                FieldValueCache.Instance.FillCompleteFieldValuesAndDictionary(session);
                int numberOfFVs = FieldValueCache.Instance.GetCount();
                // The customer id is read from the call context here, so the log shows the context
                // the load actually ran under.
                _Log.InfoFormat("{0}: overall count: {1} in customer context {2}", nameof(FieldValueCache), numberOfFVs, CustomerDatabaseManager.CustomerIdInCallContext);
            }
        }

        internal sealed class ProjectSubTemplatesLoadTask : AbstractLoadTask
        {
            private readonly int _projectId;

            public ProjectSubTemplatesLoadTask(int customerId, int projectId) : base(customerId)
            {
                _projectId = projectId;
            }

            public int ProjectId => _projectId;

            protected override void PerformLoadInternal(ISession session)
            {
                // The project id is the key the sub-templates cache uses.
                ProjectSubTemplatesEagerCache.Instance.PerformLoad(session, _projectId);
            }
        }

        internal sealed class ProjectTemplateLoadTask : AbstractLoadTask
        {
            private readonly int _projectTemplateId;

            public ProjectTemplateLoadTask(int _customerId, int _projectTemplateId) : base(_customerId)
            {
                // The constructor parameters share the field names, so this. is needed to assign
                // the field instead of the parameter.
                this._projectTemplateId = _projectTemplateId;
            }

            public int ProjectTemplateId => _projectTemplateId;

            protected override void PerformLoadInternal(ISession session)
            {
                ProjectTemplateEagerCache.Instance.PerformLoad(session, _projectTemplateId);
            }
        }
    }
}
