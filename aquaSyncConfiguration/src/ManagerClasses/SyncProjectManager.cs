/*
 * Keeps one lazily created instance that caches the projects and users loaded from the server.
 * RefreshProjectsAndUsers must run before Projects, Users, UsersById or GetPreloadedProjectById
 * are used, because those fields stay null until then. It fetches visible projects, users and the
 * caller's rights in one remote call. It then keeps only projects the caller may configure,
 * indexes users by Id and hands the filtered list and rights to the sync tree. The last two
 * methods forward straight to the remote project manager through RemoteCall without caching.
 */
using System.Collections.Generic;
using System.Linq;

using aqua.Dto;
using aqua.Dto.Agile;
using aqua.Dto.RightsManagement;
using aqua.Dto.Tree;

using aquaSyncConfiguration.Data.ProjectTree;
using aquaSyncConfiguration.Connectivity.Remote;
using aquaSyncConfiguration.Common;

namespace aquaSyncConfiguration.ManagerClasses
{
    public class SyncProjectManager
    {
        // Singleton pattern
        private static SyncProjectManager _Instance;

        private IList<Project> _Projects;
        private IList<User> _Users;
        private Dictionary<int, User> _UsersById;

        // Avoid external instantiation
        private SyncProjectManager() { }

        public IList<Project> Projects
        {
            get { return _Projects; }
        }

        public IList<User> Users
        {
            get { return _Users; }
        }

        public Dictionary<int, User> UsersById
        {
            get { return _UsersById; }
        }


        /// <summary>
        /// Returns a singleton instance
        /// </summary>
        /// <returns></returns>
        public static SyncProjectManager GetInstance()
        {
            if(_Instance == null)
            {
                _Instance = new SyncProjectManager();
            }

            return _Instance;
        }

        /// <summary>
        /// Gets the list of all visible projects and users
        /// </summary>
        public void RefreshProjectsAndUsers()
        {
            // The wait state is disposed when the block ends, including when a remote call throws.
            using (new WaitState())
            {
                // Search for all visible projects
                UserRightsInCustomer userRights = null;
                IList<Project> projects = null;
                RemoteCall.Execute(delegate()
                {
                    // The out parameters fill the captured locals and assign _Users directly.
                    InterfaceManager.ProjectManager.GetVisibleProjectsAndUsersByUser(null, out projects, out _Users, out userRights);
                });

                // Show only projects that the user has configuration rights for
                _Projects = (from project in projects where userRights.AllowConfigureProject(project.Id) == PermissionCheckResult.Allow select project).ToList();

                // Create id/user dictionary
                _UsersById = _Users.ToDictionary(u => u.Id);

                // Initialize the tree with the list of projects
                SyncTree.GetInstance().Initialize(_Projects, userRights);
            }
        }

        /// <summary>
        /// Returns null when no cached project matches, after a linear scan. Throws
        /// NullReferenceException if RefreshProjectsAndUsers has not filled Projects.
        /// </summary>
        internal Project GetPreloadedProjectById(int? _projectId)
        {
            foreach (var item in Projects)
            {
                if (item.Id == _projectId)
                {
                    return item;
                }
            }
            return null;
        }

        internal Project GetProjectWithContainersById(int _projectId, ProjectContainers _toGet)
        {
            // Not cached, so each call is a separate server round trip.
            // GetSprintsForMultipleProjects below works the same way.
            return RemoteCall.Execute(() => InterfaceManager.ProjectManager.GetProjectWithContainersById(_projectId, _toGet));
        }

        internal IDictionary<int, IList<Sprint>> GetSprintsForMultipleProjects(IList<int> _projectIds, bool _includeDeleted)
        {
            return RemoteCall.Execute(() => InterfaceManager.ProjectManager.GetSprintsForMultipleProjects(_projectIds, _includeDeleted));
        }
    }
}
