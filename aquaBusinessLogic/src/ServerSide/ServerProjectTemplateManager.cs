using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using aqua.BusinessLogic.ServerSide.Util;
using aqua.DataAccess;
using aqua.DataAccess.Caching;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess.NHibernateSupport.CommitCommands;
using aqua.DI;
using aqua.Dto.ConfigCache;
using aqua.Dto.Customization;
using aqua.Dto.Customization.ExternalCustomString;
using aqua.Dto.Tree;
using aqua.Dto.Workflow;
using aqua.ProjectDiff;
using aqua.Transfer.ProjectConfig;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using NHibernate;

namespace aqua.BusinessLogic.ServerSide
{
    /// <summary>
    /// Saves project templates with their workflows, the sub templates of project folders and the
    /// field rules, and holds the customization plugins (custom string plugins) loaded from the
    /// server's CustomizationPlugins directory. Runs inside the caller's session scope.
    /// </summary>
    public static partial class ServerProjectTemplateManager
    {
        private static readonly ILog _Log = LogManager.GetLogger(typeof(ServerProjectTemplateManager));

        private static readonly object _PluginsLock = new object();
        private static List<IExternalCustomStringPlugin> _ExternalCustomStringPlugins;

        #region Project templates

        /// <summary>
        /// Saves the template and raises the tree version of every project that uses it. With a
        /// workflow list, the template's workflows are replaced by it (workflows missing from the
        /// list are deleted); with null, the workflows stay as they are.
        /// </summary>
        public static void SaveProjectTemplate(ProjectTemplate _projectTemplate, IList<WorkflowDefinition> _workflows)
        {
            int[] projectsUsingTemplate = _projectTemplate.Id == 0
                ? new int[0]
                : ProjectDataManager.GetProjectsUsedByTemplate(_projectTemplate.Id).ToArray();

            ProjectTemplate saved = ProjectDataManager.SaveProjectTemplate(_projectTemplate, projectsUsingTemplate);

            if (_workflows != null)
            {
                var keptIds = new HashSet<int>(_workflows.Where(w => w.Id != 0).Select(w => w.Id));
                foreach (WorkflowDefinition existing in WorkflowDataManager.GetAllWorkflowsInProjectTemplate(saved.Id))
                {
                    if (!keptIds.Contains(existing.Id))
                    {
                        WorkflowDataManager.DeleteWorkflow(existing);
                    }
                }
                foreach (WorkflowDefinition workflow in _workflows)
                {
                    workflow.ProjectTemplateId = saved.Id;
                    WorkflowDataManager.SaveWorkflowByMerging(workflow);
                }
            }

            GetNHibernateHelper().RegisterAfterCommitCommand(new ReloadProjectTemplateAfterCommitCommand(saved.Id));
            _Log.InfoFormat("Project template {0} saved ({1} projects use it)", saved.Id, projectsUsingTemplate.Length);
        }

        /// <summary>
        /// Creates and saves the template of a project that is being created from a project
        /// configuration (ServerProjectManager.CreateProject). The template starts as a copy of the
        /// default template, owned by the project, as a new project without a template gets in
        /// ServerProjectManager.SaveProject; ProjectConfigTransfer carries nothing else that the
        /// server reads. Runs in the caller's session; the caller attaches the template to the
        /// project.
        /// </summary>
        public static ProjectTemplate CreateProjectTemplate(int _customerId, int _projectId, ProjectConfigTransfer _projectConfig, ProjectConfigImportSettings _settings)
        {
            // The lazy NotificationTemplates collection is loaded first so the copy includes it.
            NHibernateUtil.Initialize(ProjectCache.Instance.GetDefaultBareProjectTemplate().NotificationTemplates);
            ProjectTemplate projectTemplate = ProjectCache.Instance.GetDefaultBareProjectTemplate().GetTransientCopy(ConfigCacheDataManager.GetLongStringData);
            projectTemplate.Id = 0;
            projectTemplate.IsDefault = false;
            projectTemplate.OwnerProjectId = _projectId;

            ProjectTemplate saved = ProjectDataManager.SaveProjectTemplate(projectTemplate, new int[0]);
            saved.AfterLoad();
            _Log.InfoFormat("Project template {0} created for project {1} of customer {2}", saved.Id, _projectId, _customerId);
            return saved;
        }

        /// <summary>
        /// Imports a project configuration into an existing project (ProjectManager.ImportProjectConfig,
        /// after its permission check). As for CreateProjectTemplate, ProjectConfigTransfer and
        /// ProjectConfigImportSettings carry nothing that the server reads, so there is nothing to
        /// take over: the project is checked and the call is refused rather than reported as done.
        /// </summary>
        public static void ImportProjectConfig(int _projectId, ProjectConfigTransfer _projectConfig, ProjectConfigImportSettings _settings)
        {
            if (_projectConfig == null)
            {
                throw new ArgumentNullException(nameof(_projectConfig));
            }
            using (new ReadOnlySessionScope())
            {
                if (ProjectDataManager.GetProjectById(_projectId) == null)
                {
                    throw new aqua.Exceptions.ObjectNotFoundException("Project " + _projectId + " does not exist.");
                }
            }
            _Log.WarnFormat("Import of a project configuration into project {0} refused: the configuration carries no content the server reads", _projectId);
            throw new NotSupportedException("Importing a project configuration into an existing project is not supported: the configuration carries no content the server reads.");
        }

        #endregion

        #region Sub templates

        /// <summary>
        /// Replaces the sub templates of the project's folders. With a folder set, only the sub
        /// templates of those folders are touched (others in the list are ignored and others in
        /// the database kept); without, the project's sub templates become exactly the list.
        /// </summary>
        public static void SaveProjectSubTemplates(int _projectId, ProjectSubTemplates _subTemplates, ISet<int> _folderIdsToEdit = null)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            Project project = session.Get<Project>(_projectId);
            if (project == null)
            {
                throw new aqua.Exceptions.ObjectNotFoundException("Project " + _projectId + " does not exist.");
            }

            Func<int, bool> editable = folderId => _folderIdsToEdit == null || _folderIdsToEdit.Contains(folderId);
            List<ProjectSubTemplate> wanted = (_subTemplates != null ? _subTemplates.SubTemplates : new List<ProjectSubTemplate>())
                .Where(st => editable(st.FolderId))
                .ToList();
            var wantedByFolder = new Dictionary<int, ProjectSubTemplate>();
            foreach (ProjectSubTemplate st in wanted)
            {
                wantedByFolder[st.FolderId] = st;
            }

            // Folders whose sub template was removed from the list.
            ProjectSubTemplates existing = ProjectDataManager.GetProjectSubTemplates(session, _projectId);
            if (existing != null && existing.SubTemplates != null)
            {
                foreach (int folderId in existing.SubTemplates.Select(st => st.FolderId).Distinct().ToList())
                {
                    if (editable(folderId) && !wantedByFolder.ContainsKey(folderId))
                    {
                        ProjectDataManager.DeleteProjectSubTemplateInFolder(_projectId, folderId);
                    }
                }
            }

            foreach (ProjectSubTemplate st in wantedByFolder.Values)
            {
                st.ProjectId = _projectId;
                ProjectSubTemplate current = existing != null && existing.SubTemplates != null
                    ? existing.SubTemplates.FirstOrDefault(e => e.FolderId == st.FolderId)
                    : null;
                if (current != null && st.Id == 0)
                {
                    st.Id = current.Id;
                }
                if (st.Id == 0)
                {
                    session.Save(st);
                }
                else
                {
                    session.Merge(st);
                }
            }

            project.ProjectSubTemplatesVersion++;
            GetNHibernateHelper().RegisterAfterCommitCommand(new ReloadProjectSubTemplatesAfterCommitCommand(_projectId));
        }

        #endregion

        #region Field rules

        /// <summary>
        /// Stores the field rules as those of the template: a rule replaces the template's rule of
        /// the same item type.
        /// </summary>
        public static void SaveFieldRules(int _customerId, int _projectTemplateId, IList<FieldRules> _fieldRules)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            foreach (FieldRules rules in _fieldRules ?? new List<FieldRules>())
            {
                rules.ProjectTemplateId = _projectTemplateId;
                FieldRules existing = ProjectDataManager.GetFieldRulesByProjectTemplateAndObjectType(_projectTemplateId, rules.ObjectType);
                if (existing != null)
                {
                    rules.Id = existing.Id;
                    session.Evict(existing);
                    session.Merge(rules);
                }
                else
                {
                    rules.Id = 0;
                    session.Save(rules);
                }
            }
            GetNHibernateHelper().RegisterAfterCommitCommand(new ReloadProjectTemplateAfterCommitCommand(_projectTemplateId));
            _Log.DebugFormat("Field rules of project template {0} (customer {1}) saved", _projectTemplateId, _customerId);
        }

        /// <summary>
        /// Copies the field rules of the old template to the new project's template.
        /// </summary>
        public static void CopyFieldRulesToNewProject(int _customerId, ProjectTemplate _newProjectTemplate, int _oldProjectTemplateId)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            foreach (FieldRules rules in ProjectDataManager.GetFieldRulesByProjectTemplateIds(new List<int> { _oldProjectTemplateId }))
            {
                // Detached, the loaded row becomes the copy: a new id and the new template.
                session.Evict(rules);
                rules.Id = 0;
                rules.ProjectTemplateId = _newProjectTemplate.Id;
                session.Save(rules);
            }
            _Log.DebugFormat("Field rules of project template {0} copied to {1} (customer {2})", _oldProjectTemplateId, _newProjectTemplate.Id, _customerId);
        }

        #endregion

        #region Customization plugins

        /// <summary>
        /// The custom string plugins; loads them on first use.
        /// </summary>
        public static IList<IExternalCustomStringPlugin> GetExternalCustomStringPlugins()
        {
            lock (_PluginsLock)
            {
                if (_ExternalCustomStringPlugins == null)
                {
                    LoadCustomizationPlugins();
                }
                return _ExternalCustomStringPlugins.ToList();
            }
        }

        /// <summary>
        /// Scans the CustomizationPlugins directory for assemblies not loaded yet and adds an
        /// instance of each public type implementing IExternalCustomStringPlugin (parameterless
        /// constructor). Plugins loaded before stay.
        /// </summary>
        public static void LoadCustomizationPlugins()
        {
            lock (_PluginsLock)
            {
                if (_ExternalCustomStringPlugins == null)
                {
                    _ExternalCustomStringPlugins = new List<IExternalCustomStringPlugin>();
                }

                var dirProvider = ServiceLocator.ServiceProvider.GetRequiredService<IServerDirectoryHelper>();
                if (!Directory.Exists(dirProvider.CustomizationPluginsDirectory))
                {
                    return;
                }

                foreach (var fileInfo in new DirectoryInfo(dirProvider.CustomizationPluginsDirectory).GetFiles("*.dll"))
                {
                    try
                    {
                        var name = AssemblyName.GetAssemblyName(fileInfo.FullName);
                        if (AppDomain.CurrentDomain.GetAssemblies().Any(assembly => AssemblyName.ReferenceMatchesDefinition(name, assembly.GetName())))
                        {
                            continue;
                        }
                        _Log.DebugFormat("Loading customization plugin assembly {0}", name.FullName);

                        var assembly = Assembly.LoadFrom(fileInfo.FullName);
                        foreach (var type in assembly.GetTypes())
                        {
                            if (typeof(IExternalCustomStringPlugin).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface)
                            {
                                var constructor = type.GetConstructor(Type.EmptyTypes);
                                if (constructor == null)
                                {
                                    _Log.WarnFormat("Custom string plugin {0} has no parameterless constructor", type.FullName);
                                    continue;
                                }
                                _ExternalCustomStringPlugins.Add((IExternalCustomStringPlugin)constructor.Invoke(new object[0]));
                                _Log.InfoFormat("Custom string plugin loaded: {0}", type.FullName);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        _Log.Error(string.Format("Cannot load customization plugin assembly from file {0}", fileInfo.FullName), e);
                    }
                }
            }
        }

        #endregion

        private static INHibernateHelper GetNHibernateHelper()
        {
            return ServiceLocator.ServiceProvider.GetRequiredService<INHibernateHelper>();
        }
    }
}
