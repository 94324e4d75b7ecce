/*
 * Declares one queue operation that works on outgoing process engine messages for an agent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using aqua.DataAccess.Caching;
using aqua.Dto.ProcessEngine;
using aqua.Dto.ProcessEngine.AgentServer;
using aqua.Dto.ProcessEngine.LoadTest;
using aqua.Dto.ProcessEngine.Queue;
using log4net;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Transform;

namespace aqua.DataAccess
{
    /// <summary>
    /// Process engine message queues, implemented by ProcessEngineQueueDataManager.
    /// </summary>
    public interface IProcessEngineQueueDataManager
    {
        /// <summary>
        /// Takes an agent code and a System.Type for the message kind, and returns a single
        /// ProcessEngineOutgoingQueue entry, not a list.
        /// </summary>
        ProcessEngineOutgoingQueue GetAndDeleteMessageForAgent(string _agentCode, Type _type);
    }
}
