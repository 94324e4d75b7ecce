/*
 * Returns the simple history items of a sprint. It loads the sprint in a read-only session scope,
 * checks that the caller may view all agile data of the sprint's project, and asks the agile data
 * manager for the items while the scope is still open. Dependencies come from the constructor or,
 * with the parameterless constructor, from the service locator.
 */
using System;
using System.Collections.Generic;
using aqua.BusinessLogic.ServerSide;
using aqua.BusinessLogic.ServerSide.Objects;
using aqua.Dto;
using aqua.Dto.Agile;
using aqua.Dto.Interfaces;
using aqua.Dto.Requirements;
using aqua.Dto.RightsManagement;
using aqua.Exceptions;
using aqua.Remoting;
using log4net;
using aqua.DataAccess;
using aqua.DataAccess.NHibernateSupport;
using aqua.Interfaces;
using aqua.Dto.SimpleHistory;
using Microsoft.Extensions.DependencyInjection;

namespace aqua.BusinessLogic
{
	[ExposeRemoting(SoapUrl = "SimpleHistoryManager.soap")]
    public class SimpleHistoryManager : MarshalByRefObject, ISimpleHistoryManager
	{
        /// <summary>
        /// Injected dependencies for opening session scopes, reading the caller's rights and
        /// querying agile history.
        /// </summary>
        private readonly ISessionScopeProvider _sessionScopeProvider;
        private readonly IServerRightsManager _serverRightsManager;        
        private readonly IAgileDataManager _agileDataManager;
        public SimpleHistoryManager(ISessionScopeProvider sessionScopeProvider, IServerRightsManager serverRightsManager, IAgileDataManager agileDataManager)
        {
            _sessionScopeProvider = sessionScopeProvider;
            _serverRightsManager = serverRightsManager;            
            _agileDataManager = agileDataManager;
        }
        public SimpleHistoryManager() : this(aqua.DI.ServiceLocator.ServiceProvider.GetRequiredService<ISessionScopeProvider>(), aqua.DI.ServiceLocator.ServiceProvider.GetRequiredService<IServerRightsManager>(), aqua.DI.ServiceLocator.ServiceProvider.GetRequiredService<IAgileDataManager>()) {}

		#region Interface implementation
		
        /// <summary>
        /// The customer-level rights are fetched before the scope opens because the project to
        /// check is only known once the sprint has been loaded.
        /// </summary>
        public IList<ItemSimpleHistory> GetSimpleHistoryItemsForSprint(int sprintId)
        {
            IUserRightsInCustomer rights = _serverRightsManager.GetUserRightsInCustomer();

            using (ISessionScope scope = _sessionScopeProvider.CreateReadOnlySessionScope())
            {
                Sprint sprint = scope.Session.Get<Sprint>(sprintId);

                // Session.Get returns null for an unknown Id, which is reported as
                // ObjectNotFoundException carrying that Id.
                if (sprint == null)
                {
                    throw new ObjectNotFoundException("Sprint not found: " + sprintId);
                }

                // The check uses the sprint's own project, and the denial reason is evaluated
                // again to build the exception.
                if (rights.AllowAGViewAll(sprint.ProjectId) != PermissionCheckResult.Allowed)
                {
                    throw new PermissionException(rights.AllowAGViewAll(sprint.ProjectId));
                }

                // Called inside the scope so the data manager can use the session the sprint was
                // loaded in.
                return _agileDataManager.GetSimpleHistoryItemsForSprint(sprint);               
            }
        }

		#endregion
	}
}
