/*
 * Keeps cached agent data in step after a transaction commits that changed an agent, identified by
 * its code. Execute always drops the code from the agent-to-customer-id cache. It then checks
 * within a read-only session whether the agent still exists, and if it does not, frees its license
 * slot for the customer in the current call context. Overrides lets a queued command for the same
 * agent code replace an earlier one.
 */
using aqua.DataAccess;
using aqua.DataAccess.Databases;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess.NHibernateSupport.CommitCommands;
using aqua.DI;
using Microsoft.Extensions.DependencyInjection;

#pragma warning disable VSTHRD100 // We cannot make this method async as it is called from a NHibernate event handler

namespace aqua.BusinessLogic.ServerSide
{
    class ServerAgentChangedAfterCommitCommand : IAfterCommitCommand
    {
        private const int _priority = 0;
        private readonly string _agentCode;


        public ServerAgentChangedAfterCommitCommand(string agentCode)
        {
            _agentCode = agentCode;
        }

        public string AgentCode => _agentCode;

        public int Priority => _priority;

        public string Dump() => $"ServerAgentChangedAfterCommitCommand agentCode={_agentCode}";

        public void Execute()
        {
            var sessionScopeProvider = ServiceLocator.ServiceProvider.GetRequiredService<ISessionScopeProvider>();
            var processEngineDataManager = ServiceLocator.ServiceProvider.GetRequiredService<IProcessEngineDataManager>();
            // The eviction runs before, and regardless of, the existence check, so a lookup after
            // the commit rebuilds the entry from the database.
            ServiceLocator.ServiceProvider.GetRequiredService<DataAccess.Caching.IAgentCustomerIdCache>().RemoveAgentCode(_agentCode);
            // The existence query needs an open session, which this read-only scope supplies for
            // just that one query.
            using (sessionScopeProvider.CreateReadOnlySessionScope())
            {
                bool agentCodeExists = processEngineDataManager.DoesAgentCodeExist(_agentCode);
                if (!agentCodeExists)
                {
                    var databaseManager = ServiceLocator.ServiceProvider.GetRequiredService<ICustomerDatabaseManager>();
                    // The license assignment is removed only when the agent is gone, so a renamed
                    // or updated agent that still exists keeps its slot.
                    ServiceLocator.ServiceProvider.GetRequiredService<IServerAgentLicenseAssignmentCache>().RemoveAgent(databaseManager.CustomerIdInCallContext, _agentCode);
                }
            }
        }

        public bool Overrides(IAfterTransactionCommand other)
        {
            // Commands of any other type are never replaced; two commands for one agent code
            // override each other.
            if (other is ServerAgentChangedAfterCommitCommand otherCommand == false)
            {
                return false;
            }

            return _agentCode == otherCommand._agentCode;
        }
    }
}
