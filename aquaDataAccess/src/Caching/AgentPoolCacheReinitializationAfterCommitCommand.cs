/*
 * After-commit command that rebuilds the agent pool cache inside its own read-only session scope,
 * which is disposed when Reinitialize returns.
 */
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess.NHibernateSupport.CommitCommands;
using aqua.DI;
using Microsoft.Extensions.DependencyInjection;

namespace aqua.DataAccess.Caching
{
    internal class AgentPoolCacheReinitializationAfterCommitCommand : IAfterCommitCommand
    {
        #region IAfterTransactionCommand

        private const int _priority = 0;

        public int Priority => _priority;

        public string Dump()
        {
            return "AgentPoolCacheReinitializationAfterCommitCommand";
        }

        public void Execute()
        {
            var caches = ServiceLocator.ServiceProvider.GetRequiredService<IDataAccessCachesAccessor>();
            using (ServiceLocator.ServiceProvider.GetRequiredService<ISessionScopeProvider>().CreateReadOnlySessionScope())
            {
                caches.AgentPools.Reinitialize();
            }
        }

        /// <summary>
        /// Returns true for any other instance of this type, whatever its state, since every
        /// instance performs the same rebuild.
        /// </summary>
        public bool Overrides(IAfterTransactionCommand other)
        {
            return other is AgentPoolCacheReinitializationAfterCommitCommand;
        }

        #endregion
    }
}
