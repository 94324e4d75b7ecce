/*
 * Dispatches queued load-test executions to agents of pools that support load tests. A read-only
 * scope first narrows the candidate pools to those with a queued LoadTestProcessElementExecution
 * message. Each remaining pool then gets its own read-write scope, where one message is taken,
 * split across the pool's best agents and routed to each of them. That scope is committed only if
 * the dispatch succeeded. The run returns false once any message was dispatched and true when none
 * was.
 */
using System;
using System.Linq;
using aqua.BusinessLogic.ProcessEngine;
using aqua.DataAccess;
using aqua.DataAccess.Caching;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess.Util;
using aqua.Dto;
using aqua.Dto.ProcessEngine;
using aqua.Dto.ProcessEngine.AgentServer;
using aqua.Dto.ProcessEngine.LoadTest;
using aqua.Dto.ProcessEngine.Queue;
using Microsoft.Extensions.Logging;
using NHibernate;
using Quartz;

namespace aqua.BusinessLogic.Jobs
{
	internal class JMeterAgentPoolJob : CustomerJobBase
	{
		/// <summary>
		/// Aggregation period given to a message that carries none of its own.
		/// </summary>
		private const int _defaultAggregationPeriod = 30;

		private readonly IAgentMessageRouter _agentMessageRouter;
		private readonly IAgentStatusManager _agentStatusManager;
		private readonly IDataAccessCachesAccessor _cachesAccessor;
		private readonly ISessionScopeProvider _sessionScopeProvider;
		private readonly IProcessEngineDataManager _processEngineDataManager;
		private readonly IProcessEngineQueueDataManager _processEngineQueueDataManager;
		private readonly ILogger<JMeterAgentPoolJob> _logger;

		public JMeterAgentPoolJob(IAgentMessageRouter agentMessageRouter, IAgentStatusManager agentStatusManager, 
			IDataAccessCachesAccessor cachesAccessor, IProcessEngineDataManager processEngineDataManager,
			IProcessEngineQueueDataManager processEngineQueueDataManager, ISessionScopeProvider sessionScopeProvider, IMultiCustomerDatabaseIterator databaseIterator, ILogger<JMeterAgentPoolJob> logger)
			: base(databaseIterator, logger)
		{
			_agentMessageRouter = agentMessageRouter;
			_agentStatusManager = agentStatusManager;
			_cachesAccessor = cachesAccessor;
			_processEngineDataManager = processEngineDataManager;
			_processEngineQueueDataManager = processEngineQueueDataManager;
			_sessionScopeProvider = sessionScopeProvider;
			_logger = logger;
		}

		protected override bool ExecuteInternal(int customerId, IJobExecutionContext context)
		{
			var messageProcessed = false;
			// Keeps only pools whose supported job types include load tests.
			var agentPoolsForJMeter = _cachesAccessor.AgentPools.GetAllAgentPools()
				.Where(p => p.GetSupportedTypes().Contains(AquaAgentJobTypes.LoadTest))
				.ToList();
			using (_sessionScopeProvider.CreateReadOnlySessionScope())
			{
				// Asks which of those pool codes have a queued message of this execution type, so
				// later work skips pools with nothing waiting.
				var poolCodesWithMessages = _processEngineDataManager.FindAgentsHavingMessage(
					agentPoolsForJMeter.Select(p => p.Code).ToList(),
					typeof (LoadTestProcessElementExecution),
					ProcessEngineQueueStatus.Queued);

				agentPoolsForJMeter = agentPoolsForJMeter.Where(p => poolCodesWithMessages.Contains(p.Code)).ToList();
			}

		    foreach (var pool in agentPoolsForJMeter)
		    {
		        // Each pool has a separate scope, so a failed dispatch for one pool does not stop
		        // another pool's dispatch from being committed.
		        using (var scope = _sessionScopeProvider.CreateReadWriteSessionScope())
		        {
		            var message =
		                _processEngineQueueDataManager.GetAndDeleteMessageForAgent(pool.Code,
		                    typeof (LoadTestProcessElementExecution));
		            // Nothing is waiting for this pool any more, so it is skipped.
		            if (message == null)
		                continue;

		            var testExecution = message.ContentAsObject as LoadTestProcessElementExecution;

		            // When dispatch fails, Commit is skipped and the work done in this scope,
		            // including the message removal, is not committed.
		            if (ProcessLoadTestProcessElementExecution(scope.Session, testExecution, pool))
		            {
		                messageProcessed = true;
		                scope.Commit();
		            }
		        }
		    }

		    // Inverted so that any dispatch yields false and a run with nothing dispatched yields
		    // true.
		    return !messageProcessed;
		}

		private bool ProcessLoadTestProcessElementExecution(ISession session, LoadTestProcessElementExecution message,
			AgentServerPool pool)
		{
			// Refreshes the pool's agent statuses before agents are chosen, so the choice uses
			// current state.
			_agentStatusManager.FetchStatusForAgent(pool);

			var requiredTypes = message.ProcessingElement.GetRequiredTypes();
			var agents = pool.GetBestAgentsExecutingTypes(requiredTypes);
			// A null result means the pool has no agents suitable for the required types. The
			// caller then leaves its scope uncommitted.
			if (agents == null)
				return false;

			_logger.LogInformation("Dispatching synchronized test for ProcessElementExecution {ProjectElementExecutionId}", message.Id);

			// Loads the persistent execution for the same Id, so the start time and the agents
			// used are recorded on the session-tracked entity, while the message copy carries the
			// data to the agents.
			var element = session.Get<LoadTestProcessElementExecution>(message.Id);
			// The same timestamp is assigned to the message and to the entity.
			message.TestStartTime = element.TestStartTime = DateTime.Now;

			if (!message.AggregationPeriod.HasValue)
				message.AggregationPeriod = _defaultAggregationPeriod;

			// Splits the data into one part per agent, and the counter pairs part i with the i-th
			// agent. For example, three agents receive parts 0, 1 and 2.
			var messages = message.SplitData(agents.Count);
			var count = 0;
			foreach (var agent in agents)
			{
				element.AgentsUsed.Add(new ExecutionAgentUsed(agent));
				_agentMessageRouter.RouteMessageDirectly(messages[count], element, agent);
				count++;
			}

		    session.SaveOrUpdate(element);

			return true;
		}
	}
}
