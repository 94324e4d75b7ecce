/*
 * Serves remote calls about process engine agents, database connections, agent message queues,
 * execution data attributes and execution logs. Most user-facing methods first get a permission
 * result from ServerRightsManager and throw PermissionException unless it is Allowed. Agent-facing
 * methods instead require the current session to be a SessionInfoAgent, usually one whose agent
 * code matches the sender, and run inside the database of that session's customer. Work then runs
 * in a ReadOnlySessionScope, or in a ReadWriteSessionScope whose changes are committed only when
 * Commit is reached. Saving or deleting agents registers after-commit commands and cache
 * reinitialisation, so other components see agent changes only after the transaction commits.
 */
using aqua.BusinessLogic.ServerSide;
using aqua.BusinessLogic.ServerSide.Util;
using aqua.DI;
using aqua.Dto;
using aqua.Dto.Attachments;
using aqua.Dto.Log;
using aqua.Dto.ProcessEngine;
using aqua.Dto.ProcessEngine.AgentServer;
using aqua.Dto.ProcessEngine.Database;
using aqua.Dto.ProcessEngine.DataBase;
using aqua.Dto.ProcessEngine.Queue;
using aqua.Dto.RightsManagement;
using aqua.Dto.TestCases;
using aqua.Exceptions;
using aqua.Interfaces;
using aqua.Remoting;
using log4net;
using NHibernate;
using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Utils;
using aqua.BusinessLogic.ServerSide.Objects;
using aqua.BusinessLogic.ServerSide.Objects.Security;
using aqua.DataAccess;
using aqua.DataAccess.Caching;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess.NHibernateSupport.CommitCommands;
using aqua.DataAccess.Util;
using Microsoft.Extensions.DependencyInjection;
using ReadOnlySessionScope = aqua.DataAccess.NHibernateSupport.ReadOnlySessionScope;
using ObjectNotFoundException = aqua.Exceptions.ObjectNotFoundException;

namespace aqua.BusinessLogic.ProcessEngine
{
	[ExposeRemoting(SoapUrl="ProcessEngineManager.soap")]
	public class ProcessEngineManager : MarshalByRefObject, IProcessEngineManager
	{
		/// <summary>
		/// Static, so every instance shares it. Used for the queue-clearing info line and for the
		/// debug trace of the connection usage lookup.
		/// </summary>
		private static ILog _Log = LogManager.GetLogger(typeof(ProcessEngineManager));

		#region server dependencies

		/// <summary>
		/// These fields hold injected collaborators. Some methods use these instances, while others
		/// call static counterparts directly, such as ProcessEngineDataManager,
		/// ServerProcessEngineManager, AgentStatusManager.Instance and
		/// MultiCustomerDatabaseIterator.
		/// </summary>
		private readonly IAgentCustomerIdCache _agentCustomerIdCache;
		private readonly IAgentStatusManager _agentStatusManager;
		private readonly ICustomerCache _customerCache;
		private readonly IDataAccessCachesAccessor _dataAccessCachesAccessor;
		private readonly INHibernateHelper _nHibernateHelper;
		private readonly IProcessEngineDataManager _processEngineDataManager;
		private readonly IMultiCustomerDatabaseIterator _multiCustomerDatabaseIterator;
		private readonly ISecurityManager _securityManager;
		private readonly ISessionScopeProvider _sessionScopeProvider;
		private readonly IServerAgentLicenseAssignmentCache _agentLicenseAssignmentCache;
		private readonly IServerCustomerHelper _serverCustomerHelper;
		private readonly IServerProcessEngineManager _serverProcessEngineManager;


		/// <summary>
		/// Lets the class be created without arguments by resolving every dependency from the
		/// global ServiceLocator. GetRequiredService throws if any of the twelve services is not
		/// registered.
		/// </summary>
		public ProcessEngineManager()
			: this(ServiceLocator.ServiceProvider.GetRequiredService<IAgentCustomerIdCache>(),
			       ServiceLocator.ServiceProvider.GetRequiredService<IAgentStatusManager>(),
			       ServiceLocator.ServiceProvider.GetRequiredService<ICustomerCache>(),
			       ServiceLocator.ServiceProvider.GetRequiredService<IDataAccessCachesAccessor>(),
			       ServiceLocator.ServiceProvider.GetRequiredService<INHibernateHelper>(),
			       ServiceLocator.ServiceProvider.GetRequiredService<IProcessEngineDataManager>(),
			       ServiceLocator.ServiceProvider.GetRequiredService<IMultiCustomerDatabaseIterator>(),
			       ServiceLocator.ServiceProvider.GetRequiredService<ISecurityManager>(),
			       ServiceLocator.ServiceProvider.GetRequiredService<ISessionScopeProvider>(),
			       ServiceLocator.ServiceProvider.GetRequiredService<IServerAgentLicenseAssignmentCache>(),
			       ServiceLocator.ServiceProvider.GetRequiredService<IServerCustomerHelper>(),
			       ServiceLocator.ServiceProvider.GetRequiredService<IServerProcessEngineManager>()
			       )
		{
			
		}

		/// <summary>
		/// Stores each service as given, with no null checks, so a missing service only fails when
		/// a method first uses it.
		/// </summary>
		public ProcessEngineManager(
			IAgentCustomerIdCache agentCustomerIdCache,
			IAgentStatusManager agentStatusManager,
			ICustomerCache customerCache,
			IDataAccessCachesAccessor dataAccessCachesAccessor,
			INHibernateHelper nHibernateHelper,
			IProcessEngineDataManager processEngineDataManager,
			IMultiCustomerDatabaseIterator multiCustomerDatabaseIterator,
			ISecurityManager securityManager,
			ISessionScopeProvider sessionScopeProvider,
			IServerAgentLicenseAssignmentCache agentLicenseAssignmentCache,
			IServerCustomerHelper serverCustomerHelper,
			IServerProcessEngineManager serverProcessEngineManager)
		{
			_agentCustomerIdCache = agentCustomerIdCache;
			_agentStatusManager = agentStatusManager;
			_customerCache = customerCache;
			_dataAccessCachesAccessor = dataAccessCachesAccessor;
			_nHibernateHelper = nHibernateHelper;
			_processEngineDataManager = processEngineDataManager;
			_multiCustomerDatabaseIterator = multiCustomerDatabaseIterator;
			_securityManager = securityManager;
			_sessionScopeProvider = sessionScopeProvider;
			_agentLicenseAssignmentCache = agentLicenseAssignmentCache;
			_serverCustomerHelper = serverCustomerHelper;
			_serverProcessEngineManager = serverProcessEngineManager;
		}

		#endregion

		/// <summary>
		/// Checks view rights for the requested project before any database read, so a caller
		/// without rights cannot learn whether an agent of that name exists.
		/// </summary>
		public AgentServerBase GetAgentServerByName(string agentName, int projectId)
		{
			PermissionCheckResult perm = ServerRightsManager.GetUserRightsInCustomer().AllowViewAgentServer(projectId);
			if (perm == PermissionCheckResult.Allowed)
			{
				using (new ReadOnlySessionScope())
				{
					return ProcessEngineDataManager.GetAgentServerByName(agentName, projectId);
				}
			}
			else
				throw new PermissionException(perm);
		}

		/// <summary>
		/// The project is unknown until the agent is loaded, so the rights check comes after the
		/// read. An unknown id throws ObjectNotFoundException before any rights check. A found
		/// agent in a project the user cannot view throws PermissionException.
		/// </summary>
		public AgentServerBase GetAgentServerById(int agentId)
		{
			UserRightsInCustomer perm = ServerRightsManager.GetUserRightsInCustomer();
			using (new ReadOnlySessionScope())
			{
				AgentServerBase result = ProcessEngineDataManager.GetAgentServerById(agentId);
				if (result == null)
				{
					throw new ObjectNotFoundException("Agent not found: " + agentId);
				}
				PermissionCheckResult projectPerm = perm.AllowViewAgentServer(result.ProjectId);
				if (projectPerm != PermissionCheckResult.Allowed)
				{
					throw new PermissionException(projectPerm);
				}
				return result;
			}
		}

		/// <summary>
		/// Follows the same order as GetAgentServerByName: project view rights first, then a
		/// read-only existence query.
		/// </summary>
		public bool ExistsAgentServerWithName(string agentName, int projectId)
		{
			PermissionCheckResult perm = ServerRightsManager.GetUserRightsInCustomer().AllowViewAgentServer(projectId);
			if (perm == PermissionCheckResult.Allowed)
			{
				using (new ReadOnlySessionScope())
				{
					return ProcessEngineDataManager.ExistsAgentServerWithName(agentName, projectId);
				}
			}
			else
				throw new PermissionException(perm);
		}

		/// <summary>
		/// All or nothing: a single project without view rights fails the whole call before the
		/// database is touched. An empty id list passes the loop unchecked and goes straight to the
		/// query.
		/// </summary>
		public IList<AgentServerBase> GetAgentServerList(IList<int> _projectIds)
		{
			UserRightsInCustomer perm = ServerRightsManager.GetUserRightsInCustomer();
			foreach (int prjId in _projectIds)
			{
				PermissionCheckResult projectPerm = perm.AllowViewAgentServer(prjId);
				if (projectPerm != PermissionCheckResult.Allowed)
				{
					throw new PermissionException(projectPerm);
				}
			}
			using (new ReadOnlySessionScope())
			{
				IList<AgentServerBase> _agents = ProcessEngineDataManager.GetAgentServerList(_projectIds);
				return _agents;
			}

		}

		/// <summary>
		/// Creates, updates and deletes agents of one project in a single transaction. It derives
		/// that project from the submitted agents, checks edit rights and confirms that no id lies
		/// in another project. It snapshots the stored versions so renames and pool membership
		/// changes can be logged, then saves, logs and deletes. If both lists are empty, or hold
		/// only unsaved agents to delete, projectId stays 0 and the method returns without doing
		/// anything.
		/// </summary>
		public void SaveAgentServers(IList<AgentServerBase> _agents, IList<AgentServerBase> _toDelete)
		{
			// agentIds feeds the cross-project check. deletedIds is handed to every
			// SaveServerAgent call, alongside the deletions done at the end.
			List<int> agentIds = new List<int>(_agents.Count + _toDelete.Count);
			List<int> deletedIds = new List<int>();
			// obtain ProjectId
			int projectId = 0;
			// Deletion candidates with Id 0 were never stored, so they are skipped here and again
			// in the delete loop.
			foreach (AgentServerBase agent in _toDelete)
			{
				if (agent.Id != 0)
				{
					agentIds.Add(agent.Id);
					deletedIds.Add(agent.Id);
					projectId = agent.ProjectId;
				}
			}
			foreach (AgentServerBase agent in _agents)
			{
				agentIds.Add(agent.Id);
				// projectId ends as the project of the last agent seen, with submitted agents
				// overriding deletion candidates. Example: _toDelete = {id 5, project 3} and
				// _agents = {id 0, id 7}, both in project 3, gives agentIds [5, 0, 7], deletedIds
				// [5] and projectId 3.
				projectId = agent.ProjectId;
			}
			// end obtain ProjectId
			if (projectId != 0)
			{
				UserRightsInCustomer perm = ServerRightsManager.GetUserRightsInCustomer();
				PermissionCheckResult projectPerm = perm.AllowEditAgentServer(projectId);
				if (projectPerm == PermissionCheckResult.Allowed)
				{
					Dictionary<int, AgentServerBase> oldAgentsById = new Dictionary<int, AgentServerBase>();
					// load all for check
					using (new ReadOnlySessionScope())
					{
						// The rights check only covered the one derived project, so any listed id
						// that belongs to another project aborts the whole save before anything is
						// written.
						if (ProcessEngineDataManager.GetAgentsOutsideOfProject(agentIds, projectId).Count > 0)
						{
							throw new PermissionException("Can not access agents across Projects.");
						}
						// Loads the stored version of every existing submitted agent in this
						// read-only scope, before any change is made, so the comparisons below see
						// pre-save names and pool members.
						foreach (AgentServerBase agent in _agents)
						{
							if (agent.Id != 0)
							{
								oldAgentsById.Add(agent.Id, ProcessEngineDataManager.GetAgentServerById(agent.Id));
							}
						}
					}
					// do the operations
					using (ReadWriteSessionScope scope = new ReadWriteSessionScope())
					{
						foreach (AgentServerBase agent in _agents)
						{
							bool isNewAgent = false;
							if (agent.Id == 0)
							{
								isNewAgent = true;
							}
							if (!isNewAgent)
							{
								// The lookup succeeds because every non-zero submitted id was
								// loaded into oldAgentsById above.
								AgentServerBase oldAgent = oldAgentsById[agent.Id];
								if (oldAgent.Name != agent.Name)
								{
									ServerOperationLogManager.SaveOperationLog(OperationLog.PrepareLogAdminProjectAutomationAgentRename(
									                                           	ServerOperationLogManager.LogUserResolver, perm.CustomerId, projectId, agent.Id, agent.Name, oldAgent.Name, agent is AgentServerPool));
								}
								// Signals the stored code here and the saved code after the save.
								// Whichever code the agent had before and after this save is
								// therefore notified once the transaction commits.
								_nHibernateHelper.RegisterAfterCommitCommand(new ServerAgentChangedAfterCommitCommand(oldAgent.Code));
								// Log changes in AgentPools
								if (oldAgent is AgentServerPool)
								{
									// It's enough to loop through the AgentPools, since you can currently
									//  not change the Pools of a regular SingleAgentServer, and not change
									//  the type of an agent anyway
									AgentServerPool op = oldAgent as AgentServerPool;
									AgentServerPool np = agent as AgentServerPool;
									// Compares the stored and submitted member lists keyed by
									// agent Id. RemovedElements and AddedElements each yield one
									// operation log entry per member.
									ListComparer<SingleAgentServer> comparer = new ListComparer<SingleAgentServer>(op.AgentList, np.AgentList, singleAgent => singleAgent.Id);
									foreach (SingleAgentServer removedAgent in comparer.RemovedElements)
									{
										ServerOperationLogManager.SaveOperationLog(OperationLog.PrepareLogAdminProjectAutomationPoolRemoveAgent(
										                                           	ServerOperationLogManager.LogUserResolver, perm.CustomerId, projectId, np.Id, np.Name, removedAgent.Name));
									}
									foreach (SingleAgentServer newAgent in comparer.AddedElements)
									{
										ServerOperationLogManager.SaveOperationLog(OperationLog.PrepareLogAdminProjectAutomationPoolAddAgent(
																				   	ServerOperationLogManager.LogUserResolver, perm.CustomerId, projectId, np.Id, np.Name, newAgent.Name));
									}
								}

							}
							// Forces every saved agent into the single project derived above,
							// whatever project the client sent.
							agent.ProjectId = projectId;
							_serverProcessEngineManager.SaveServerAgent(agent, deletedIds);
							_nHibernateHelper.RegisterAfterCommitCommand(new ServerAgentChangedAfterCommitCommand(agent.Code));
							if (isNewAgent)
							{
								// Marks the code as new in the status manager. SendKeepAlive
								// treats an agent for which IsNewAgent holds as sending its first
								// keep-alive, and clears the mark afterwards.
								AgentStatusManager.Instance.RegisterNewAgent(agent.Code);
								ServerOperationLogManager.SaveOperationLog(OperationLog.PrepareLogAdminProjectAutomationAgentCreate(
															   ServerOperationLogManager.LogUserResolver, perm.CustomerId, projectId, agent.Id, agent.Name, agent is AgentServerPool));
							}
						}

						// delete agents
						foreach (AgentServerBase agent in _toDelete)
						{
							if (agent.Id != 0)
							{
								ServerOperationLogManager.SaveOperationLog(OperationLog.PrepareLogAdminProjectAutomationAgentDelete(
															   ServerOperationLogManager.LogUserResolver, perm.CustomerId, projectId, agent.Id, agent.Name, agent is AgentServerPool));
								// The delete is logged first, then removed, then signalled after
								// commit under the deleted agent's code.
								ProcessEngineDataManager.DeleteAgentServer(agent.Id);
								_nHibernateHelper.RegisterAfterCommitCommand(new ServerAgentChangedAfterCommitCommand(agent.Code));
							}
						}
						// Schedules the pool cache rebuild for after commit, so it reflects both
						// the saved and the deleted agents.
						AgentPoolCache.Instance.ReinitializeAfterCommit();

						// commit
						scope.Commit();
					}
				}
				else
					throw new PermissionException(projectPerm);
			}
		}
		
		#region Server-Server Communication

		/// <summary>
		/// Authenticates an agent by its code alone and returns its customer id. An unknown code
		/// and a missing customer both raise the same LoginFailed message, so the caller cannot
		/// tell which case occurred. The customer must be active before the agent session is
		/// created. License assignment only happens when the license cache does not already list
		/// this agent.
		/// </summary>
		public int LoginAsAgent(string _agentCode)
		{
			int? customerId = _serverProcessEngineManager.FindCustomerIdByAgentCode(_agentCode);
			if (customerId == null)
			{
				throw new PermissionException("Agent not recognized: " + _agentCode, PermissionExceptionType.LoginFailed);
			}

			var customer = _customerCache.GetCustomerById(customerId.Value);
			if (customer == null)
			{
				throw new PermissionException("Agent not recognized: " + _agentCode, PermissionExceptionType.LoginFailed);
			}

			_serverCustomerHelper.EnsureCustomerIsActive(customer, false);

			// The agent session is established before the license work, so a license step that
			// throws occurs after login has already been recorded.
			_securityManager.LoginAsAgent(customerId.Value, _agentCode);

			// Fast path: an agent whose license assignment is already cached skips the database
			// access below.
			if (_agentLicenseAssignmentCache.CheckAgentHasLicenseAssigned(customerId.Value, _agentCode))
			{
				return customerId.Value;
			}

			// Switches to the customer's own database and reads the first agent with this code. A
			// license is only ensured for agents whose simple status is set, and it uses the job
			// types the agent supports.
			_multiCustomerDatabaseIterator.ExecuteForGivenCustomerDatabase(customerId.Value, () =>
			{
				using (_sessionScopeProvider.CreateReadOnlySessionScope())
				{
					var agentServer = _processEngineDataManager.GetAgentServersByCode(_agentCode)[0];
					if (agentServer.SimpleStatus != AgentServerSimpleStatus.NotSet)
					{
						AquaAgentJobTypes supportedAgentTypes = ((SingleAgentServer)agentServer).SupportedType;
						_agentLicenseAssignmentCache.EnsureAgentHasLicenseAssigned(customerId.Value, _agentCode, supportedAgentTypes);
					}
				}
			});

			return customerId.Value;
		}

		/// <summary>
		/// Lets an agent post a status update and, in the same transaction, take away the execution
		/// request queued for it under the same process element execution id. It returns null when
		/// no such request is queued.
		/// </summary>
		public ExecutionRequest EnqueuePEStatusUpdateMessageToServerWithResponse(string _sender, ProcessElementStatusUpdate _obj)
		{
			// Every agent-facing queue call repeats this check: the session must belong to an
			// agent, and that agent's code must equal the claimed sender. Otherwise one agent
			// could post or read messages as another.
			var session = SecurityManager.GetSession() as SessionInfoAgent;
			if (session == null || session.AgentCode != _sender)
			{
				throw new PermissionException("Agent not recognized", PermissionExceptionType.LoginFailed);
			}

			ExecutionRequest result = null;
			// Runs against the session's customer database. The result is captured through the
			// closure, because the iterator takes no return value.
			MultiCustomerDatabaseIterator.ExecuteForGivenCustomerDatabase(session.CustomerId, () =>
			{
				using (ReadWriteSessionScope scope = new ReadWriteSessionScope())
				{
					ProcessEngineQueueDataManager.EnqueueMessageToServer(_sender, _obj);
					// Fetch and delete happen in the same transaction as the enqueue, so a request
					// is removed only if the status update is committed too.
					ProcessEngineOutgoingQueue queue = ProcessEngineQueueDataManager.GetAndDeleteExecutionRequestForAgent(_sender, _obj.ProcessElementExecutionId);
					if (queue != null)
					{
						result = (ExecutionRequest)queue.ContentAsObject;
					}
					scope.Commit();
				}
			});
						
			return result;
		}

		/// <summary>
		/// Same check and enqueue as the response variant, without touching the outgoing queue.
		/// </summary>
		public void EnqueuePEStatusUpdateMessageToServerNoResponse(string _sender, ProcessElementStatusUpdate _obj)
		{
			var session = SecurityManager.GetSession() as SessionInfoAgent;
			if (session == null || session.AgentCode != _sender)
			{
				throw new PermissionException("Agent not recognized", PermissionExceptionType.LoginFailed);
			}
			MultiCustomerDatabaseIterator.ExecuteForGivenCustomerDatabase(session.CustomerId, () =>
			{
				using (ReadWriteSessionScope scope = new ReadWriteSessionScope())
				{
					ProcessEngineQueueDataManager.EnqueueMessageToServer(_sender, _obj);
					scope.Commit();
				}
			});
		}

		/// <summary>
		/// Handles an agent's periodic keep-alive: it resolves and validates the customer, sets the
		/// capability on a first contact, ensures a license and records the keep-alive time. No
		/// session check is made; the sender code alone identifies the agent.
		/// </summary>
		public void SendKeepAlive(string _sender, KeepAlive _keepAlive)
		{
			int? customerId;
			// A keep-alive counts as first if the code is missing from the agent-to-customer cache
			// or is still marked new. Example: an agent just created through SaveAgentServers is
			// marked new, so its first keep-alive takes the branch below even when the cache
			// already knows it.
			var firstKeepAlive = !_agentCustomerIdCache.TryGetCustomerIdByAgentCode(_sender, out customerId) || _agentStatusManager.IsNewAgent(_keepAlive.AgentCode);
			// The customer id is always resolved afresh here. The cache lookup above only decides
			// firstKeepAlive.
			customerId = _serverProcessEngineManager.FindCustomerIdByAgentCode(_sender);
			if (customerId == null)
			{
				throw new PermissionException("Agent not recognized: " + _sender, PermissionExceptionType.LoginFailed);
			}

			var customer = _customerCache.GetCustomerById(customerId.Value);
			if (customer == null)
			{
				throw new PermissionException("Agent not recognized: " + _sender, PermissionExceptionType.LoginFailed);
			}

			_serverCustomerHelper.EnsureCustomerIsActive(customer, false);

			// Fills in the capability only for single agents whose SupportedType is still notSet.
			// Agents of other types, and ones already configured, are left untouched.
			if (firstKeepAlive)
			{
				_multiCustomerDatabaseIterator.ExecuteForGivenCustomerDatabase(customerId.Value, () =>
				{
					using (var scope = _sessionScopeProvider.CreateReadWriteSessionScope())
					{
						//set capability of first keep alive agent to automatic
						var z_agentServers = _processEngineDataManager.GetAgentServersByCode(_keepAlive.AgentCode);
						foreach (var _agentServer in z_agentServers)
						{
							var z_singleAgent = _agentServer as SingleAgentServer;
							if (z_singleAgent != null)
							{
								if (z_singleAgent.SupportedType == AquaAgentJobTypes.notSet)
								{
									z_singleAgent.SupportedType = _keepAlive.Capability;
									// Schedules the agent pool cache to rebuild after commit
									// whenever a supported type was filled in.
									_dataAccessCachesAccessor.AgentPools.ReinitializeAfterCommit();
								}
							}
						}
						scope.Commit();
					}
				});
			}
			
			//verify if agent has available license attributed
			_agentLicenseAssignmentCache.EnsureAgentHasLicenseAssigned(customerId.Value, _sender, _keepAlive.Capability);
			// Records the keep-alive using the server's local time.
			_agentStatusManager.RegisterKeepAlive(_keepAlive, DateTime.Now);

			//to remove after first keep alive message
			_agentStatusManager.UnregisterNewAgent(_keepAlive.AgentCode);
		}

		/// <summary>
		/// Empties the agent's pending execution requests by repeatedly removing the front entry
		/// until none is left. All removals commit together.
		/// </summary>
		public void ClearPendingExecutionRequests(string _sender)
		{
			var session = SecurityManager.GetSession() as SessionInfoAgent;
			if (session == null || session.AgentCode != _sender)
			{
				throw new PermissionException("Agent not recognized", PermissionExceptionType.LoginFailed);
			}
			MultiCustomerDatabaseIterator.ExecuteForGivenCustomerDatabase(session.CustomerId, () =>
			{
				using (ReadWriteSessionScope scope = new ReadWriteSessionScope())
				{
					ProcessEngineOutgoingQueue executionRequest;
					do
					{
						executionRequest = ProcessEngineQueueDataManager.GetAndDeleteExecutionRequestForAgentInFrontOfTheQueue(_sender);
					} while (executionRequest != null);
					scope.Commit();
				}
			});
		}

		/// <summary>
		/// Generic variant that enqueues any object from the agent, with the same sender check as
		/// the status update calls.
		/// </summary>
		public void EnqueueMessageToServerNoResponse(string _sender, object _obj)
		{
			var session = SecurityManager.GetSession() as SessionInfoAgent;
			if (session == null || session.AgentCode != _sender)
			{
				throw new PermissionException("Agent not recognized", PermissionExceptionType.LoginFailed);
			}
			MultiCustomerDatabaseIterator.ExecuteForGivenCustomerDatabase(session.CustomerId, () =>
			{
				using (ReadWriteSessionScope scope = new ReadWriteSessionScope())
				{
					ProcessEngineQueueDataManager.EnqueueMessageToServer(_sender, _obj);
					scope.Commit();
				}
			});
		}

		/// <summary>
		/// Removes and returns the first queued message for the agent that matches the given type,
		/// unwrapped from its queue entry. It returns null when none is queued, and the removal is
		/// committed before the content is read.
		/// </summary>
		public object GetAndDeleteMessagForAgent(string _agentCode, Type _type)
		{
			var session = SecurityManager.GetSession() as SessionInfoAgent;
			if (session == null || session.AgentCode != _agentCode)
			{
				throw new PermissionException("Agent not recognized", PermissionExceptionType.LoginFailed);
			}
			ProcessEngineOutgoingQueue result = null;

			MultiCustomerDatabaseIterator.ExecuteForGivenCustomerDatabase(session.CustomerId, () =>
			{
				using (ReadWriteSessionScope scope = new ReadWriteSessionScope())
				{
					result = ProcessEngineQueueDataManager.GetAndDeleteMessageForAgent(_agentCode, _type);
					scope.Commit();
				}
			});
			if (result != null)
			{
				return result.ContentAsObject;
			}
			return result;
		}
		#endregion

		#region Attachment Handling
		/// <summary>
		/// A read-only pass-through to the data manager for the requested script file infos.
		/// </summary>
		public IList<AttachedScriptFile> GetAttachedScriptFileForInfo(IList<AttachedScriptFileInfo> _infos)
		{
			using (new ReadOnlySessionScope())
			{
				return ProcessEngineDataManager.GetAttachedScriptFileForInfo(_infos);
			}
		}

		/// <summary>
		/// Adds the attachment through the server-side manager and commits it in its own
		/// transaction.
		/// </summary>
		public void AddExecutionAttachment(int _processElementExecutionId, HostedFile _hostedFile)
		{
			using (ReadWriteSessionScope scope = new ReadWriteSessionScope())
			{
				ServerProcessEngineManager.AddExecutionAttachment(_processElementExecutionId, _hostedFile);
				scope.Commit();
			}
		}
		#endregion

		#region Execution Data Attributes Handling
		/// <summary>
		/// Requires only that the caller is some agent. The agent code is not compared with
		/// anything, and fullSet is passed through unchanged.
		/// </summary>
		public void AddExecutionDataAttributesAsAgent(int _processElementExecutionId, ExecutionDataAttribute[] _attributes, bool fullSet)
		{
			var session = SecurityManager.GetSession() as SessionInfoAgent;
			if (session == null)
			{
				throw new PermissionException("Agent not recognized", PermissionExceptionType.LoginFailed);
			}

			using (ReadWriteSessionScope scope = new ReadWriteSessionScope())
			{
				ServerProcessEngineManager.AddExecutionDataAttributesAsAgent(_processElementExecutionId, _attributes, fullSet);
				scope.Commit();
			}
		}

	    /// <summary>
	    /// Agent-side counterpart of GetExecutionDataAttributesInTJEByPEE, gated only on having an
	    /// agent session.
	    /// </summary>
	    public IList<ExecutionDataAttribute> GetExecutionDataAttributesInTJEByPEEAsAgent(int _processElementExecutionId)
	    {
			var session = SecurityManager.GetSession() as SessionInfoAgent;
			if (session == null)
			{
				throw new PermissionException("Agent not recognized", PermissionExceptionType.LoginFailed);
			}

			using (new ReadOnlySessionScope())
			{
				return ServerProcessEngineManager.GetExecutionDataAttributesByInTJEByPEE(_processElementExecutionId);
			}
		}

		/// <summary>
		/// User-facing variant. The caller may view the attributes if either the base-object rights
		/// or the execution rights grant view content.
		/// </summary>
		public IList<ExecutionDataAttribute> GetExecutionDataAttributesInTJEByPEE(int _processElementExecutionId)
		{
			aqua.BusinessLogic.ServerSide.Objects.UserRightsForBaseObject perm;
			aqua.BusinessLogic.ServerSide.Objects.UserRightsForBaseObject executionPerm;
			ServerRightsManager.GetUserRightsForBaseObjectByProcessElementExecutionId(_processElementExecutionId, out perm, out executionPerm);
			// Starts from NotAllowed and folds in whichever rights exist through
			// UserRightsContainer.Or. If both rights objects are null, the check stays NotAllowed
			// and the call throws.
			PermissionCheckResult check = PermissionCheckResult.NotAllowed;
			if (perm != null)
			{
				check = UserRightsContainer.Or(check, perm.AllowViewContent());
			}
			if (executionPerm != null)
			{
				check = UserRightsContainer.Or(check, executionPerm.AllowViewContent());
			}

			if (check == PermissionCheckResult.Allowed)
			{
				return ServerProcessEngineManager.GetExecutionDataAttributesByInTJEByPEE(_processElementExecutionId);
			}
			else
				throw new PermissionException(check);
		}

		/// <summary>
		/// Same combined rights rule as the process element variant, but resolved from the test job
		/// execution id. It returns the attributes of the whole test job execution.
		/// </summary>
		public IList<ExecutionDataAttribute> GetExecutionDataAttributesInTJE(int _testJobExecutionId)
		{
			aqua.BusinessLogic.ServerSide.Objects.UserRightsForBaseObject perm;
			aqua.BusinessLogic.ServerSide.Objects.UserRightsForBaseObject executionPerm;

			TestJobExecutionType executionType;
			ServerRightsManager.GetUserRightsForBaseObjectByTestJobExecutionId(_testJobExecutionId, out perm, out executionPerm, out executionType);
			PermissionCheckResult check = PermissionCheckResult.NotAllowed;
			if (perm != null)
			{
				check = UserRightsContainer.Or(check, perm.AllowViewContent());
			}
			if (executionPerm != null)
			{
				check = UserRightsContainer.Or(check, executionPerm.AllowViewContent());
			}

			if (check == PermissionCheckResult.Allowed)
			{
				return ServerProcessEngineManager.GetExecutionDataAttributesByInTJE(_testJobExecutionId);
			}
			else
				throw new PermissionException(check);
		}

		/// <summary>
		/// Agent-only lookup, gated on having an agent session but not on which agent it is.
		/// </summary>
		public ExecutionInfo GetExecutionInfoByPPE(int _processElementExecutionId)
		{
			var session = SecurityManager.GetSession() as SessionInfoAgent;
			if (session == null)
			{
				throw new PermissionException("Agent not recognized", PermissionExceptionType.LoginFailed);
			}

			using (new ReadOnlySessionScope())
			{
				return ServerProcessEngineManager.GetExecutionInfoByPPE(_processElementExecutionId);
			}
		}
		#endregion

		#region Database Connection Handling

		/// <summary>
		/// Unlike the other connection methods, this one requires the configure-project right
		/// instead of agent server view rights. It passes false as the deleted flag.
		/// </summary>
		public IList<DatabaseConnection> GetConnectionsForProject(int _projectId)
		{
			PermissionCheckResult perm = ServerRightsManager.GetUserRightsInProject(_projectId).AllowConfigureProject();
			if (perm == PermissionCheckResult.Allowed)
			{
				using (new ReadOnlySessionScope())
				{
					return ProcessEngineDataManager.GetConnectionsForProject(_projectId, false);
				}
			}
			else
				throw new PermissionException(perm);
		}

		/// <summary>
		/// Returns the connection list of the project that owns the given connection. The
		/// connection is loaded first only to find its project, then agent server view rights are
		/// checked, and then the list is read in a second scope.
		/// </summary>
		public IList<DatabaseConnection> GetDatabaseConnectionsForProjectByConnection(int _connectionId)
		{
			DatabaseConnection conn = null;
			using (ReadOnlySessionScope scope = new ReadOnlySessionScope())
			{
				conn = scope.Session.Get<DatabaseConnection>(_connectionId);
				if (conn == null)
				{
					throw new ObjectNotFoundException();
				}
			}

			PermissionCheckResult perm = ServerRightsManager.GetUserRightsInCustomer().AllowViewAgentServer(conn.ProjectId);
			if (perm == PermissionCheckResult.Allowed)
			{
				using (new ReadOnlySessionScope())
				{
					IList<DatabaseConnection> result = ProcessEngineDataManager.GetConnectionsForProject(conn.ProjectId, false);
					// Make sure that the connection that was selected, is in the result list, even if
					//  it is in the recycle bin.
					if (conn.InRecycleBin)
						result.Add(conn);
					return result;
				}
			}
			else
				throw new PermissionException(perm);
		}

		/// <summary>
		/// Saves all connections in one transaction under edit-agent-server rights. Commit is
		/// reached only after every connection has been saved.
		/// </summary>
		public void SaveConnectionsInProject(int _projectId, IList<DatabaseConnection> _connections)
		{
			PermissionCheckResult perm = ServerRightsManager.GetUserRightsInCustomer().AllowEditAgentServer(_projectId);
			if (perm == PermissionCheckResult.Allowed)
			{
				using (ReadWriteSessionScope scope = new ReadWriteSessionScope())
				{
					foreach (var conn in _connections)
					{
						ServerProcessEngineManager.SaveConnectionInProject(_projectId, conn);
					}
					scope.Commit();
				}
			}
			else
				throw new PermissionException(perm);
		}

		#endregion

		#region Process Engine Queues

		/// <summary>
		/// Returns queue statistics for every agent of a project. Agents are queried in chunks no
		/// larger than SafeInClauseWrapper.DefaultMaxElementCountInClause.
		/// </summary>
		public IList<ProcessEngineAgentQueueStatistic> GetProcessEngineAgentQueueStatisticsInProject(int _projectId)
		{
			PermissionCheckResult perm = ServerRightsManager.GetUserRightsInCustomer().AllowViewAgentServer(_projectId);
			if (perm == PermissionCheckResult.Allowed)
			{
				using (new ReadOnlySessionScope())
				{
					IList<AgentServerBase> listOfAgents = ProcessEngineDataManager.GetAgentServerList(_projectId);
					if (listOfAgents == null || listOfAgents.Count == 0)
					{
						return new List<ProcessEngineAgentQueueStatistic>();
					}
					int numberOfIdsPerQuery = SafeInClauseWrapper.DefaultMaxElementCountInClause;
					List<ProcessEngineAgentQueueStatistic> _queues = new List<ProcessEngineAgentQueueStatistic>();
					while (listOfAgents.Count > 0)
					{
						// Each pass takes the next chunk and keeps the rest. Example: with a chunk
						// size of n and 2n + 1 agents, three queries run, with n, n and 1 agents.
						List<AgentServerBase> _chunk = listOfAgents.Take(numberOfIdsPerQuery).ToList();
						listOfAgents = listOfAgents.Skip(numberOfIdsPerQuery).ToList();
						_queues.AddRange(ProcessEngineQueueDataManager.GetQueueStatistics(_chunk));
					}
					return _queues;
				}
			}
			else
				throw new PermissionException(perm);
		}

		/// <summary>
		/// Rights are derived from the agent's project, and only the view right is required.
		/// Incoming and outgoing messages are deleted in one transaction, and both counts are
		/// logged.
		/// </summary>
		public void ClearProcessEngineAgentQueue(int _agentId)
		{
			aqua.BusinessLogic.ServerSide.Objects.UserRightsInProject perm = ServerRightsManager.GetUserRightsInProjectByAgentServer(_agentId);
			PermissionCheckResult agentPerm = ServerRightsManager.GetUserRightsInCustomer().AllowViewAgentServer(perm.ProjectId);
			if (agentPerm == PermissionCheckResult.Allowed)
			{

				using (ReadWriteSessionScope scope = new ReadWriteSessionScope())
				{
					AgentServerBase agent = ProcessEngineDataManager.GetAgentServerById(_agentId);
					int incomingQueueDeleted = ProcessEngineQueueDataManager.DeleteIncomingMessages(agent.Code);
					int outgoingQueueDeleted = ProcessEngineQueueDataManager.DeleteOutgoingMessages(agent.Code);
					_Log.InfoFormat("ClearProcessEngineAgentQueue: queue of agent '{0}' (ID: {1}) has been cleared. Number of deleted messages: {2} (incoming), {3} (outgoing)", agent.Code, agent.Id, incomingQueueDeleted, outgoingQueueDeleted);
					scope.Commit();
				}
			}
			else
				throw new PermissionException(agentPerm);
		}
		#endregion

		#region Database Connection Usage Handling

		/// <summary>
		/// The usage list is not fetched here, so the response carries the connections with a null
		/// usage.
		/// </summary>
		public DatabaseConnectionsWithUsageResponse GetConnectionsForAutomationConfiguration(int _projectId)
		{
			IList<DatabaseConnectionUsage> usage;
			IList<DatabaseConnection> conns;
			GetConnectionsForAutomationConfigurationInternal(_projectId, false, false, out conns, out usage);
			return new DatabaseConnectionsWithUsageResponse(conns, usage);
		}

		/// <summary>
		/// Returns only the usage list. _deleted chooses which connections are inspected.
		/// </summary>
		public IList<DatabaseConnectionUsage> GetConnectionUsageForProject(int _projectId, bool _deleted)
		{
			IList<DatabaseConnectionUsage> usage;
			IList<DatabaseConnection> conns;
			GetConnectionsForAutomationConfigurationInternal(_projectId, _deleted, true, out conns, out usage);
			return usage;
		}

		/// <summary>
		/// Shared by the two public methods. Without _fetchConnectionUsage the usage stays null.
		/// With it, a project with no connections yields an empty list rather than null, and
		/// otherwise it yields every script and test step usage.
		/// </summary>
		private void GetConnectionsForAutomationConfigurationInternal(int _projectId, bool deleted, bool _fetchConnectionUsage, out IList<DatabaseConnection> _connections, out IList<DatabaseConnectionUsage> _connectionUsage)
		{
			PermissionCheckResult perm = ServerRightsManager.GetUserRightsInCustomer().AllowViewAgentServer(_projectId);
			if (perm == PermissionCheckResult.Allowed)
			{
				using (new ReadOnlySessionScope())
				{
					IList<DatabaseConnection> connections = ProcessEngineDataManager.GetConnectionsForProject(_projectId, deleted);
					List<DatabaseConnectionUsage> usage = null;
					if (connections != null && connections.Count > 0)
					{
						List<int> connIds = new List<int>(connections.Count);
						foreach (DatabaseConnection conn in connections)
						{
							connIds.Add(conn.Id);
						}
						if (_fetchConnectionUsage)
						{
							usage = GetUsagesForConnectionIdsInternal(connIds, _projectId);
						}
					}
					else
					{
						if (_fetchConnectionUsage)
						{
							usage = new List<DatabaseConnectionUsage>();
						}
					}
					_connections = connections;
					_connectionUsage = usage;
				}
			}
			else
				throw new PermissionException(perm);
		}

		/// <summary>
		/// Builds one usage row per script that uses a connection and one per test step that uses
		/// one. Each row records the connection actually referenced by the element.
		/// </summary>
		private List<DatabaseConnectionUsage> GetUsagesForConnectionIdsInternal(List<int> _connectionIds, int _projectId)
		{
			_Log.DebugFormat("GetUsagesForConnectionIdsInternal is starting here in project {0}...", _projectId);

			_Log.DebugFormat("GetUsagesForConnectionIdsInternal: trying to find related scripts");
			List<DatabaseConnectionUsage> allusages = new List<DatabaseConnectionUsage>();

			foreach (Script script in ProcessEngineDataManager.GetDatabaseScriptsByUsedConnections(_connectionIds, false))
			{
				DatabaseConnectionUsage usage = new DatabaseConnectionUsage();
				// Each returned script is read as a simple building block that wraps a
				// DatabaseProcessElement, and the element's connection supplies ConnectionId.
				DatabaseProcessElement pe = (DatabaseProcessElement)((SimpleProcessBuildingBlock)script.ProcessBuildingBlock).ProcessElement;
				usage.ConnectionId = pe.Connection.Id;
				usage.ProjectId = _projectId;
				usage.FolderId = script.ProjectFolderId;
				usage.ItemId = script.Id;
				usage.ItemType = ObjectType.Script;
				usage.ItemName = script.Name;
				allusages.Add(usage);
			}

			_Log.DebugFormat("GetUsagesForConnectionIdsInternal: trying to find related test cases/steps");
			List<int> relevanttestStepIds;
			foreach (TestCase testcase in ProcessEngineDataManager.GetTestCasesByUsedConnections(_connectionIds, false, out relevanttestStepIds))
			{
				// count is incremented before the membership test, so TestStepIndex is 1-based.
				// Example: if only the third step is relevant, it is reported with index 3.
				int count = 0;
				foreach (TestStep step in testcase.TestSteps)
				{
					++count;
					// relevanttestStepIds comes from the same query, so only the steps that use
					// one of the connections are reported, not every step of the test case.
					if (relevanttestStepIds.Contains(step.Id))
					{
						DatabaseProcessElement pe = (DatabaseProcessElement)((SimpleProcessBuildingBlock)step.ProcessBuildingBlock).ProcessElement;
						DatabaseConnectionUsage usage = new DatabaseConnectionUsage();
						usage.ConnectionId = pe.Connection.Id;
						usage.TestStepIndex = count;
						usage.TestStepName = step.Name;
						usage.ProjectId = _projectId;
						usage.FolderId = testcase.ProjectFolderId;
						usage.ItemId = testcase.Id;
						usage.ItemType = ObjectType.TestCase;
						usage.ItemName = testcase.Name;
						allusages.Add(usage);
					}
				}
			}

			_Log.DebugFormat("GetUsagesForConnectionIdsInternal is ending here. Number of elements {0}  ", allusages.Count);
			return allusages;
		}
		#endregion

		#region Requests from AgentServer

		/// <summary>
		/// Finds the automated test step currently running on the agent, then builds its info with
		/// the caller's view rights. It returns null when nothing is running.
		/// </summary>
		public ExecutedStepInfo GetCurrentlyExecutedTaskForAgent(int _agentId)
		{
			ExecutedStepInfoDb step;
			using (new ReadOnlySessionScope())
			{
				ServerRightsManager.GetCurrentUserID();

				AgentServerBase agent = ProcessEngineDataManager.GetAgentServerById(_agentId);
				if (agent == null)
				{
					throw new ObjectNotFoundException("Agent not found: " + _agentId);
				}
				// Builds a (Name, ProjectId) pair for every agent server that shares this agent's
				// code, so the search covers each project in which the agent is configured.
				step = ProcessEngineDataManager.GetCurrentAutomatedTestStepExecutionsByAgent(
					_processEngineDataManager.GetAgentServersByCode(agent.Code).Select(a => new { a.Name, a.ProjectId }).Select(np => (np.Name, np.ProjectId)).ToList());
				if (step == null)
				{
					return null;
				}
			}
			aqua.BusinessLogic.ServerSide.Objects.UserRightsForBaseObject perm;
			aqua.BusinessLogic.ServerSide.Objects.UserRightsForBaseObject perm2;
			TestJobExecutionType tjeType;
			// Rights are resolved outside the session scope from the step's test job execution.
			// perm is used directly and supplies the project and test case ids.
			ServerRightsManager.GetUserRightsForBaseObjectByTestJobExecutionId(step.TestJobExecutionId, out perm, out perm2, out tjeType);
			var ret = new ExecutedStepInfo
			{
				ProjectId = perm.ProjectId,
				TestStepExecutionId = step.TestStepExecutionId,
				TestJobExecutionId = step.TestJobExecutionId,
				TestCaseId = perm.ObjectId,
				TestStepExecutionStatus = step.TestStepExecutionStatus,
				CanViewTestCase = perm.AllowViewContent()
			};
			// With a scenario, viewing the job execution is allowed if either the test case or the
			// scenario may be viewed. Without one, it follows the test case right alone, and
			// CanViewTestScenario stays null.
			if (perm2 != null)
			{
				ret.TestScenarioId = perm2.ObjectId;
				ret.CanViewTestScenario = perm2.AllowViewContent();
				ret.CanViewTestJobExecution = UserRightsContainer.Or(ret.CanViewTestCase, ret.CanViewTestScenario.Value);
			}
			else
			{
				ret.TestScenarioId = 0;
				ret.CanViewTestScenario = null;
				ret.CanViewTestJobExecution = ret.CanViewTestCase;
			}
			return ret;
		}
		#endregion

		#region Execution Log Handling

		/// <summary>
		/// Adds a log message to an automated test job execution, resolving the target element
		/// execution when the message carries none.
		/// </summary>
		public ExecutionLogMessage AddExecutionLogMessage(int testJobExecutionId, int testStepExecutionId, ExecutionLogMessage _logMessage)
		{
			aqua.BusinessLogic.ServerSide.Objects.UserRightsForBaseObject perm, perm2;
			TestJobExecutionType executionType;
			ServerRightsManager.GetUserRightsForBaseObjectByTestJobExecutionId(testJobExecutionId,
				out perm, out perm2, out executionType);
			if (executionType == TestJobExecutionType.Manual)
				throw new ArgumentException("Cannot add execution logs to manual execution");

			// Scenario executions are gated on the scenario execution right, and standalone test
			// case executions on the test case execution right.
			PermissionCheckResult check = (perm2 == null ? perm.AllowAutomatedTestCaseExecution() : perm2.AllowAutomatedTestScenarioExecution());
			if (check == PermissionCheckResult.Allowed)
			{
				using (ReadWriteSessionScope scope = new ReadWriteSessionScope())
				{
					// An id of 0 means the message names no element execution. The first
					// non-simple element execution of the given test step is used, or failing that
					// the last non-simple one of the whole job.
					if (_logMessage.ProcessElementExecutionId == 0)
					{
						var testJobExecution = TestScenarioDataManager.GetTestJobExecutionById(testJobExecutionId, true, false) as AutomatedTestJobExecution;
						var execution = testJobExecution.ElementExecutions.FirstOrDefault(pee => pee.TestStepExecution.Id == testStepExecutionId && !(pee.ProcessingElement is SimpleProcessBuildingBlock));
						if (execution == null)
							execution = testJobExecution.ElementExecutions.LastOrDefault(pee => !(pee.ProcessingElement is SimpleProcessBuildingBlock));
						_logMessage.ProcessElementExecutionId = execution.Id;
					}
					// The id is resolved before the data manager stores the message. The stored
					// message is returned after commit.
					var execLogMessage = ProcessEngineDataManager.AddExecutionLogMessage(_logMessage);

					scope.Commit();
					return execLogMessage;
				}
			}
			else
				throw new PermissionException(check);
		}

		#endregion
	}
}
