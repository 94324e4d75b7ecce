/*
 * An after-commit command that asks the project-tree cache to resync everything for one customer
 * and project. Execute looks up the cache accessor and a session-scope provider through the
 * service locator and runs the resync inside a read-only session scope. Overrides treats two
 * commands for the same customer and project as duplicates, so a handler keeps only the latest
 * one.
 */
using aqua.DataAccess.Caching;
using aqua.DI;
using Microsoft.Extensions.DependencyInjection;

namespace aqua.DataAccess.NHibernateSupport.CommitCommands
{
    /// <summary>
    ///     Performs full resync of cached project trees after being registered for a given session.
    /// </summary>
    public class FullResyncCachedProjectTreeAfterCommitCommand : IAfterCommitCommand
    {
        #region Fields

        private const int

            // each resync takes time - it has to be performed only once per commit (if needed)
            _priority = 80;

        private readonly int _customerId;
        private readonly int _projectId;

        #endregion Fields

        public FullResyncCachedProjectTreeAfterCommitCommand(
            int customerId,
            int projectId)
        {
            _customerId = customerId;
            _projectId = projectId;
        }

        #region Properties

        public int CustomerId => _customerId;

        public int Priority => _priority;

        public int ProjectId => _projectId;

        #endregion Properties

        #region Methods

        public void Execute()
        {
            IDataAccessCachesAccessor cachesAccessor = ServiceLocator
                                                       .ServiceProvider
                                                       .GetRequiredService<IDataAccessCachesAccessor>();
            // The resync runs while this read-only scope is open, and the scope is disposed as
            // soon as AcceptFullResync returns.
            using (var ss = ServiceLocator.ServiceProvider.GetRequiredService<ISessionScopeProvider>().CreateReadOnlySessionScope())
            {
                cachesAccessor.ProjectTrees.AcceptFullResync(_customerId, _projectId);
            }
        }

        /// <summary>
        /// The handlers call this for their debug log lines.
        /// </summary>
        public virtual string Dump() => $"{nameof(FullResyncCachedProjectTreeAfterCommitCommand)} customerId={_customerId}; projectId={_projectId}";

        #endregion Methods

        /// <summary>
        /// Only other instances of this type can be overridden; any other command type, or null,
        /// gives false. Example: a command for customer 1 and project 5 overrides another for (1,
        /// 5), but not one for (1, 6).
        /// </summary>
        public virtual bool Overrides(IAfterTransactionCommand other)
        {
            var cmd = other as FullResyncCachedProjectTreeAfterCommitCommand;
            if (cmd == null) return false;

            return cmd._customerId == _customerId &&
                   cmd._projectId == _projectId;
        }
    }
}
