/*
 * Serves a remotely exposed, customer-scoped read API for trusted clients, plus two administrative
 * operations. A customer administrator first fetches or creates a per-customer key through
 * GetTrustedClientKey. An external client then calls LoginAsTrustedClient with the customer id and
 * that key, which puts the customer in the call context and opens a trusted-client session through
 * SecurityManager. The data Get methods, apart from GetCustomers and GetTrustedClientKey, each
 * require that session and use its CustomerId to limit what they return, inside their own
 * read-only session scope. MountNewCustomer and ApplyNewCustomerLicense skip the session check and
 * load a customer or a license from outside stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Dto.RightsManagement;
using aqua.Exceptions;
using aqua.Utils;
using aqua.DataAccess.Caching;
using aqua.DataAccess.NHibernateSupport;
using aqua.Interfaces;
using aqua.Dto;
using System.Security.Cryptography;
using aqua.BusinessLogic.ServerSide;
using aqua.DataAccess;
using aqua.Remoting;
using aqua.Dto.Tree;
using aqua.Dto.ConfigCache.Wrapper;
using aqua.Dto.ConfigCache;
using aqua.Dto.Customization;
using aqua.Dto.Workflow;
using aqua.BusinessLogic.ServerSide.Objects.Security;
using aqua.Dto.Agile;
using aqua.Dto.Reports.Plugins;
using aqua.BusinessLogic.ServerSide.Licensing;
using aqua.BusinessLogic.Lifecycle;
using aqua.DataAccess.BlobStorage;
using aqua.DataAccess.Util;
using aqua.DI;
using aqua.DataAccess.Databases;
using log4net;
using Microsoft.Extensions.DependencyInjection;


namespace aqua.BusinessLogic
{
    /// <summary>
    /// The attribute publishes the class under the given SOAP URL. Deriving from MarshalByRefObject
    /// makes .NET Remoting hand callers a proxy instead of a serialized copy, so every call runs on
    /// the server.
    /// </summary>
    [ExposeRemoting(SoapUrl = "TrustedClientManager.soap")]
    public class TrustedClientManager : MarshalByRefObject, ITrustedClientManager
    {
        /// <summary>
        /// The logger is static and shared by all instances. Only MountNewCustomer and
        /// ApplyNewCustomerLicense write to it.
        /// </summary>
        private static ILog _Log = LogManager.GetLogger(typeof(TrustedClientManager));

        /// <summary>
        /// The class holds no instance state. Each call depends only on the ambient session and
        /// call context set up by earlier calls.
        /// </summary>
        public TrustedClientManager()
        {
        }

        /// <summary>
        /// Ids come from CustomerCache rather than the database, so a customer that exists in
        /// storage but is not cached is absent. No session check is made, so this works before any
        /// login.
        /// </summary>
        public IList<int> GetCustomers() => CustomerCache.Singleton.GetCustomers().Select(c => c.Id).ToList();

        /// <summary>
        /// Returns the caller's customer key, creating it on the first call. Later calls find the
        /// stored row and return the same string, so a key handed to a client stays valid.
        /// </summary>
        public string GetTrustedClientKey()
        {

            // The rights are those of the current user within their own customer. They supply both
            // the role check and the CustomerId that the key is stored under.
            UserRightsInCustomer operationRights = ServerRightsManager.GetUserRightsInCustomer();
            // Only a role id of 1 passes. Any other role falls to the else branch and gets a
            // PermissionException.
            if (operationRights.CustomerRole.Id == 1)
            {
                // A read-write scope is used because the same unit may have to save a newly
                // generated key.
                using (ReadWriteSessionScope scope = new ReadWriteSessionScope())
                {
                    // Looks up the customer's key by CustomerId. If several rows existed,
                    // FirstOrDefault would pick the first one.
                    TrustedClientKey key = scope.Session.Query<TrustedClientKey>().Where(k => k.CustomerId == operationRights.CustomerId).FirstOrDefault();

                    if (key != null)
                    {
                        return key.ClientKey;
                    }
                    // The new key comes from 256 bytes of cryptographic randomness, turned into
                    // the stored string by ToHexCorrect.
                    RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
                    byte[] randBytes = new byte[256];
                    rng.GetBytes(randBytes);

                    key = new TrustedClientKey { CustomerId = operationRights.CustomerId, ClientKey = randBytes.ToHexCorrect() };

                    // The key is returned only after Commit succeeds. If Commit throws, the return
                    // is never reached, so a caller never receives a key that was not committed.
                    scope.Session.Save(key);
                    scope.Commit();
                    return key.ClientKey;
                }
            }
            else
            {
                throw new PermissionException("Not a customer admin");
            }
        }

        /// <summary>
        /// Expects a key obtained earlier from GetTrustedClientKey for the same customer id. On
        /// success the trusted-client session required by the Get methods below exists.
        /// </summary>
        public void LoginAsTrustedClient(Int32 _customerId, String _key)
        {
            // The customer id goes into the call context before the session scope is opened, so
            // the scope is created with that customer already set.
            CustomerDatabaseManager.CustomerIdInCallContext = _customerId;
            using (ReadOnlySessionScope scope = new ReadOnlySessionScope())
            {
                TrustedClientKey key = scope.Session.Query<TrustedClientKey>().Where(k => k.CustomerId == _customerId).FirstOrDefault();
                // A missing key row and a wrong key raise the same exception, so a caller cannot
                // tell the two apart. The != comparison is ordinal: "AB" and "ab" do not match.
                if (key == null || key.ClientKey != _key)
                {
                    throw new InvalidTrustedKeyException("Authentication failure");
                }

                // The session is opened only after the key check has passed.
                SecurityManager.LoginAsTrustedClient(_customerId);
            }
        }

        public void LogOutTrustedClient()
        {
            // The session identifier returned through the out parameter is discarded.
            SecurityManager.LogoutSession(out string session);
        }

        /// <summary>
        /// Collects the users assigned to the session's customer. A user with several assignments
        /// appears once after Distinct. The list is ordered by FullName using
        /// NaturalSortComparerStable.
        /// </summary>
        public IList<User> GetUsers()
        {
            // The as cast yields null both when there is no session and when the session is of
            // another type. Either case ends in a PermissionException, and the same guard opens
            // every method below.
            SessionInfoTrustedClient session = SecurityManager.GetSession() as SessionInfoTrustedClient;
            if (session == null)
            {
                throw new PermissionException("No permission trusted client");
            }


            using (IReadOnlySessionScope scope = new ReadOnlySessionScope())
            {
                return RightsManagementDataManager.GetCustomer(session.CustomerId)
                    .UserAssignments.Select(cua => cua.User).ToList().Distinct().ToList()
                    .OrderBy(u => u.FullName, new NaturalSortComparerStable<string>()).ToList();
            }
        }

        /// <summary>
        /// A list with exactly one id takes a direct path. Any other count, including zero, goes to
        /// the set-based branch. In both paths, users outside the session's customer are left out
        /// silently instead of raising an error.
        /// </summary>
        public IList<User> GetUsers(IList<int> userIds)
        {
            SessionInfoTrustedClient session = SecurityManager.GetSession() as SessionInfoTrustedClient;
            if (session == null)
            {
                throw new PermissionException("No permission trusted client");
            }
            using (ISessionScope scope = new ReadOnlySessionScope())
            {
                if (userIds.Count == 1)
                {
                    int userId = userIds.First();
                    // NHibernate's Get returns null for an unknown id, which leads to an empty
                    // result below.
                    User user = scope.Session.Get<User>(userId);

                    if (user == null)
                    {
                        return new List<User>();
                    }

                    // The user is returned only when their customer assignment names the session's
                    // customer. Otherwise the result is an empty list, so a foreign id and an
                    // unknown id look the same.
                    if (RightsManagementDataManager.GetCustomerUserAssignmentForUserId(user.Id).CustomerId == session.CustomerId)
                    {
                        return new User[] { user };
                    }

                    return new List<User>();

                }
                else
                {
                    Customer cust = RightsManagementDataManager.GetCustomer(session.CustomerId);
                    // The HashSet gives constant-time membership tests and merges duplicate ids.
                    // Example: ids {5, 5, 9}, where only 5 belongs to the customer, return just
                    // user 5.
                    HashSet<int> setUserIds = new HashSet<int>(userIds);

                    return cust.UserAssignments.Select(cua => cua.User).ToList().Distinct().Where(u => setUserIds.Contains(u.Id)).ToList()
                    .OrderBy(u => u.FullName, new NaturalSortComparerStable<string>()).ToList();
                }
            }
        }

        /// <summary>
        /// Returns the field rules of every project template that is used by at least one project
        /// of the session's customer.
        /// </summary>
        public IList<FieldRules> GetFieldRules()
        {
            SessionInfoTrustedClient session = SecurityManager.GetSession() as SessionInfoTrustedClient;
            if (session == null)
            {
                throw new PermissionException("No permission trusted client");
            }
            using (IReadOnlySessionScope scope = new ReadOnlySessionScope())
            {
                return ProjectDataManager.GetFieldRulesByProjectTemplateIds(ProjectDataManager.GetProjectTemplateIdsUsedInCustomer(session.CustomerId));
            }
        }

        /// <summary>
        /// Loads the same customer-wide set as the overload above, then keeps only the requested
        /// ids. Ids that are not in that set are dropped without an error.
        /// </summary>
        public IList<FieldRules> GetFieldRules(IList<int> _fieldRulesIds)
        {
            SessionInfoTrustedClient session = SecurityManager.GetSession() as SessionInfoTrustedClient;
            if (session == null)
            {
                throw new PermissionException("No permission trusted client");
            }
            using (IReadOnlySessionScope scope = new ReadOnlySessionScope())
            {
                HashSet<int> requestedIds = new HashSet<int>(_fieldRulesIds);
                return ProjectDataManager.GetFieldRulesByProjectTemplateIds(ProjectDataManager.GetProjectTemplateIdsUsedInCustomer(session.CustomerId))
                    .Where(fr => requestedIds.Contains(fr.Id)).ToList();
            }
        }

        /// <summary>
        /// PopulateProject fills the requested containers on each project in place, before the list
        /// is returned.
        /// </summary>
        public IList<Project> GetProjects(ProjectContainers _containers)
        {
            SessionInfoTrustedClient session = SecurityManager.GetSession() as SessionInfoTrustedClient;
            if (session == null)
            {
                throw new PermissionException("No permission trusted client");
            }
            using (IReadOnlySessionScope scope = new ReadOnlySessionScope())
            {
                IList<Project> res = ProjectDataManager.GetProjectsInCustomer(session.CustomerId);
                foreach (Project p in res)
                {
                    ProjectCache.Instance.PopulateProject(p, _containers);
                }
                return res;
            }
        }

        /// <summary>
        /// Projects are loaded by id first, and any project of another customer is then dropped
        /// silently. Only the remaining projects are populated.
        /// </summary>
        public IList<Project> GetProjects(IList<int> _projectIds, ProjectContainers _containers)
        {
            SessionInfoTrustedClient session = SecurityManager.GetSession() as SessionInfoTrustedClient;
            if (session == null)
            {
                throw new PermissionException("No permission trusted client");
            }
            using (IReadOnlySessionScope scope = new ReadOnlySessionScope())
            {
                var requestedProjects = ProjectDataManager.GetProjectsByIds(_projectIds);
                List<Project> res = requestedProjects.Where(pr => pr.CustomerId == session.CustomerId).ToList();
                foreach (Project p in res)
                {
                    ProjectCache.Instance.PopulateProject(p, _containers);
                }
                return res;
            }
        }

        /// <summary>
        /// Template ids are made distinct, so a template shared by several projects is queried
        /// once. Example: three projects on two templates give two workflow lookups.
        /// </summary>
        public IList<WorkflowDefinition> GetWorkflows()
        {
            SessionInfoTrustedClient session = SecurityManager.GetSession() as SessionInfoTrustedClient;
            if (session == null)
            {
                throw new PermissionException("No permission trusted client");
            }
            using (IReadOnlySessionScope scope = new ReadOnlySessionScope())
            {
                var projectTemplatesIds = ProjectDataManager.GetProjectsInCustomer(session.CustomerId).Select(p => p.ProjectTemplate.Id).Distinct().ToList();

                var result = new List<WorkflowDefinition>();
                foreach (var id in projectTemplatesIds)
                {
                    result.AddRange(WorkflowDataManager.GetAllWorkflowsInProjectTemplate(id));
                }
                return result;
            }
        }

        /// <summary>
        /// Requested template ids that no project of the customer uses are skipped. The input list
        /// is not made distinct, so an id listed twice adds its workflows twice.
        /// </summary>
        public IList<WorkflowDefinition> GetWorkflows(IList<int> _projectTemplateIds)
        {
            SessionInfoTrustedClient session = SecurityManager.GetSession() as SessionInfoTrustedClient;
            if (session == null)
            {
                throw new PermissionException("No permission trusted client");
            }
            using (IReadOnlySessionScope scope = new ReadOnlySessionScope())
            {
                var result = new List<WorkflowDefinition>();

                var customerTemplateIds = new HashSet<int>(ProjectDataManager.GetProjectsInCustomer(session.CustomerId).Select(p => p.ProjectTemplate.Id));

                foreach (var id in _projectTemplateIds.Where(tid => customerTemplateIds.Contains(tid)))
                {
                    result.AddRange(WorkflowDataManager.GetAllWorkflowsInProjectTemplate(id));
                }

                return result;
            }
        }

        /// <summary>
        /// Fetches sprints for all of the customer's projects in one call, then flattens the
        /// per-project lists. The order follows the dictionary's enumeration.
        /// </summary>
        public IList<Sprint> GetSprints()
        {
            SessionInfoTrustedClient session = SecurityManager.GetSession() as SessionInfoTrustedClient;
            if (session == null)
            {
                throw new PermissionException("No permission trusted client");
            }
            using (IReadOnlySessionScope scope = new ReadOnlySessionScope())
            {
                IDictionary<int, IList<Sprint>> sprints = AgileDataManager.GetSprintsForMultipleProjects(ProjectDataManager.GetProjectIdsInCustomer(session.CustomerId), true);

                var result = new List<Sprint>();

                foreach (var sp in sprints.Values)
                {
                    result.AddRange(sp);
                }
                return result;
            }
        }

        /// <summary>
        /// Unlike the other id-based overloads, a sprint from another customer's project raises a
        /// PermissionException instead of being dropped. One such id fails the whole call.
        /// </summary>
        public IList<Sprint> GetSprints(IList<int> _sprintIds)
        {
            SessionInfoTrustedClient session = SecurityManager.GetSession() as SessionInfoTrustedClient;
            if (session == null)
            {
                throw new PermissionException("No permission trusted client");
            }
            using (IReadOnlySessionScope scope = new ReadOnlySessionScope())
            {
                HashSet<int> setProjectIds = new HashSet<int>(ProjectDataManager.GetProjectIdsInCustomer(session.CustomerId));

                List<Sprint> result = new List<Sprint>();

                foreach (var spId in _sprintIds)
                {
                    var spr = AgileDataManager.GetSprintById(spId);
                    if (!setProjectIds.Contains(spr.ProjectId))
                    {
                        throw new PermissionException("No permission to see sprint " + spId);
                    }
                    result.Add(spr);
                }
                return result;
            }
        }


        /// <summary>
        /// Queries IntegrationConfig rows directly through the session, filtered by the session's
        /// CustomerId.
        /// </summary>
        public IList<aqua.Dto.Integrations.IntegrationConfig> GetIntegrations()
        {
            SessionInfoTrustedClient session = SecurityManager.GetSession() as SessionInfoTrustedClient;
            if (session == null)
            {
                throw new PermissionException("No permission trusted client");
            }

            using (ISessionScope scope = new ReadOnlySessionScope())
            {
                return scope.Session.QueryOver<aqua.Dto.Integrations.IntegrationConfig>().Where(cfg => cfg.CustomerId == session.CustomerId).List();
            }
        }

        public IList<ProjectOptions> GetProjectOptions()
        {
            SessionInfoTrustedClient session = SecurityManager.GetSession() as SessionInfoTrustedClient;
            if (session == null)
            {
                throw new PermissionException("No permission trusted client");
            }
            using (IReadOnlySessionScope scope = new ReadOnlySessionScope())
            {
                return ConfigCacheDataManager.GetProjectOptions(session.CustomerId);
            }
        }

        /// <summary>
        /// With exactly one id, the per-project overload is called and the result always has one
        /// entry. Any other count, including zero, filters the customer's full list by the set of
        /// ids, so unknown ids drop out.
        /// </summary>
        public IList<ProjectOptions> GetProjectOptions(IList<int> _projectIds)
        {
            SessionInfoTrustedClient session = SecurityManager.GetSession() as SessionInfoTrustedClient;
            if (session == null)
            {
                throw new PermissionException("No permission trusted client");
            }
            using (IReadOnlySessionScope scope = new ReadOnlySessionScope())
            {
                if (_projectIds.Count == 1)
                {
                    return new ProjectOptions[]
                    {
                        ConfigCacheDataManager.GetProjectOptions(session.CustomerId, _projectIds.First()),                        
                    };
                }
                else
                {
                    var all = ConfigCacheDataManager.GetProjectOptions(session.CustomerId);
                    HashSet<int> projectIdsSet = new HashSet<int>(_projectIds);

                    return ConfigCacheDataManager.GetProjectOptions(session.CustomerId).Where(po => projectIdsSet.Contains(po.ProjectId.Value)).ToList();
                }                
            }
        }


        /// <summary>
        /// Returns the roles of projects within the session's customer.
        /// </summary>
        public IList<Role> GetRoles()
        {
            SessionInfoTrustedClient session = SecurityManager.GetSession() as SessionInfoTrustedClient;
            if (session == null)
            {
                throw new PermissionException("No permission trusted client");
            }
            using (IReadOnlySessionScope scope = new ReadOnlySessionScope())
            {
                return RightsManagementDataManager.GetRolesForProjectsInCustomer(session.CustomerId);
            }
        }

        /// <summary>
        /// GetAllItemNameDicts takes no customer argument. Only the session-type check precedes it.
        /// </summary>
        public IList<ItemNameDict> GetItemNameDicts()
        {
            SessionInfoTrustedClient session = SecurityManager.GetSession() as SessionInfoTrustedClient;
            if (session == null)
            {
                throw new PermissionException("No permission trusted client");
            }
            using (IReadOnlySessionScope scope = new ReadOnlySessionScope())
            {
                return ProjectDataManager.GetAllItemNameDicts();
            }
        }

       

        /// <summary>
        /// With _includeExternalData true, each ExternalData that is not already a LongStringData
        /// is replaced by the LongStringData loaded by its Id in this scope, so callers receive the
        /// loaded object. With the default false, entries are returned as the data manager produced
        /// them.
        /// </summary>
        public IList<ConfigData> GetNonUserConfigData(bool _includeExternalData = false)
        {
            SessionInfoTrustedClient session = SecurityManager.GetSession() as SessionInfoTrustedClient;
            if (session == null)
            {
                throw new PermissionException("No permission trusted client");
            }

            using (ISessionScope scope = new ReadOnlySessionScope())
            {
                var cfg = ConfigCacheDataManager.GetNonUserConfigData(session.CustomerId);
                if (_includeExternalData)
                {
                    foreach (var c in cfg)
                    {
                        // Entries without external data are skipped. Entries that already hold a
                        // LongStringData are also skipped, which avoids a second load.
                        if (c.ExternalData != null && !(c.ExternalData is LongStringData))
                        {
                            c.ExternalData = scope.Session.Get<LongStringData>(c.ExternalData.Id);
                        }
                    }
                }
                return cfg;
            }
        }

        /// <summary>
        /// Works like GetNonUserConfigData, but the list is limited to the given ids within the
        /// session's customer before external data is optionally loaded.
        /// </summary>
        public IList<ConfigData> GetConfigData(IList<int> _configDataIds, bool _includeExternalData = false)
        {
            SessionInfoTrustedClient session = SecurityManager.GetSession() as SessionInfoTrustedClient;
            if (session == null)
            {
                throw new PermissionException("No permission trusted client");
            }

            using (ISessionScope scope = new ReadOnlySessionScope())
            {
                var cfg = ConfigCacheDataManager.GetConfigDataList(session.CustomerId, _configDataIds);
                if (_includeExternalData)
                {
                    foreach (var c in cfg)
                    {
                        if (c.ExternalData != null && !(c.ExternalData is LongStringData))
                        {
                            c.ExternalData = scope.Session.Get<LongStringData>(c.ExternalData.Id);
                        }
                    }
                }
                return cfg;
            }
        }

        /// <summary>
        /// Report plugins are resolved from the service provider, and only their descriptors are
        /// returned. The result takes no customer argument.
        /// </summary>
        public IList<ServerSideReportPluginDescriptor> GetReportPlugins()
        {
            SessionInfoTrustedClient session = SecurityManager.GetSession() as SessionInfoTrustedClient;
            if (session == null)
            {
                throw new PermissionException("No permission trusted client");
            }
            using (IReadOnlySessionScope scope = new ReadOnlySessionScope())
            {
                var service = ServiceLocator.ServiceProvider.GetRequiredService<IServerReportManager>();
                return service.GetServerSideReportPlugins().Select(p => p.GetDescriptor()).ToList();
            }
        }


        /// <summary>
        /// Returns every user view belonging to the session's customer.
        /// </summary>
        public IList<aqua.Dto.UserView.UserView> GetUserViews()
        {
            SessionInfoTrustedClient session = SecurityManager.GetSession() as SessionInfoTrustedClient;
            if (session == null)
            {
                throw new PermissionException("No permission trusted client");
            }
            using (IReadOnlySessionScope scope = new ReadOnlySessionScope())
            {
                return UserViewDataManager.GetAllUserViewsInCustomer(session.CustomerId);
            }
        }

        /// <summary>
        /// Requested project ids are reduced to the customer's own projects before the query.
        /// Example: ids {1, 7}, where only 1 is the customer's, query project 1 alone.
        /// </summary>
        public IList<aqua.Dto.UserView.UserView> GetUserViewsInProjects(IList<int> _projectIds)
        {
            SessionInfoTrustedClient session = SecurityManager.GetSession() as SessionInfoTrustedClient;
            if (session == null)
            {
                throw new PermissionException("No permission trusted client");
            }
            using (IReadOnlySessionScope scope = new ReadOnlySessionScope())
            {
                var allProjectIds = new HashSet<int>(ProjectDataManager.GetProjectIdsInCustomer(session.CustomerId));

                return UserViewDataManager.GetAllUserViewsInProjects(_projectIds.Where(id => allProjectIds.Contains(id)).ToList());
            }
        }

        /// <summary>
        /// Views are loaded by id and then kept only if their ProjectId belongs to one of the
        /// customer's projects. Foreign ids vanish without an error.
        /// </summary>
        public IList<aqua.Dto.UserView.UserView> GetUserViews(IList<int> userViewIds)
        {
            SessionInfoTrustedClient session = SecurityManager.GetSession() as SessionInfoTrustedClient;
            if (session == null)
            {
                throw new PermissionException("No permission trusted client");
            }
            using (IReadOnlySessionScope scope = new ReadOnlySessionScope())
            {
                IList<aqua.Dto.UserView.UserView> result = UserViewDataManager.GetUserViewsByIds(userViewIds);

                var projectIds = new HashSet<int>(ProjectDataManager.GetProjectIdsInCustomer(session.CustomerId).Distinct());

                return result.Where(uv => projectIds.Contains(uv.ProjectId)).ToList();
            }
        }

        /// <summary>
        /// Returns every user view favorite belonging to the session's customer.
        /// </summary>
        public IList<aqua.Dto.UserView.UserViewFavorite> GetUserViewFavorites()
        {
            SessionInfoTrustedClient session = SecurityManager.GetSession() as SessionInfoTrustedClient;
            if (session == null)
            {
                throw new PermissionException("No permission trusted client");
            }
            using (IReadOnlySessionScope scope = new ReadOnlySessionScope())
            {
                return UserViewDataManager.GetAllUserViewFavoritesInCustomer(session.CustomerId);
            }
        }

        /// <summary>
        /// Applies the same project filtering as GetUserViewsInProjects, but to favorites.
        /// </summary>
        public IList<aqua.Dto.UserView.UserViewFavorite> GetUserViewFavoritesInProjects(IList<int> _projectIds)
        {
            SessionInfoTrustedClient session = SecurityManager.GetSession() as SessionInfoTrustedClient;
            if (session == null)
            {
                throw new PermissionException("No permission trusted client");
            }
            using (IReadOnlySessionScope scope = new ReadOnlySessionScope())
            {
                var allProjectIds = new HashSet<int>(ProjectDataManager.GetProjectIdsInCustomer(session.CustomerId));

                return UserViewDataManager.GetAllUserViewFavoritesInProjects(_projectIds.Where(id => allProjectIds.Contains(id)).ToList());
            }
        }

        /// <summary>
        /// Brings a customer into this server's cache without a session check. The encrypted user
        /// name and password are decrypted, and the customer name is taken from the decrypted
        /// credentials. Each failed precondition logs and returns normally, so the caller learns
        /// nothing from the return value.
        /// </summary>
        public void MountNewCustomer(byte[] _userName, byte[] _password)
        {
            _Log.Info("MountNewCustomer is starting.");
            var multitenantCustomerDatabaseService = ServiceLocator.ServiceProvider.GetRequiredService<ICustomerDatabaseManager>();
            // On setups without separate customer databases, the method stops here with a warning.
            if (!multitenantCustomerDatabaseService.SupportsSeparateCustomerDatabases)
            {
                _Log.Warn("MountNewCustomer is supported only for multitetant db.");
                return;
            }

            LoginCredentials credentials = new LoginCredentials(aquaCrypto.decryptPublic(_userName), aquaCrypto.decryptPublic(_password));

            string customerName = credentials.getSuppliedDomainName();

            // A customer already in the cache needs nothing more, so repeated calls after a
            // successful mount return here.
            if (CustomerCache.Singleton.GetCustomerByName(customerName) != null)
            {
                _Log.WarnFormat("MountNewCustomer. Customer is already in Cache. CustomerName: {0}", customerName);
                return;
            }

            IList<Customer> dbCustomers = new List<Customer>();
            var multiCustomerDbService = ServiceLocator.ServiceProvider.GetRequiredService<IMultiCustomerDatabaseIterator>();
            // The customer list is read inside ExecuteForDefaultCustomerDatabase, and the lambda
            // assigns the captured dbCustomers. If nothing is assigned, the empty list stays and
            // the lookup below yields null.
            multiCustomerDbService.ExecuteForDefaultCustomerDatabase(() =>
            {
                using (var readOnlyScope = new ReadOnlySessionScope())
                {
                    var rightsManagementDataManager = ServiceLocator.ServiceProvider.GetRequiredService<IRightsManagementDataManager>();
                    dbCustomers = rightsManagementDataManager.GetAllCustomers();
                }
            });

            // Three conditions must all hold: the status is IsLoaded, the id is not cached, and
            // the Name equals the supplied name exactly, with case-sensitive ordinal Equals. The
            // first customer that meets them is taken.
            var customer = dbCustomers.FirstOrDefault(dbCustomer => dbCustomer.CustomerStatus.IsLoaded() 
                && CustomerCache.Singleton.GetCustomerById(dbCustomer.Id) == null 
                && dbCustomer.Name.Equals(customerName));

            if (customer == null)
            {
                _Log.WarnFormat("MountNewCustomer. Customer did not exists in db. CustomerName: {0}", customerName);
                return;
            }

            var customerLifecycleService = ServiceLocator.ServiceProvider.GetRequiredService<ICustomerLifecycleService>();
            // Initialize performs the actual mount. The closing log line is written only if it
            // returns without throwing.
            customerLifecycleService.Initialize(customer);
            _Log.Info("MountNewCustomer is ended.");
        }

        /// <summary>
        /// Reads a license file from Azure blob storage and applies it, without a session check.
        /// The connection string and directory come from app settings, and licenseName names the
        /// blob in that directory.
        /// </summary>
        public void ApplyNewCustomerLicense(String licenseName)
        {
            _Log.InfoFormat("ApplyNewCustomerLicense is starting. LicenseName: {0}", licenseName);

            string storageConnection = System.Configuration.ConfigurationManager.AppSettings["AzureLicenseStorageConnection"];
            string directory = System.Configuration.ConfigurationManager.AppSettings["AzureSwapLicensesDirectory"];

            var blobStorage = ServiceLocator.ServiceProvider.GetRequiredService<IBlobStorageFactory>();
            
            // The blob's bytes are wrapped in a MemoryStream. The using block disposes the stream
            // once ApplyStreamLicense returns or throws.
            using (System.IO.MemoryStream memoryStreamWithDispose = new System.IO.MemoryStream(blobStorage.CreateBlobStorage(BlobStorageType.BlobStorageAzure, storageConnection).ReadBlob(directory, licenseName)))
            {
                var licenseFileManager = ServiceLocator.ServiceProvider.GetRequiredService<IServerLicenseFileManager>();
                licenseFileManager.ApplyStreamLicense(memoryStreamWithDispose);
            }

            _Log.InfoFormat("ApplyNewCustomerLicense is ended. LicenseName: {0}", licenseName);
        }
    }
}
