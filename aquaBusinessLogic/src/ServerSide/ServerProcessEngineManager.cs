/*
 * Handles the server side of the process engine: finding which customer database owns an agent
 * code, saving agent servers with unique names, aborting process element executions, recording
 * execution attachments and data attributes, and saving database connections for a project. The
 * agent code lookup runs an action against every customer database and keeps the result in a
 * cache. Each abort first tries to take the execution off an agent queue and sends an abort
 * message only if that fails, then records an Error status. The static methods work in the current
 * NHibernate session from NHibernateHelper and call static data managers, so the caller must
 * already have a session open.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using log4net;
using NHibernate;
using NHibernate.Criterion;

using Microsoft.Extensions.DependencyInjection;

using aqua.Dto;
using aqua.Exceptions;
using aqua.Dto.ProcessEngine;
using aqua.Dto.ProcessEngine.AgentServer;
using aqua.Dto.ProcessEngine.Database;
using aqua.Dto.Attachments;
using aqua.Dto.TestScenarios;

using aqua.BusinessLogic.ProcessEngine;

using aqua.DI;
using aqua.DataAccess;
using aqua.DataAccess.Caching;
using aqua.DataAccess.Databases;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess.Util;

namespace aqua.BusinessLogic.ServerSide
{
    /// <summary>
    /// Instance members work only through the constructor-injected services. Static members reach
    /// their collaborators through static classes, AgentStatusManager.Instance or the
    /// ServiceLocator.
    /// </summary>
    public class ServerProcessEngineManager : IServerProcessEngineManager
    {
        /// <summary>
        /// Maps agent codes to customer IDs; FindCustomerIdByAgentCode also stores null here for a
        /// code that no customer database contains.
        /// </summary>
        private readonly IAgentCustomerIdCache _agentCustomerIdCache;
        private readonly ICustomerDatabaseManager _customerDatabaseManager;
        /// <summary>
        /// Runs a callback once for each customer database; FindCustomerIdByAgentCode reads the
        /// customer ID in call context inside that callback to learn which database holds the
        /// agent.
        /// </summary>
        private readonly IMultiCustomerDatabaseIterator _multiCustomerDatabaseIterator;
        private readonly IProcessEngineDataManager _processEngineDataManager;
        private readonly ISessionScopeProvider _sessionScopeProvider;

        public ServerProcessEngineManager(
            IAgentCustomerIdCache agentCustomerIdCache,
            ICustomerDatabaseManager customerDatabaseManager,
            IMultiCustomerDatabaseIterator multiCustomerDatabaseIterator,
            IProcessEngineDataManager processEngineDataManager,
            ISessionScopeProvider sessionScopeProvider)
        {
            _agentCustomerIdCache = agentCustomerIdCache;
            _customerDatabaseManager = customerDatabaseManager;
            _multiCustomerDatabaseIterator = multiCustomerDatabaseIterator;
            _processEngineDataManager = processEngineDataManager;
            _sessionScopeProvider = sessionScopeProvider;
        }

        #region Agents management

        /// <summary>
        /// Returns the customer ID whose database contains the agent code, or null if none does,
        /// answering from the cache when it can and otherwise scanning every customer database.
        /// </summary>
        public int? FindCustomerIdByAgentCode(string agentCode)
        {
            // Try the cache first
            if(_agentCustomerIdCache.TryGetCustomerIdByAgentCode(agentCode, out var customerId))
            {
                return customerId;
            }

            // On a cache miss the out value is discarded and reset, so the null-coalescing below
            // can tell whether a database has matched yet.
            customerId = null;
            // Set by the callback if any database lookup fails; it decides below whether a missing
            // result may be cached.
            var errorOccurred = false;

            // A local function, so that its writes to customerId and errorOccurred persist from
            // one database visit to the next.
            void Action()
            {
                try
                {
                    // Each visit to a database gets its own read-only session scope, which is
                    // disposed before the iterator moves to the next database.
                    using (_sessionScopeProvider.CreateReadOnlySessionScope())
                    {
                        if (_processEngineDataManager.DoesAgentCodeExist(agentCode))
                        {
                            // Cache the current customer ID, as it apparently has an agent in
                            // its database with the given code. This means we should prefer the
                            // current customer ID over others, were we to find another.
                            customerId = customerId ?? _customerDatabaseManager.CustomerIdInCallContext;
                        }
                    }
                }
                catch (HibernateException e)
                {
                    // The exception is swallowed so that one failing database does not stop the
                    // scan of the rest; the flag records that the result may be incomplete.
                    _Log.Warn("Ignoring exception while looking up the customer ID for an agent", e);
                    errorOccurred = true;
                }
            }

            _multiCustomerDatabaseIterator.ExecuteForAllCustomerDatabases(Action);

            // Add the new entry to the cache only if:
            // - The customer ID was non-null (meaning we found the agent), or
            // - No errors occurred during the lookup (meaning that we found the agent, but the customer ID was null)
            var shouldCacheResult = customerId.HasValue || !errorOccurred;

            // Example: the code is in no database and every lookup succeeded, so null is cached;
            // if one database threw and nothing was found, nothing is cached and the next call
            // scans again.
            if(shouldCacheResult)
            {
                _agentCustomerIdCache.AddAgentCode(agentCode, customerId);
            }

            return customerId;
        }

        /// <summary>
        /// Gives the agent an access code if it has none, rejects a name already used by another
        /// agent server of the same project, then saves through the injected data manager.
        /// </summary>
        public void SaveServerAgent(AgentServerBase _agentToSave, List<int> _agentIdsToDelete)
        {
            // to ensure uniqueness in AgentServers table
            ISession session = NHibernateHelper.GetCurrentSession();
            if (_agentToSave.Code == null)
            {
                _agentToSave.GenerateAccessCode();
            }

            // The list comes from the static ProcessEngineDataManager and covers every agent
            // server in the agent's project.
            foreach (AgentServerBase agentServer in ProcessEngineDataManager.GetAgentServerList(_agentToSave.ProjectId))
            {
                // Skipping agents listed for deletion lets a save reuse the name of an agent that
                // is being removed in the same operation.
                if (agentServer.Id != _agentToSave.Id && !_agentIdsToDelete.Contains(agentServer.Id))
                {
                    // The first test also matches when both names are null, so two unnamed agents
                    // clash; the second ignores case, so "Build01" clashes with an existing
                    // "BUILD01".
                    if (
                        agentServer.Name == _agentToSave.Name ||
                        (agentServer.Name != null && _agentToSave.Name != null && agentServer.Name.ToUpper() == _agentToSave.Name.ToUpper()))
                    {
                        throw new ObjectNameNotUniqueException("Agent server with such name already exists for given project!");
                    }
                }
            }

            _processEngineDataManager.SaveAgentServer(_agentToSave);
        }

        #endregion

        #region Deprecated ProcessElement methods

        /// <summary>
        /// For each agent the execution was given to, removes the execution from that agent's
        /// queue, or enqueues an Abort request if it was no longer there. With no agents used, it
        /// only removes the execution from the queue of the job's agent pool.
        /// </summary>
        public static void SendAbortRequest(ProcessElementExecution _pee)
        {
            if (_pee.AgentsUsed != null && _pee.AgentsUsed.Count > 0)
            {
                foreach (var eau in _pee.AgentsUsed)
                {
                    SingleAgentServer agentServer = ProcessEngineDataManager.GetAgentServerByName(eau.AgentUsed, _pee.TestJobExecution.ProjectId) as SingleAgentServer;
                    // A name that resolves to a pool or to nothing gives null through the cast,
                    // and that agent is logged and skipped.
                    if(agentServer == null)
                    {
                        _Log.Warn("Cannot send abort request, because can't find agent/pool " + eau.AgentUsed + " for ProcessElementExecution Id=" + _pee.Id.ToString());
                        continue;
                    }

                    // first, try to delete element from the queue:
                    bool isJobRemovedFromQueue = ProcessEngineQueueDataManager.DeleteProcessElementExecutionForAgent(agentServer.Code, _pee.Id);

                    // if element was possibly already being processed, send an abort request:
                    if (!isJobRemovedFromQueue)
                    {
                        ExecutionRequest er = new ExecutionRequest();
                        er.ProcessElementExecutionId = _pee.Id;
                        er.Type = ExecutionRequestType.Abort;

                        ProcessEngineQueueDataManager.EnqueueMessageToAgent(agentServer.Code, er);
                    }
                }
            }
            else
            {
                AgentServerPool agentPool = ProcessEngineDataManager.GetAgentServerByName(_pee.TestJobExecution.AgentToUse, _pee.TestJobExecution.ProjectId) as AgentServerPool;
                // If AgentToUse is not a pool, no queue is touched.
                if (agentPool != null)
                {
                    ProcessEngineQueueDataManager.DeleteProcessElementExecutionForAgent(agentPool.Code, _pee.Id);
                }
            }
        }

        /// <summary>
        /// Sends the abort, then records it: a service log message, an Error status update on the
        /// execution, a status entry for each agent used, and finally tells the building block
        /// runner that the element has finished.
        /// </summary>
        public static void AbortProcessElementExecution(ProcessElementExecution _pee)
        {
            SendAbortRequest(_pee);

            ISession session = NHibernateHelper.GetCurrentSession();

            // save in db
            ExecutionLogMessage eLog = new ExecutionLogMessage(DateTime.Now, ExecutionLogMessageType.Service);
            eLog.ProcessElementExecutionId = _pee.Id;
            eLog.Message = "User aborted execution";
            session.Save(eLog);

            // save in db
            ProcessElementStatusUpdate logUpdate = new ProcessElementStatusUpdate();
            // Stamped with the customer whose database is in the current call context.
            logUpdate.CustomerId = CustomerDatabaseManager.CustomerIdInCallContext;
            logUpdate.ProcessElementExecutionId = _pee.Id;
            logUpdate.ExecutionStatus = ProcessElementExecutionStatus.Error;

            _pee.AddStatusUpdate(logUpdate);

            if (_pee.AgentsUsed != null && _pee.AgentsUsed.Count > 0)
            {
                foreach (var eau in _pee.AgentsUsed)
                {
                    AgentStatusManager.Instance.RegisterAgentStatusByProcessElementStatusUpdate(logUpdate, eau.AgentCode, DateTime.Now);
                }
            }

            // The cast throws InvalidCastException if the factory returns a runner that is not an
            // IProcessBuildingBlockRunner.
            IProcessBuildingBlockRunner processRunner = (IProcessBuildingBlockRunner)new ProcessElementRunnerFactory().CreateRunner(_pee.ProcessingElement.ParentBuildingBlock);
            processRunner.Finished(_pee.ProcessingElement, _pee.TestStepExecution);
        }

        #endregion

        #region Execution methods

        public static void AddExecutionAttachment(int _processElementExecutionId, HostedFile _hostedFile)
        {
            // load process element execution; for this, we need to turn lazy loading off temporarily
            ProcessElementExecution pee = TestScenarioDataManager.GetProcessElementExecution(_processElementExecutionId,false, true); // NO LAZY LOADING HERE

            int tjeId = pee.TestJobExecution.Id;

            // now go and load the TJE.  The PEE was only eager, but we need lazy behavior here.
            // so we evict out that TJE we got in oder to reload it with lazy loading this time
            ISession session = NHibernateHelper.GetCurrentSession();
            session.Evict(pee.TestJobExecution);
            TestJobExecution tje = TestScenarioDataManager.GetTestJobExecutionById(tjeId, false, false);

            // The file is added to the job execution loaded lazily, not to the evicted eager
            // instance.
            tje.AttachedFiles.Add(_hostedFile);
            tje.HasAttachment = true;

            // save attachment content to file system
            IServerAttachmentManager attachmentMan = ServiceLocator.ServiceProvider.GetRequiredService<IServerAttachmentManager>();
            // File contents are written to the file system before the job execution is marked
            // modified.
            attachmentMan.SaveHostedFiles(tje);

            // save tje, including the db attachment
            TestScenarioDataManager.TestJobExecutionModified(tje);
            TestCaseDataManager.UpdateLastExecutionFields(tje);
        }
        /// <summary>
        /// Inserts or updates data attributes of an execution by AttrName; with fullSet, all stored
        /// attributes of that execution are deleted first. Example: stored A=1, B=2 and sent B=3,
        /// C=4: without fullSet A stays, B becomes 3 and C is inserted; with fullSet, A and B are
        /// deleted and new rows for B and C are inserted.
        /// </summary>
        public static void AddExecutionDataAttributesAsAgent(int _processElementExecutionId, ExecutionDataAttribute[] _attributes, bool fullSet)
        {

            ProcessElementExecution pee = TestScenarioDataManager.GetProcessElementExecution(_processElementExecutionId, false, true);

            TestJobExecution tje = TestScenarioDataManager.GetTestJobExecutionById(pee.TestJobExecution.Id, false, false);
            ISession session = NHibernateHelper.GetCurrentSession();
            IList<ExecutionDataAttribute> attributes = session.CreateCriteria(typeof(ExecutionDataAttribute))
                .Add(Restrictions.Eq("ProcessElementExecutionId", _processElementExecutionId)).List<ExecutionDataAttribute>();

            if (fullSet)
            {
                foreach (ExecutionDataAttribute eda in attributes)
                {
                    session.Delete(eda);
                }
                // With the list emptied, the dictionary below is empty, so every sent attribute is
                // inserted as a new row.
                attributes.Clear();   // Sync session representation.
            }

            // make dict:

            Dictionary<string, ExecutionDataAttribute> attrDict = attributes.ToDictionary(attr => attr.AttrName, attr => attr);

            // save attributes:
            foreach (ExecutionDataAttribute eda in _attributes)
            {
                if (attrDict.ContainsKey(eda.AttrName))
                {
                        // The stored entity belongs to the session, so NHibernate dirty checking
                        // writes these changes without an explicit Save.
                        ExecutionDataAttribute eda2 = attrDict[eda.AttrName];
                        eda2.AttrType = eda.AttrType;
                        eda2.AttrValue = eda.AttrValue;
                        eda2.DateModified = DateTime.Now;
                }
                else
                {
                    // The sent Id is cleared and the link IDs are taken from the loaded execution,
                    // so the new row is tied to _processElementExecutionId and not to IDs in the
                    // request.
                    eda.Id = 0;
                    eda.ProcessElementExecutionId = pee.Id;
                    eda.TestStepExecutionId = pee.TestStepExecution.Id;
                    eda.TestJobExecutionId = pee.TestJobExecution.Id;
                    eda.DateModified = DateTime.Now;
                    session.Save(eda);
                }
            }
            TestScenarioDataManager.TestJobExecutionModified(tje);
            TestCaseDataManager.UpdateLastExecutionFields(tje);
        }

        /// <summary>
        /// Returns every data attribute of the job execution that owns the given process element
        /// execution, not just that element's own, ordered by DateModified with the oldest first.
        /// </summary>
        public static IList<ExecutionDataAttribute> GetExecutionDataAttributesByInTJEByPEE(int _processElementExecutionId)
        {
            ProcessElementExecution pee = TestScenarioDataManager.GetProcessElementExecution(_processElementExecutionId, false, false);

            ISession session = NHibernateHelper.GetCurrentSession();

            // gather attributes:
            return session.CreateCriteria(typeof(ExecutionDataAttribute))
                .Add(Restrictions.Eq("TestJobExecutionId", pee.TestJobExecution.Id)).AddOrder(Order.Asc("DateModified")).List<ExecutionDataAttribute>();
        }

        /// <summary>
        /// Same query as above, keyed directly by the job execution ID.
        /// </summary>
        public static IList<ExecutionDataAttribute> GetExecutionDataAttributesByInTJE(int _testJobExecutionId)
        {
            ISession session = NHibernateHelper.GetCurrentSession();

            // gather attributes:
            return session.CreateCriteria(typeof(ExecutionDataAttribute))
                .Add(Restrictions.Eq("TestJobExecutionId", _testJobExecutionId)).AddOrder(Order.Asc("DateModified")).List<ExecutionDataAttribute>();
        }

        #endregion 

        /// <summary>
        /// Get information about the execution, that allows to construct a simple URL to the execution data
        /// </summary>
        public static ExecutionInfo GetExecutionInfoByPPE(int _processElementExecutionId)
        {
            ProcessElementExecution pee = TestScenarioDataManager.GetProcessElementExecution(_processElementExecutionId, false, false);

            // TestCase is dereferenced without a null check, while the scenario and scenario
            // execution may be null and then yield null IDs.
            AutomatedTestJobExecution tje = pee.TestJobExecution;
            

            ExecutionInfo ei = new ExecutionInfo()
            {
                ProjectId = pee.TestJobExecution.ProjectId,
                TestCaseId = tje.TestCase.Id,
                TestScenarioId = tje.TestScenario?.Id,
                TestExecutionId = tje.Id,
                TestScenarioExecutionId = tje.TestScenarioExecution?.Id
            };

            return ei;
        }

        /// <summary>
        /// Saves a database connection for a project. A new connection (Id 0) is assigned to
        /// _projectId; an existing one must belong to _projectId both in the object sent and in the
        /// stored row, or a PermissionException is thrown.
        /// </summary>
        public static void SaveConnectionInProject(int _projectId,  DatabaseConnection _connection)

        {
            ISession session = NHibernateHelper.GetCurrentSession();

            // first do a check about The Customer ID to see against "Existing Database Change" and "Meta-Change"
            if (_connection.Id == 0)
            {
                // in this case we have a NEW connection--> force project id to _projectId
                _connection.ProjectId = _projectId;
            }
            else
            {
                // return project security check 
                if (_connection.ProjectId != _projectId) {
                    throw new PermissionException(string.Format("Project-ID mistmatch in connection {0} (ID:{1}), was {2}, expected {3}.", _connection.Name, _connection.Id, _connection.ProjectId, _projectId));
                }
                // The stored row is checked as well, because the object's ProjectId comes from the
                // caller. Example: connection 5 stored under project 2, sent with ProjectId 3
                // while saving in project 3, passes the first check but fails here.
                DatabaseConnection dbConnection = session.Get<DatabaseConnection>(_connection.Id);
                if (dbConnection.ProjectId != _projectId)
                {
                    throw new PermissionException(string.Format("Can not access connection across projects. connection {0} (id={1}) belongs to project {2} but is accessed in context of project {3}.", dbConnection.Name, dbConnection.Id, dbConnection.ProjectId, _projectId));
                }
            }
            // .. now save it
            session.Merge(_connection);
        }



        /// <summary>
        /// Shared by the instance and static methods.
        /// </summary>
        private static ILog  _Log = LogManager.GetLogger(typeof(ServerProcessEngineManager));
    } // class
}
