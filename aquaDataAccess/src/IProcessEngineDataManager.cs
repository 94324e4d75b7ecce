/*
 * Declares lookups and saving of process engine agents by agent code, pool listing, and a query
 * over queued messages for a set of agents.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using aqua.Dto.ProcessEngine;
using aqua.Dto.ProcessEngine.AgentServer;
using aqua.Dto.ProcessEngine.Database;
using aqua.Dto.ProcessEngine.Queue;
using log4net;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Transform;
using aqua.DataAccess.Caching;
using aqua.DataAccess.Util;
using aqua.Dto.TestCases;

namespace aqua.DataAccess
{
    /// <summary>
    /// Agents and agent pools, implemented by ProcessEngineDataManager.
    /// </summary>
    public interface IProcessEngineDataManager
    {
        bool DoesAgentCodeExist(string agentCode);
        /// <summary>
        /// Returns a list for one code, while DoesAgentCodeExist gives only a yes/no answer.
        /// </summary>
        IList<AgentServerBase> GetAgentServersByCode(string _agentCode);
        /// <summary>
        /// The message kind is a System.Type paired with a ProcessEngineQueueStatus. The result is
        /// a set, so each agent code appears at most once.
        /// </summary>
        ISet<string> FindAgentsHavingMessage(IList<string> agentCodes, Type messageType, ProcessEngineQueueStatus messageStatus);
        IList<AgentServerPool> GetAgentPools();
        void SaveAgentServer(AgentServerBase agentToSave);
    }
}
