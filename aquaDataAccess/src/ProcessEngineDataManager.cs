/*
 * Provides NHibernate data access for agent servers (single agents and pools), database
 * connections, the scripts and test cases that use those connections, running test step executions
 * and execution log messages. Most methods work on the session returned by the static
 * NHibernateHelper, while DoesAgentCodeExist and FindAgentsHavingMessage use the injected helper
 * instead. Agent lookups hand each loaded agent to AgentStatusManager so its online status is
 * filled before it is returned. Saving or deleting an existing agent asks AgentPoolCache to
 * rebuild after commit. Id lists go through InClauseHelper or SafeInClauseWrapper to build their
 * IN restrictions. No method here opens or commits a transaction; each relies on the caller's
 * current session.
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
    /// Offers data access to the process engine.
    /// </summary>
    public class ProcessEngineDataManager : IProcessEngineDataManager
    {
        /// <summary>
        /// Injected session source; only DoesAgentCodeExist and FindAgentsHavingMessage read from
        /// it, the rest go through the static NHibernateHelper.
        /// </summary>
        private readonly INHibernateHelper _nHibernateHelper;

        /// <summary>
        /// Shared logger, used for debug tracing in the connection-usage queries.
        /// </summary>
        private static ILog _Log = LogManager.GetLogger(typeof(ProcessEngineDataManager));

        public ProcessEngineDataManager(INHibernateHelper nHibernateHelper)
        {
            _nHibernateHelper = nHibernateHelper;
        }

        /// <summary>Fills the online status of the agent from the agent status manager.</summary>
        public static void FetchStatusForAgent(AgentServerBase _agent)
        {
            AgentStatusManager.Instance.FetchStatusForAgent(_agent);
        }

        /// <summary>
        /// Matches the name exactly within one project; UniqueResult yields null when nothing
        /// matches and throws when more than one row matches, and the result is passed to the
        /// status manager either way.
        /// </summary>
        public static AgentServerBase GetAgentServerByName(string agentName, int projectId)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            AgentServerBase result = session.CreateCriteria(typeof(AgentServerBase))
                .Add(Restrictions.Eq("Name", agentName))
                .Add(Restrictions.Eq("ProjectId", projectId))
                .UniqueResult<AgentServerBase>();
            AgentStatusManager.Instance.FetchStatusForAgent(result);
            return result;
        }

        public bool DoesAgentCodeExist(string agentCode)
        {
            // Checks codes across all projects, because no project filter is applied; the Any is
            // translated into an existence query rather than loading agents.
            return _nHibernateHelper.GetCurrentSession().Query<AgentServerBase>().Any(a => a.Code == agentCode);
        }

        public static bool ExistsAgentServerWithName(string agentName, int projectId)
        {
            // Compares case-insensitively by lowering both sides, so a stored "AGENT1" matches the
            // argument "Agent1", since both become "agent1"; a null agentName throws before any
            // query runs.
            var count = NHibernateHelper.GetCurrentSession().QueryOver<AgentServerBase>()
                                                            .Where(Restrictions.And(
                                                                Restrictions.Eq(
                                                                    Projections.SqlFunction("lower", NHibernateUtil.String,
                                                                                            Projections.Property<AgentServerBase>(a => a.Name)),
                                                                    agentName.ToLower()),
                                                                Restrictions.Eq(
                                                                    Projections.Property<AgentServerBase>(a => a.ProjectId),
                                                                    projectId)))
                                                            .RowCount();
            
            return count > 0;
        }

        /// <summary>
        /// Obtains the AgentServer with the specified id.
        /// </summary>
        public static aqua.Dto.ProcessEngine.AgentServer.AgentServerBase GetAgentServerById(int agentId)
        {
            // Get returns null when no agent has this id.
            AgentServerBase agentServerBase = NHibernateHelper.GetCurrentSession().Get<AgentServerBase>(agentId);
            AgentStatusManager.Instance.FetchStatusForAgent(agentServerBase);
            return agentServerBase;
        }

        /// <summary>
        /// Obtains every AgentServer having the specified code. This can be multiple servers, as the code is not the key,
        /// but the combination of code and project id. Also, the code for a pool is derived from the agents assigned to that
        /// pool.
        /// </summary>
        public IList<AgentServerBase> GetAgentServersByCode(string _agentCode)
        {
            // The code is matched exactly, with no project filter, so agents from several projects
            // can come back.
            IList<AgentServerBase> _Result = NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(AgentServerBase))
                .Add(Restrictions.Eq("Code", _agentCode))
                .List<AgentServerBase>();
            if (_Result != null)
            {
                foreach (AgentServerBase agentServer in _Result)
                {
                    AgentStatusManager.Instance.FetchStatusForAgent(agentServer);
                }
            }
            return _Result;
        }

        /// <summary>
        /// Returns the distinct receivers among agentCodes that have at least one outgoing queue
        /// entry with the given status whose ContentType starts with the type's full name; the code
        /// list is queried in chunks and the partial results are merged into one set.
        /// </summary>
        public ISet<string> FindAgentsHavingMessage(IList<string> agentCodes, Type messageType, ProcessEngineQueueStatus messageStatus)
        {
            var session = _nHibernateHelper.GetCurrentSession();

            return InClauseHelper.RetrieveWithInClause<string, string>(agentCodes, chunk =>
                session.QueryOver<ProcessEngineOutgoingQueue>()
                       .Where(a => a.ContentType.IsLike($"{messageType}%"))
                       .And(a => a.Status == messageStatus)
                       .And(a => a.Receiver.IsIn(chunk.ToArray()))
                       .Select(a => a.Receiver)
                       .List<string>())
                .ToHashSet();
        }

        /// <summary>
        /// Obtains a list of all AgentServers by the specified projects.
        /// </summary>
        public static IList<AgentServerBase> GetAgentServerList(int projectId)
        {
            // Single-project shortcut that delegates to the list overload.
            return GetAgentServerList(new[] {projectId});
        }

        public static IList<AgentServerBase> GetAgentServerList(IList<int> _projectIds)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            // Each chunk of project ids becomes its own IN query, and the chunk results are
            // combined before every agent's status is filled in.
            var result = InClauseHelper.RetrieveWithInClause(_projectIds,
                (IList<int> partialIds) => session.QueryOver<AgentServerBase>()
                                                  .AndRestrictionOn(asb => asb.ProjectId)
                                                  .IsIn(partialIds.ToArray())
                                                  .List<AgentServerBase>());
            foreach (aqua.Dto.ProcessEngine.AgentServer.AgentServerBase _Agent in result)
            {
                AgentStatusManager.Instance.FetchStatusForAgent(_Agent);
            }
            return result;
        }

        public IList<AgentServerPool> GetAgentPools()
        {
            // Loads every pool with no project filter and without fetching status.
            return NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(AgentServerPool)).List<AgentServerPool>();
        }

        /// <summary>
        /// Persists the given AgentServer.
        /// </summary>
        public void SaveAgentServer(AgentServerBase agentToSave)
        {
            ISession session = NHibernateHelper.GetCurrentSession();

            // An id of 0 marks a transient agent. Any existing agent sharing its code that is a
            // pool means the new agent would be a copy of that pool, so the save is rejected.
            if (agentToSave.Id == 0)
            {
                //If the server is transient we need to verify if we are copying a pool.
                IList<AgentServerBase> servers = GetAgentServersByCode(agentToSave.Code);

                if (servers != null && servers.Any(a => a is AgentServerPool))
                {
                    throw new ArgumentException("Copy operation is not supported for pools.");
                }

                session.SaveOrUpdate(agentToSave);
            }
            else
            {
                // The `as` cast yields null both for pools and for an id with no row, and both
                // cases take the plain merge path below.
                SingleAgentServer server = session.Get<AgentServerBase>(agentToSave.Id) as SingleAgentServer;
                
                //Agent pools are still using merge
                if (server == null)
                {
                    // Pools are merged without the SupportedType handling used for single agents.
                    session.Merge(agentToSave);
                    AgentPoolCache.Instance.ReinitializeAfterCommit();
                    return;
                }
                
                //Keep the supportedtype for existing agents. We don't want it be set by something that is not the agent itself.
                ((SingleAgentServer) agentToSave).SupportedType = server.SupportedType;
                // Merge copies the detached state onto the session's persistent instance loaded
                // above; agentToSave itself stays detached.
                session.Merge(agentToSave);
                // The cache rebuild is deferred until commit so it reads the merged state rather
                // than the pre-transaction rows.
                AgentPoolCache.Instance.ReinitializeAfterCommit();
            }
        }

        /// <summary>
        /// Removes the specified AgentServer.
        /// </summary>
        public static void DeleteAgentServer(int _agentId)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            // Loading through GetAgentServerById also fetches status, which the delete does not
            // need but does trigger.
            AgentServerBase server = GetAgentServerById(_agentId);

            session.Delete(server);
            AgentPoolCache.Instance.ReinitializeAfterCommit();
        }

        public static IList<AgentServerBase> GetAgentsOutsideOfProject(List<int> _agentIds, int _projectId)
        {
            var criteria = NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(AgentServerBase))
                .Add(Restrictions.Not(Restrictions.Eq("ProjectId", _projectId)));

            // When the wrapper returns null, no id filter is added, and the query then returns
            // every agent outside the project.
            var safeInClauseRestriction = SafeInClauseWrapper.PrepareSafeInCluase("Id", _agentIds);

            if (safeInClauseRestriction != null)
            {
                criteria.Add(safeInClauseRestriction);
            }
            
            return criteria.List<AgentServerBase>();
        }

        public static IList<DatabaseConnection> GetConnectionsForProject(int _projectId, bool _inRecycleBin)
        {
            return NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(DatabaseConnection))
                .Add(Restrictions.Eq("ProjectId", _projectId))
                .Add(Restrictions.Eq("InRecycleBin", _inRecycleBin))
                .List<DatabaseConnection>();
        }

        public static IList<DatabaseConnection> GetConnectionsOutsideOfProject(List<int> _connectionIds, int _projectId)
        {
            // Unlike GetAgentsOutsideOfProject, the in-clause restriction is added without a null
            // check.
            return NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(DatabaseConnection))
                .Add(Restrictions.Not(Restrictions.Eq("ProjectId", _projectId)))
                .Add(SafeInClauseWrapper.PrepareSafeInCluase("Id", _connectionIds))
                .List<DatabaseConnection>();
        }

        /// <summary>
        /// Retrieves all database scripts which are using specified database connections.
        /// </summary>
        public static IList<Script> GetDatabaseScriptsByUsedConnections(List<int> _connectionIds, bool _recycledBos)
        {
            // HQL theta-joins walk script to building block to database process element to
            // connection, and keep scripts whose element uses one of the ids and whose recycle-bin
            // flag equals _recycledBos.
            var sqlQuery = NHibernateHelper.GetCurrentSession().CreateQuery(@"
                    select script
                        from Script script, SimpleProcessBuildingBlock spbb, DatabaseProcessElement dbPE 
                        where script.InRecycleBin=:recycled
                          and script.ProcessBuildingBlock.Id = spbb.Id
                          and spbb.ProcessElement.Id = dbPE.Id
                          and dbPE.Connection.Id in (:connectionIds)")
                .SetParameterList("connectionIds", _connectionIds)
                .SetParameter("recycled", _recycledBos);
            _Log.DebugFormat("GetDatabaseScriptsByUsedConnections: going to execute SQL query: {0}", sqlQuery.ToString());
            var result = sqlQuery.List<Script>();
            _Log.DebugFormat("GetDatabaseScriptsByUsedConnections: sql query executed, number of results: {0}", result.Count);
            return result;
        }

        /// <summary>
        /// Retrieves test cases containing test steps which are using any of specified connections in its database processes.
        /// </summary>
        /// <param name="_connectionIds">connection ids to look for</param>
        /// <param name="_recycledBos">value of a flag "recycled" for filtering test cases. Steps/connections are not looked for in steps of recycled test cases</param>
        public static IList<TestCase> GetTestCasesByUsedConnections(List<int> _connectionIds, bool _recycledBos, out List<int> _stepIds)
        {
            // Works in two phases. It first projects (test case id, step id) pairs, then loads the
            // test cases by id. For example, test case 7 with matching steps 11 and 12 gives rows
            // (7,11) and (7,12), so testCaseIds is [7,7] and stepIds is [11,12]. The second query
            // returns test case 7 only once.
            var session = NHibernateHelper.GetCurrentSession();

            // Only steps with ScriptId 0 are considered, and the recycled flag filters test cases,
            // not steps.
            var queryString = @"
                    select testcase.Id,step.Id
                        from TestCase testcase, TestStep step, SimpleProcessBuildingBlock spbb, DatabaseProcessElement dbPE
                        where testcase.InRecycleBin=:recycled
                          and step in elements(testcase.TestSteps)
                          and step.ScriptId = 0
                          and step.ProcessBuildingBlock.Id = spbb.Id
                          and spbb.ProcessElement.Id = dbPE.Id ";

            // The wrapper supplies both the where fragment and the parameter values under the
            // "connectionIds" prefix. Its SetParameters must run on the query created from the
            // combined string, after the fragment has been appended.
            var sic = new SafeInClauseWrapper("dbPE.Connection.Id", _connectionIds, "connectionIds");
            queryString += " and " + sic.WhereClause;
            var sqlQuery = session.CreateQuery(queryString);
            sqlQuery.SetParameter("recycled", _recycledBos);
            sic.SetParameters(sqlQuery);

            _Log.DebugFormat("GetTestCasesByUsedConnections: going to execute SQL query: {0}", sqlQuery.ToString());
            var testCaseStepIds = sqlQuery.List();
            _Log.DebugFormat("GetTestCasesByUsedConnections: SQL query executed");
            
            List<int> testCaseIds = new List<int>(testCaseStepIds.Count);
            List<int> stepIds = new List<int>(testCaseStepIds.Count);
            // Each untyped row is an object[] of the two selected ids; the casts assume both ids
            // are mapped as int.
            foreach (object[] row in testCaseStepIds)
            {
                testCaseIds.Add((int) row[0]);
                stepIds.Add((int)row[1]);
            }
            // The out list is filled before the test cases load, so it keeps one entry per
            // matching step, duplicates of test cases included.
            _stepIds = stepIds;

            var testCaseCriteria = session.CreateCriteria(typeof(TestCase));
            testCaseCriteria.Add(SafeInClauseWrapper.PrepareSafeInCluase("Id", testCaseIds));

            _Log.DebugFormat("GetTestCasesByUsedConnections: going to load test cases (count: {0})", testCaseIds.Count);
            var result = testCaseCriteria.List<TestCase>();
            _Log.DebugFormat("GetTestCasesByUsedConnections: test cases loaded, returning result");
            return result;
        }

        public static IList<AttachedScriptFile> GetAttachedScriptFileForInfo(IList<AttachedScriptFileInfo> _infos)
        {
            var session = NHibernateHelper.GetCurrentSession();
            var result = new List<AttachedScriptFile>();
            // Performs one Get per info, so the result keeps the input order and count; an id with
            // no row contributes a null entry.
            foreach (AttachedScriptFileInfo info in _infos)
            {
                result.Add(session.Get<AttachedScriptFile>(info.Id));
            }

            return result;
        }

        /// <summary>
        /// Retrieves test step executions which are waiting for given database connection (only some types) to execute.
        /// </summary>
        /// <param name="_dbConnectionId">database connection id</param>
        public static IList<AutomatedTestStepExecution> GetAutomatedTestStepExecutionsByDatabaseConnection(int _dbConnectionId)
        {
            // Restricts to lazy executions, then joins through step, building block, process
            // element and connection. The "class" restrictions narrow the polymorphic joins to
            // SimpleProcessBuildingBlock and DatabaseProcessElement before the connection id is
            // compared.
            var criteria = NHibernateHelper.GetCurrentSession()
                .CreateCriteria<AutomatedTestStepExecution>("atse")
                .Add(Restrictions.Eq("LazyExecution", true))
                .CreateCriteria("TestStep", "ts")
                .CreateCriteria("ProcessBuildingBlock", "spbb")
                .Add(Restrictions.Eq("class", typeof(SimpleProcessBuildingBlock)))
                .CreateCriteria("ProcessElement", "pe")
                .Add(Restrictions.Eq("class", typeof(DatabaseProcessElement)))
                .CreateCriteria("Connection", "conn")
                .Add(Restrictions.Eq("conn.Id", _dbConnectionId))
                ;

            return criteria.List<AutomatedTestStepExecution>();
        }

        public static ExecutedStepInfoDb GetCurrentAutomatedTestStepExecutionsByAgent(IList<(string AgentName, int ProjectId)> _agentNamesWithProjectIds)
        {
            // These null aliases exist only so the lambdas below can name joins and projection
            // targets; they are never dereferenced at runtime.
            AutomatedTestStepExecution atseAlias = null;
            AutomatedTestJobExecution atjeAlias = null;
            aqua.Dto.TestScenarios.TestScenario tsAlias = null;
            ExecutedStepInfoDb stepInfo = null;

            var session = NHibernateHelper.GetCurrentSession();

            Disjunction disjunction = Restrictions.Disjunction();
            // Each (agent name, project) pair adds an OR branch requiring both to match. The C#
            // foreach gives every iteration its own anwpi, so each lambda captures its own pair.
            foreach ((string agentName, int projectId) anwpi in _agentNamesWithProjectIds)
            {
                disjunction.Add(Restrictions.Where(() => atseAlias.AgentsUsed == anwpi.agentName
                       && tsAlias.ProjectId == anwpi.projectId));
            }

            // Among running executions for the listed agents, ordering by id descending and taking
            // one picks the highest id. Its ids and status are projected into ExecutedStepInfoDb
            // via AliasToBean, and the method returns null when nothing is running.
            return session.QueryOver(() => atseAlias)
                          .JoinAlias(() => atseAlias.TestJobExecution, () => atjeAlias)
                          .JoinAlias(() => atjeAlias.TestScenario, () => tsAlias)
                          .Where(atse => atse.Status == AutomatedTestStepStatus.Running)
                          .Where(disjunction)
                          .OrderBy(atse => atse.Id).Desc
                          .SelectList(atse => atse
                                .Select(() => atjeAlias.TestCase.Id).WithAlias(() => stepInfo.TestCaseId)
                                .Select(() => atjeAlias.TestScenario.Id).WithAlias(() => stepInfo.TestScenarioId)
                                .Select(() => atseAlias.TestJobExecution.Id).WithAlias(() => stepInfo.TestJobExecutionId)
                                .Select(() => atseAlias.Id).WithAlias(() => stepInfo.TestStepExecutionId)
                                .Select(() => atseAlias.Status).WithAlias(() => stepInfo.TestStepExecutionStatus)
                                )
                          .TransformUsing(Transformers.AliasToBean<ExecutedStepInfoDb>())
                          .Take(1)
                          .List<ExecutedStepInfoDb>().SingleOrDefault();
        }

        public static ExecutionLogMessage AddExecutionLogMessage(ExecutionLogMessage _logMessage)
        {
            // Only new messages are accepted; a non-zero id means the entity already exists, so it
            // is rejected instead of being saved a second time.
            if (_logMessage.Id != 0)
            {
                throw new ArgumentException("ExecutionLogMessage must be transient");
            }
            
            // Save assigns the id on the passed instance, which is returned as is.
            NHibernateHelper.GetCurrentSession().Save(_logMessage);
            return _logMessage;
        }
    }
}
