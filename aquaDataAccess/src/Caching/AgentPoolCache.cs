/*
 * Holds the agent server pools as a per-database singleton list, guarded by a lock on the list
 * itself. Reinitialize replaces the list from the data manager, ReinitializeAfterCommit defers
 * that replacement until the current transaction commits, and readers get a copy.
 */
using System.Collections.Generic;
using aqua.DataAccess.Util;
using aqua.Dto.ProcessEngine.AgentServer;
using Microsoft.Extensions.DependencyInjection;
using aqua.DI;
using aqua.Exceptions;
using log4net;
using NHibernate;
using NHibernate.Linq;

namespace aqua.DataAccess.Caching
{
    public class AgentPoolCache : IAgentPoolCache
    {
        private static ILog _Log = LogManager.GetLogger(typeof (AgentPoolCache));

        private readonly List<AgentServerPool> _Pools = new List<AgentServerPool>();

        private static DbSpecificSingleton<AgentPoolCache> _DbSpecificSingleton =
            new DbSpecificSingleton<AgentPoolCache>(() => new AgentPoolCache());

        public static AgentPoolCache Instance => _DbSpecificSingleton.Instance;

        public IList<AgentServerPool> GetAllAgentPools()
        {
            lock (this._Pools)
            {
                // A copy, so callers can enumerate it while a later Reinitialize clears and
                // refills the shared list.
                return new List<AgentServerPool>(this._Pools);
            }
        }

        public void ReinitializeAfterCommit()
        {
            var command = new AgentPoolCacheReinitializationAfterCommitCommand();
            var nHibernateHelper = ServiceLocator.ServiceProvider.GetRequiredService<INHibernateHelper>();
            nHibernateHelper.RegisterAfterCommitCommand(command);
        }

        public void Reinitialize()
        {
            lock (this._Pools)
            {
                // Loading inside the lock makes concurrent Reinitialize calls run one after
                // another.
                var pools = ServiceLocator.ServiceProvider.GetRequiredService<IProcessEngineDataManager>().GetAgentPools();
                foreach (var pool in pools)
                {
                    // Each pool's agent list is loaded now, while the session is open, so it can
                    // be read from the cache later without a session.
                    NHibernateUtil.Initialize(pool.AgentList);
                }
                this._Pools.Clear();
                this._Pools.AddRange(pools);
                _Log.Debug("Reinitialized agent pool cache");
            }
        }
    }
}
