/*
 * Declares the read side of the agent pool cache and two ways to reload it: Reinitialize, and
 * ReinitializeAfterCommit, which by its name ties the reload to a commit.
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
    /// <summary>
    /// Agent pools of the current customer database.
    /// </summary>
    public interface IAgentPoolCache
    {
        IList<AgentServerPool> GetAllAgentPools();
        void ReinitializeAfterCommit();
        void Reinitialize();
    }
}
