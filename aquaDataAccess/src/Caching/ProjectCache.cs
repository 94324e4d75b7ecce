/*
 * Serves project data for the current customer database by combining version-checked local caches
 * with the eager template caches and the project tree cache. Project users are cached per project
 * together with the version they were read at, and reloaded under a lock when the database reports
 * a higher version. Sub-template trees are rebuilt whenever IsValid rejects the current template,
 * tree or sub-templates version. Both paths still query current versions on every call.
 * PopulateProject attaches cached parts to a project according to ProjectContainers flags, and
 * GetProjectById uses it to fill all four.
 */
using aqua.DataAccess.Databases;
using aqua.DataAccess.Util;
using aqua.Dto;
using aqua.Dto.Customization;
using aqua.Dto.Tree;
using aqua.SubTemplates;
using log4net;
using NHibernate;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace aqua.DataAccess.Caching
{
    public class ProjectCache : IProjectCache
    {
        #region instances

        private static ILog _Log = LogManager.GetLogger(typeof(ProjectCache));

        private static DbSpecificSingleton<ProjectCache> _DbSpecificSingleton =
            new DbSpecificSingleton<ProjectCache>(() => new ProjectCache());

        public static ProjectCache Instance
        {
            get { return _DbSpecificSingleton.Instance; }
        }

        #endregion

        #region private variables

        /// <summary>
        /// A plain Dictionary, so every read and write goes through a lock on the dictionary
        /// itself, as in GetProjectUsers and InvalidateProjectUsers.
        /// </summary>
        private Dictionary<int, ProjectUsersVersionHolder> _ProjectUsersCache =
            new Dictionary<int, ProjectUsersVersionHolder>();

        /// <summary>
        /// Accessed without a lock; two threads missing at the same time may both build a tree, and
        /// the later write to the dictionary wins.
        /// </summary>
        private ConcurrentDictionary<int, ProjectSubTemplatesTree> _ProjectSubTemplatesTreeCache = new ConcurrentDictionary<int, ProjectSubTemplatesTree>();

        /// <summary>
        /// Loaded on the first call to GetDefaultBareProjectTemplate and then returned for the
        /// lifetime of this instance.
        /// </summary>
        private ProjectTemplate _DefaultProjectTemplate;

        #endregion

        #region public methods

        public ProjectUsers GetProjectUsers(int _projectId)
        {
            lock (_ProjectUsersCache)
            {
                // The version is queried on every call and inside the lock, so concurrent callers
                // wait on this database round trip.
                var currentProjectVersion = ProjectDataManager.GetProjectUsersVersion(_projectId);

                ProjectUsersVersionHolder holder;
                // A reload happens when no holder exists or the cached version is lower: cached 4
                // with database 5 reloads, cached 5 with database 5 returns the cached object, and
                // a cached version above the database value is kept.
                if (!_ProjectUsersCache.TryGetValue(_projectId, out holder) ||
                    holder.Version < currentProjectVersion)
                {
                    // retrieve projectusers for the first time or when project version is new
                    int? oldVersion = null;
                    // The holder is null only when the lookup missed, so oldVersion stays null in
                    // the log for a first load.
                    if (holder != null)
                    {
                        oldVersion = holder.Version;
                    }

                    _Log.Info("ProjectUsers for project ID " + _projectId + " are being retrieved from DB. Cached version " + oldVersion +
                        " DB version " + currentProjectVersion);

                    holder = new ProjectUsersVersionHolder(new ProjectUsers()
                    {
                        ProjectUserAssignments = RightsManagementDataManager.GetProjectUserAssignmentsForProjectId(_projectId)
                    }, currentProjectVersion);
                    _ProjectUsersCache[_projectId] = holder;
                }

                // The same cached ProjectUsers instance is returned to every caller until the next
                // reload.
                return holder.ProjectUsers;
            }
        }

        public ProjectTemplate GetCompleteProjectTemplateByProject(int _projectId)
        {
            return GetProjectSubTemplatesTree(_projectId).GetCompleteProjectTemplate();
        }

        public ProjectTemplate GetProjectTemplateByProjectFolder(int _projectId, int _foldeId)
        {
            return GetProjectSubTemplatesTree(_projectId).GetProjectTemplatePerFolder(_foldeId);
        }

        /// <summary>
        /// The current project, template, sub-templates and tree versions are read before the cache
        /// lookup so a stale tree is never returned.
        /// </summary>
        private ProjectSubTemplatesTree GetProjectSubTemplatesTree(int _projectId)
        {
            var session = NHibernateHelper.GetCurrentSession();

            var currentProject = ProjectDataManager.GetProjectById(_projectId, false);

            var currentProjectTemplateVersion = ProjectDataManager.GetProjectTemplateVersion(session, currentProject.ProjectTemplate.Id);
            var currentProjectSubTemplatesVersion = ProjectDataManager.GetProjectSubTemplatesVersion(session, currentProject.Id);
            var currentProjectTreeVersion = ProjectDataManager.GetProjectTreeVersion(currentProject.Id);

            if (!_ProjectSubTemplatesTreeCache.TryGetValue(_projectId, out var subTemplatesTree) || !subTemplatesTree.IsValid(currentProjectTemplateVersion, currentProjectTreeVersion, currentProjectSubTemplatesVersion))
            {
                // retrieve project template tree for the first time or when versions have changed
                _Log.Info("ProjectTemplateTree for projectID " + _projectId + " is being created (elements are retrieved from DB)");

                var projectTree = ProjectTreeCache.Instance.GetCachedProjectTree(_projectId);
                // The delegate captures this tree instance, so parent lookups use the project tree
                // as it was when the sub-templates tree was built.
                ProjectSubTemplatesTree.ParentFolderGetter getParentFolderDelegate = folderId => projectTree.GetParentFolderId(folderId);
                // The sub-templates version is stored in the new tree, which IsValid compares on
                // later calls.
                subTemplatesTree = new ProjectSubTemplatesTree(ProjectTemplateEagerCache.Instance.GetBareProjectTemplateById(currentProject.ProjectTemplate.Id), ProjectSubTemplatesEagerCache.Instance.GetProjectSubTemplatesByProjectId(_projectId), currentProjectSubTemplatesVersion, getParentFolderDelegate);
                _ProjectSubTemplatesTreeCache[_projectId] = subTemplatesTree;
            }

            return subTemplatesTree;
        }

        /// <summary>The project template of the project without its sub templates (cached).</summary>
        public ProjectTemplate GetBareProjectTemplateByProject(int _projectId)
        {
            // The eager cache resolves the project through GetProjectById, which populates all
            // four containers before the template id is read.
            return ProjectTemplateEagerCache.Instance.GetBareProjectTemplateByProjectId(_projectId);
        }

        public ProjectTemplate GetDefaultBareProjectTemplate()
        {
            if (_DefaultProjectTemplate == null)
            {
                _DefaultProjectTemplate = ProjectDataManager.GetDefaultProjectTemplate();
            }

            return _DefaultProjectTemplate;
        }

        /// <summary>
        /// After removal the next GetProjectUsers call reloads from the database regardless of
        /// version.
        /// </summary>
        public void InvalidateProjectUsers(int _projectId)
        {
            lock (_ProjectUsersCache)
            {
                _ProjectUsersCache.Remove(_projectId);
            }
        }

        /// <summary>
        /// The removed tree is discarded; the next GetProjectSubTemplatesTree call rebuilds it.
        /// </summary>
        public void InvalidateProjectSubTemplatesTree(int _projectId)
        {
            _ProjectSubTemplatesTreeCache.TryRemove(_projectId, out var _);
        }

        public Project GetProjectById(int _projectId, ProjectContainers _toPopulate)
        {
            var project = ProjectDataManager.GetProjectById(_projectId, false);

            PopulateProject(project, _toPopulate);

            return project;
        }

        public Project GetProjectById(int _projectId)
        {
            var project = ProjectDataManager.GetProjectById(_projectId, false);

            // Same as the overload above with all four ProjectContainers flags set.
            PopulateProject(project, ProjectContainers.ProjectTree | ProjectContainers.ProjectUsers | ProjectContainers.ProjectTemplate | ProjectContainers.ProjectSubTemplates);

            return project;
        }

        /// <summary>
        /// Each flag is tested on its own, so any combination works; the template branch needs the
        /// project's existing ProjectTemplate to read its id before replacing it with the cached
        /// bare template.
        /// </summary>
        public void PopulateProject(Project _project, ProjectContainers _toPopulate)
        {
            if ((_toPopulate & ProjectContainers.ProjectTree) != 0)
            {
                _project.ProjectTreeTransfer = ProjectTreeCache.Instance.GetCachedProjectTree(_project.Id).ToProjectTreeTransfer();
            }
            if ((_toPopulate & ProjectContainers.ProjectUsers) != 0)
            {
                _project.ProjectUsers = GetProjectUsers(_project.Id);
            }
            if ((_toPopulate & ProjectContainers.ProjectTemplate) != 0)
            {
                _project.ProjectTemplate = ProjectTemplateEagerCache.Instance.GetBareProjectTemplateById(_project.ProjectTemplate.Id);
            }
            if ((_toPopulate & ProjectContainers.ProjectSubTemplates) != 0)
            {
                _project.ProjectSubTemplates = ProjectSubTemplatesEagerCache.Instance.GetProjectSubTemplatesByProjectId(_project.Id);
            }
        }

        #endregion
    }

    /// <summary>
    /// Pairs the cached ProjectUsers with the project users version read from the database when
    /// they were loaded.
    /// </summary>
    public class ProjectUsersVersionHolder
    {
        public ProjectUsers ProjectUsers;
        public int Version;

        public ProjectUsersVersionHolder(ProjectUsers _projectUsers, int _version)
        {
            ProjectUsers = _projectUsers;
            Version = _version;
        }
    }
}
