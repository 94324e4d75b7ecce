using System;
using System.Collections.Generic;
using System.Linq;
using aqua.DataAccess.Caching;
using aqua.CrossProject;
using aqua.DataAccess.DataFetch;
using aqua.Dto;
using aqua.Dto.ConfigCache;
using aqua.Dto.Customization;
using aqua.Dto.Dynamic;
using aqua.Dto.FolderCaching;
using aqua.Dto.RightsManagement;
using aqua.Dto.Tree;
using aqua.Exceptions;
using aqua.Transfer.ProjectConfig;
using aqua.Utils;
using aqua.Utils.Touples;
using log4net;
using NHibernate;
using NHibernate.Engine;

namespace aqua.DataAccess
{
    /// <summary>
    /// Queries on projects, their folders and templates. Every method works on the session of the
    /// current session scope (or the session given); values are passed as query parameters.
    /// Folders at the top of a project have the parent folder id 0.
    /// </summary>
    public class ProjectDataManager : IProjectDataManager
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ProjectDataManager));

        /// <summary>Separator of the parts of a folder path ("Project/Folder/Subfolder").</summary>
        public const char FolderPathSeparator = '/';

        #region projects

        /// <summary>The project, or null if there is none with that id.</summary>
        public static Project GetProjectById(int _projectId)
        {
            return GetProjectById(_projectId, false);
        }

        /// <summary>
        /// The project, or null if there is none with that id. With _eagerInitialization its
        /// template is loaded as well, so it can be used after the session is closed.
        /// </summary>
        public static Project GetProjectById(int _projectId, bool _eagerInitialization)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            Project project = session.Get<Project>(_projectId);
            if (project != null && _eagerInitialization)
            {
                NHibernateUtil.Initialize(project.ProjectTemplate);
            }
            return project;
        }

        /// <summary>The project with its plain data (name, customer, template reference).</summary>
        public static Project GetProjectInfoById(int _projectId)
        {
            return GetProjectById(_projectId, false);
        }

        /// <summary>A project with that name, or null.</summary>
        public static Project GetProjectByName(string _projectName)
        {
            return NHibernateHelper.GetCurrentSession()
                .CreateQuery("from Project p where p.Name = :name order by p.Id")
                .SetString("name", _projectName)
                .SetMaxResults(1)
                .List<Project>()
                .FirstOrDefault();
        }

        public static string GetProjectNameById(int _projectId)
        {
            return NHibernateHelper.GetCurrentSession()
                .CreateQuery("select p.Name from Project p where p.Id = :projectId")
                .SetInt32("projectId", _projectId)
                .UniqueResult<string>();
        }

        public static int GetCustomerIdForProject(int _projectId)
        {
            return NHibernateHelper.GetCurrentSession()
                .CreateQuery("select p.CustomerId from Project p where p.Id = :projectId")
                .SetInt32("projectId", _projectId)
                .UniqueResult<int>();
        }

        public static IList<Project> GetProjectsInCustomer(int _customerId)
        {
            return NHibernateHelper.GetCurrentSession()
                .CreateQuery("from Project p where p.CustomerId = :customerId order by p.Name")
                .SetInt32("customerId", _customerId)
                .List<Project>();
        }

        public static IList<Project> GetProjectsByIds(IList<int> _projectIds)
        {
            if (_projectIds == null || _projectIds.Count == 0)
            {
                return new List<Project>();
            }
            return NHibernateHelper.GetCurrentSession()
                .CreateQuery("from Project p where p.Id in (:projectIds)")
                .SetParameterList("projectIds", _projectIds.Distinct().ToList())
                .List<Project>();
        }

        public static IList<int> GetProjectIdsInCustomer(int _customerId)
        {
            return NHibernateHelper.GetCurrentSession()
                .CreateQuery("select p.Id from Project p where p.CustomerId = :customerId order by p.Id")
                .SetInt32("customerId", _customerId)
                .List<int>();
        }

        public static IList<string> GetProjectNamesInCustomer(int _customerId)
        {
            return NHibernateHelper.GetCurrentSession()
                .CreateQuery("select p.Name from Project p where p.CustomerId = :customerId order by p.Name")
                .SetInt32("customerId", _customerId)
                .List<string>();
        }

        /// <summary>Names of the projects of the customer by project id.</summary>
        public static IDictionary<int, string> GetProjectNamesAndIds(int _customerId)
        {
            var rows = NHibernateHelper.GetCurrentSession()
                .CreateQuery("select p.Id, p.Name from Project p where p.CustomerId = :customerId")
                .SetInt32("customerId", _customerId)
                .List<object[]>();
            return rows.ToDictionary(r => Convert.ToInt32(r[0]), r => (string)r[1]);
        }

        #endregion

        #region versions

        /// <summary>Version of the project template (0 if there is no such template).</summary>
        public static int GetProjectTemplateVersion(ISession _session, int _projectTemplateId)
        {
            return _session
                .CreateQuery("select t.Version from ProjectTemplate t where t.Id = :templateId")
                .SetInt32("templateId", _projectTemplateId)
                .UniqueResult<int>();
        }

        /// <summary>Version of the sub templates of the project (0 if there is no such project).</summary>
        public static int GetProjectSubTemplatesVersion(ISession _session, int _projectId)
        {
            return _session
                .CreateQuery("select p.ProjectSubTemplatesVersion from Project p where p.Id = :projectId")
                .SetInt32("projectId", _projectId)
                .UniqueResult<int>();
        }

        /// <summary>Version of the folder tree of the project; it grows with each folder change.</summary>
        public static int GetProjectTreeVersion(int _projectId)
        {
            return NHibernateHelper.GetCurrentSession()
                .CreateQuery("select p.ProjectTreeVersion from Project p where p.Id = :projectId")
                .SetInt32("projectId", _projectId)
                .UniqueResult<int>();
        }

        /// <summary>Version of the user assignments of the project.</summary>
        public static int GetProjectUsersVersion(int _projectId)
        {
            return NHibernateHelper.GetCurrentSession()
                .CreateQuery("select p.ProjectUsersVersion from Project p where p.Id = :projectId")
                .SetInt32("projectId", _projectId)
                .UniqueResult<int>();
        }

        #endregion

        #region templates

        public static int GetProjectTemplateIdByProject(int _projectId)
        {
            return NHibernateHelper.GetCurrentSession()
                .CreateQuery("select p.ProjectTemplate.Id from Project p where p.Id = :projectId")
                .SetInt32("projectId", _projectId)
                .UniqueResult<int>();
        }

        /// <summary>Id of the project that owns the template.</summary>
        public static int GetProjectTemplateOwnerProjectId(int _projectTemplateId)
        {
            return NHibernateHelper.GetCurrentSession()
                .CreateQuery("select t.OwnerProjectId from ProjectTemplate t where t.Id = :templateId")
                .SetInt32("templateId", _projectTemplateId)
                .UniqueResult<int>();
        }

        /// <summary>Ids of the projects that use the template.</summary>
        public static IList<int> GetProjectsUsedByTemplate(int _projectTemplateId)
        {
            return NHibernateHelper.GetCurrentSession()
                .CreateQuery("select p.Id from Project p where p.ProjectTemplate.Id = :templateId order by p.Id")
                .SetInt32("templateId", _projectTemplateId)
                .List<int>();
        }

        /// <summary>Names of the projects that use the template, the owner project first.</summary>
        public static IList<string> GetProjectNamesUsedByTemplate(int _projectTemplateId, int _ownerProjectId)
        {
            var rows = NHibernateHelper.GetCurrentSession()
                .CreateQuery("select p.Id, p.Name from Project p where p.ProjectTemplate.Id = :templateId order by p.Name")
                .SetInt32("templateId", _projectTemplateId)
                .List<object[]>();
            return rows.OrderBy(r => Convert.ToInt32(r[0]) == _ownerProjectId ? 0 : 1)
                .Select(r => (string)r[1])
                .ToList();
        }

        /// <summary>Ids of the templates used by the projects of the customer.</summary>
        public static IList<int> GetProjectTemplateIdsUsedInCustomer(int _customerId)
        {
            return NHibernateHelper.GetCurrentSession()
                .CreateQuery("select distinct p.ProjectTemplate.Id from Project p where p.CustomerId = :customerId")
                .SetInt32("customerId", _customerId)
                .List<int>();
        }

        /// <summary>The template marked as default, or null.</summary>
        public static ProjectTemplate GetDefaultProjectTemplate()
        {
            return NHibernateHelper.GetCurrentSession()
                .CreateQuery("from ProjectTemplate t where t.IsDefault = :isDefault order by t.Id")
                .SetBoolean("isDefault", true)
                .SetMaxResults(1)
                .List<ProjectTemplate>()
                .FirstOrDefault();
        }

        /// <summary>
        /// Loads the template fresh from the database: an instance the session already holds is
        /// evicted first, so changes made in the session are not returned.
        /// </summary>
        public static ProjectTemplate EvictAndGetProjectTemplate(ISession _session, int _projectTemplateId)
        {
            ISessionImplementor implementor = _session.GetSessionImplementation();
            var persister = implementor.Factory.GetEntityPersister(typeof(ProjectTemplate).FullName);
            object existing = implementor.PersistenceContext.GetEntity(implementor.GenerateEntityKey(_projectTemplateId, persister));
            if (existing != null)
            {
                _session.Evict(existing);
            }
            return _session.Get<ProjectTemplate>(_projectTemplateId);
        }

        /// <summary>The sub templates of the project's folders.</summary>
        public static ProjectSubTemplates GetProjectSubTemplates(ISession _session, int _projectId)
        {
            return _session
                .CreateQuery("select p.ProjectSubTemplates from Project p where p.Id = :projectId")
                .SetInt32("projectId", _projectId)
                .UniqueResult<ProjectSubTemplates>() ?? new ProjectSubTemplates();
        }

        /// <summary>The custom fields that the project's template defines for the object type.</summary>
        public static IList<CustomField> GetCustomFields(ObjectType _objectType, int _projectId)
        {
            ProjectTemplate template = ProjectCache.Instance.GetCompleteProjectTemplateByProject(_projectId);
            BaseObjectTemplate objectTemplate = template?.GetBaseObjectTemplateByType(_objectType);
            if (objectTemplate == null || objectTemplate.CustomFields == null)
            {
                return new List<CustomField>();
            }
            return objectTemplate.CustomFields.ToList();
        }

        #endregion

        #region folders

        /// <summary>The folder, or null.</summary>
        public static ProjectFolder GetProjectFolder(int _projectFolderId)
        {
            return NHibernateHelper.GetCurrentSession().Get<ProjectFolder>(_projectFolderId);
        }

        /// <summary>Throws FolderNotFoundException when the folder does not exist.</summary>
        public static void CheckExistenceOfProjectFolder(int _projectFolderId)
        {
            long count = NHibernateHelper.GetCurrentSession()
                .CreateQuery("select count(f.Id) from ProjectFolder f where f.Id = :folderId")
                .SetInt32("folderId", _projectFolderId)
                .UniqueResult<long>();
            if (count == 0)
            {
                throw new FolderNotFoundException(string.Format("The folder with id {0} does not exist.", _projectFolderId));
            }
        }

        /// <summary>All folders of the project, sorted by name in natural order ("F2" before "F10").</summary>
        public static IList<ProjectFolder> GetProjectFoldersByProjectIdNaturalSorted(int _projectId)
        {
            var folders = NHibernateHelper.GetCurrentSession()
                .CreateQuery("from ProjectFolder f where f.ProjectId = :projectId")
                .SetInt32("projectId", _projectId)
                .List<ProjectFolder>();
            return folders.OrderBy(f => f.Name, new NaturalSortComparer<string>()).ThenBy(f => f.Id).ToList();
        }

        /// <summary>Names of the folders directly below the parent folder (0 = top of the project).</summary>
        public static IList<string> GetProjectFolderNamesByParentId(int _parentFolderId, int _projectId)
        {
            return NHibernateHelper.GetCurrentSession()
                .CreateQuery("select f.Name from ProjectFolder f where f.ProjectId = :projectId and f.ParentProjectFolderId = :parentId")
                .SetInt32("projectId", _projectId)
                .SetInt32("parentId", _parentFolderId)
                .List<string>();
        }

        /// <summary>
        /// True if no other folder below the same parent has the new name (folder names are
        /// unique among siblings).
        /// </summary>
        public static bool IsRenamePossible(int _projectId, int _parentFolderId, int _folderId, string _newName)
        {
            long count = NHibernateHelper.GetCurrentSession()
                .CreateQuery("select count(f.Id) from ProjectFolder f where f.ProjectId = :projectId and f.ParentProjectFolderId = :parentId and f.Name = :name and f.Id <> :folderId")
                .SetInt32("projectId", _projectId)
                .SetInt32("parentId", _parentFolderId)
                .SetString("name", _newName)
                .SetInt32("folderId", _folderId)
                .UniqueResult<long>();
            return count == 0;
        }

        /// <summary>"Project/Folder/Subfolder" for the folder; the project name alone for folder 0.</summary>
        public static string GetFolderPath(int _projectId, int _folderId)
        {
            return GetFolderPath(GetProjectNameById(_projectId), _folderId);
        }

        /// <summary>"Project/Folder/Subfolder" for the folder; the project name alone for folder 0.</summary>
        public static string GetFolderPath(string _projectName, int _folderId)
        {
            var names = new List<string>();
            var visited = new HashSet<int>();
            int folderId = _folderId;
            while (folderId != 0 && visited.Add(folderId))
            {
                ProjectFolder folder = GetProjectFolder(folderId);
                if (folder == null)
                {
                    break;
                }
                names.Insert(0, folder.Name);
                folderId = folder.ParentProjectFolderId;
            }
            names.Insert(0, _projectName);
            return string.Join(FolderPathSeparator.ToString(), names);
        }

        #endregion

        #region folder content

        /// <summary>
        /// The items of the object types in the part of the project the data fetch info names,
        /// in the recycle bin or not.
        /// </summary>
        public static IList<aquaThinBaseObject> GetProjectFolderContent(IDataFetchProjectInfo _dataFetchProjectInfo, ObjectType[] _objectTypes, bool _inRecycleBin)
        {
            if (_dataFetchProjectInfo == null || _objectTypes == null || _objectTypes.Length == 0)
            {
                return new List<aquaThinBaseObject>();
            }
            var parameters = new List<Pair<string, object>>();
            string hql = "from aquaThinBaseObject bo where bo.InRecycleBin = :inRecycleBin and bo.ObjectType in (:objectTypes) and ("
                + _dataFetchProjectInfo.GenerateProjectFolderWhereClauseEntry(parameters, "bo", "pf_") + ") order by bo.Id";
            IQuery query = NHibernateHelper.GetCurrentSession().CreateQuery(hql)
                .SetBoolean("inRecycleBin", _inRecycleBin)
                .SetParameterList("objectTypes", _objectTypes.Distinct().ToList());
            foreach (var parameter in parameters)
            {
                BaseObjectDataFetchManager.SetParameterValue(query, parameter);
            }
            return query.List<aquaThinBaseObject>();
        }

        /// <summary>The items of the object types in that part of the project that are not in the recycle bin.</summary>
        public static IList<aquaThinBaseObject> GetProjectFolderContent(IDataFetchProjectInfo _dataFetchProjectInfo, ObjectType[] _objectTypes)
        {
            return GetProjectFolderContent(_dataFetchProjectInfo, _objectTypes, false);
        }

        /// <summary>
        /// Number of items of the object type (not in the recycle bin) in the part of the project
        /// the data fetch info names; 0 without such info (no access).
        /// </summary>
        public static int GetElementCountForProjectFolders(ObjectType _objectType, IDataFetchProjectInfo _dataFetchProjectInfo)
        {
            if (_dataFetchProjectInfo == null)
            {
                return 0;
            }
            var parameters = new List<Pair<string, object>>();
            string hql = "select count(bo.Id) from aquaThinBaseObject bo where bo.InRecycleBin = :inRecycleBin and bo.ObjectType = :objectType and ("
                + _dataFetchProjectInfo.GenerateProjectFolderWhereClauseEntry(parameters, "bo", "pf_") + ")";
            IQuery query = NHibernateHelper.GetCurrentSession().CreateQuery(hql)
                .SetBoolean("inRecycleBin", false)
                .SetParameter("objectType", _objectType);
            foreach (var parameter in parameters)
            {
                BaseObjectDataFetchManager.SetParameterValue(query, parameter);
            }
            return Convert.ToInt32(query.UniqueResult());
        }

        #endregion

        #region paths, folders and assignments

        /// <summary>
        /// Resolves "Project/Folder/Subfolder": the folder id (0 for the project itself) and the
        /// id of its parent folder; -1 for a folder that does not exist, and for its parent unless
        /// only the last part of the path is missing.
        /// </summary>
        public static void GetProjectFolderByPath(string _path, out int _parentFolderId, out int _folderId)
        {
            ResolveFolderPath(_path, out _parentFolderId, out _folderId);
        }

        private static int ResolveFolderPath(string _path, out int _parentFolderId, out int _folderId)
        {
            _parentFolderId = -1;
            _folderId = -1;
            if (string.IsNullOrWhiteSpace(_path))
            {
                return -1;
            }
            string[] parts = _path.Split(new[] { FolderPathSeparator }, StringSplitOptions.RemoveEmptyEntries);
            Project project = parts.Length > 0 ? GetProjectByName(parts[0].Trim()) : null;
            if (project == null)
            {
                return -1;
            }
            int parentId = 0;
            int folderId = 0;
            for (int i = 1; i < parts.Length; i++)
            {
                parentId = folderId;
                IList<int> ids = NHibernateHelper.GetCurrentSession()
                    .CreateQuery("select f.Id from ProjectFolder f where f.ProjectId = :projectId and f.ParentProjectFolderId = :parentId and f.Name = :name order by f.Id")
                    .SetInt32("projectId", project.Id)
                    .SetInt32("parentId", parentId)
                    .SetString("name", parts[i].Trim())
                    .List<int>();
                if (ids.Count == 0)
                {
                    _parentFolderId = i == parts.Length - 1 ? parentId : -1;
                    return project.Id;
                }
                folderId = ids[0];
            }
            _parentFolderId = parentId;
            _folderId = folderId;
            return project.Id;
        }

        /// <summary>
        /// Copies the folders below the source folder (0 = the whole project) into the target
        /// folder of the target project, keeping names and nesting, and returns the target folder
        /// id of each source folder, the source folder included. With isCopyingBetweenProjects
        /// (or "create the target folder") a source folder other than 0 is itself copied as a new
        /// folder below the target folder; otherwise its content goes directly into the target
        /// folder. Each new folder is announced to the folder tree cache, which raises the tree
        /// version of the target project.
        /// </summary>
        public static IDictionary<int, int> CopyTreeStructure(int _customerId, int _srcProjectId, int _srcFolderId, int _dstProjectId, int _dstFolderId, bool isCopyingBetweenProjects)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            var childrenByParent = GetProjectFoldersByProjectIdNaturalSorted(_srcProjectId).ToLookup(f => f.ParentProjectFolderId);
            var mapping = new Dictionary<int, int>();

            int rootTargetId = _dstFolderId;
            if (_srcFolderId != 0 && isCopyingBetweenProjects)
            {
                ProjectFolder source = GetProjectFolder(_srcFolderId);
                if (source == null)
                {
                    throw new FolderNotFoundException(string.Format("The folder with id {0} does not exist.", _srcFolderId));
                }
                rootTargetId = CreateFolderCopy(session, _customerId, source.Name, _dstProjectId, _dstFolderId);
            }
            mapping[_srcFolderId] = rootTargetId;

            var pending = new Queue<int>();
            pending.Enqueue(_srcFolderId);
            while (pending.Count > 0)
            {
                int sourceParentId = pending.Dequeue();
                foreach (ProjectFolder child in childrenByParent[sourceParentId])
                {
                    if (mapping.ContainsKey(child.Id))
                    {
                        continue;
                    }
                    mapping[child.Id] = CreateFolderCopy(session, _customerId, child.Name, _dstProjectId, mapping[sourceParentId]);
                    pending.Enqueue(child.Id);
                }
            }
            return mapping;
        }

        private static int CreateFolderCopy(ISession _session, int _customerId, string _name, int _projectId, int _parentFolderId)
        {
            var folder = new ProjectFolder
            {
                Name = _name,
                ProjectId = _projectId,
                ParentProjectFolderId = _parentFolderId
            };
            _session.Save(folder);
            ProjectTreeCache.Instance.AcceptNewFolder(_customerId, folder);
            return folder.Id;
        }

        /// <summary>The user's assignment to the project (any folder, any role), or null.</summary>
        public static ProjectUserAssignment GetProjectUserAssignment(int _projectId, User _user)
        {
            return NHibernateHelper.GetCurrentSession()
                .CreateQuery("from ProjectUserAssignment a where a.ProjectId = :projectId and a.User.Id = :userId order by a.Id")
                .SetInt32("projectId", _projectId)
                .SetInt32("userId", _user.Id)
                .SetMaxResults(1)
                .List<ProjectUserAssignment>()
                .FirstOrDefault();
        }

        /// <summary>Deletes the folder row; the folder tree version of the project is increased.</summary>
        public static void DeleteProjectFolder(ProjectFolder _folder)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            session.Delete(_folder);
            Project project = session.Get<Project>(_folder.ProjectId);
            if (project != null)
            {
                project.IncreaseProjectTreeVersion();
            }
        }

        /// <summary>
        /// Deletes the sub template of the folder and raises the sub templates version of the
        /// project; false when the folder has no sub template.
        /// </summary>
        public static bool DeleteProjectSubTemplateInFolder(int _projectId, int _folderId)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            Project project = session.Get<Project>(_projectId);
            if (project == null)
            {
                return false;
            }
            var toDelete = new List<ProjectSubTemplate>();
            if (project.ProjectSubTemplates != null && project.ProjectSubTemplates.SubTemplates != null)
            {
                toDelete.AddRange(project.ProjectSubTemplates.SubTemplates.Where(st => st.FolderId == _folderId));
                foreach (ProjectSubTemplate subTemplate in toDelete)
                {
                    project.ProjectSubTemplates.SubTemplates.Remove(subTemplate);
                }
            }
            if (toDelete.Count == 0)
            {
                toDelete.AddRange(session.CreateQuery("from ProjectSubTemplate st where st.ProjectId = :projectId and st.FolderId = :folderId")
                    .SetInt32("projectId", _projectId)
                    .SetInt32("folderId", _folderId)
                    .List<ProjectSubTemplate>());
            }
            if (toDelete.Count == 0)
            {
                return false;
            }
            foreach (ProjectSubTemplate subTemplate in toDelete)
            {
                session.Delete(subTemplate);
            }
            project.ProjectSubTemplatesVersion++;
            return true;
        }

        /// <summary>The names of the custom fields of the object type by custom property (e.g. "CustomText01" to "Risk").</summary>
        public static Dictionary<string, string> GetCustomPropertyToNameMapping(int _projectId, ObjectType _objectType)
        {
            var result = new Dictionary<string, string>();
            foreach (CustomField field in GetCustomFields(_objectType, _projectId))
            {
                if (!string.IsNullOrEmpty(field.CustomProperty) && !result.ContainsKey(field.CustomProperty))
                {
                    result.Add(field.CustomProperty, Convert.ToString(field.Name));
                }
            }
            return result;
        }

        #endregion

        #region template saving, conversion configurations, field rules and item names

        /// <summary>
        /// Saves the project template (a new one is inserted, an existing one merged and its
        /// version raised) and raises the folder tree version of the given projects, so their
        /// cached templates are rebuilt. Returns the persistent template.
        /// </summary>
        public static ProjectTemplate SaveProjectTemplate(ProjectTemplate _projectTemplate, int[] _projectIdsToUpdate)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            ProjectTemplate saved;
            if (_projectTemplate.Id == 0)
            {
                session.Save(_projectTemplate);
                saved = _projectTemplate;
            }
            else
            {
                _projectTemplate.Version++;
                saved = (ProjectTemplate)session.Merge(_projectTemplate);
            }
            if (_projectIdsToUpdate != null)
            {
                foreach (int projectId in _projectIdsToUpdate.Distinct())
                {
                    Project project = session.Get<Project>(projectId);
                    if (project != null)
                    {
                        project.IncreaseProjectTreeVersion();
                    }
                }
            }
            return saved;
        }

        /// <summary>The conversion configuration used for moves and copies from the source to the target project, or null.</summary>
        public static ConversionConfiguration GetConversionConfiguration(int _sourceProjectId, int _targetProjectId)
        {
            return NHibernateHelper.GetCurrentSession()
                .CreateQuery("from ConversionConfiguration c where c.SourceProjectId = :sourceProjectId and c.TargetProjectId = :targetProjectId order by c.Id desc")
                .SetInt32("sourceProjectId", _sourceProjectId)
                .SetInt32("targetProjectId", _targetProjectId)
                .SetMaxResults(1)
                .List<ConversionConfiguration>()
                .FirstOrDefault();
        }

        /// <summary>
        /// Stores the configuration as the one of its source and target project: an existing
        /// configuration of the pair is replaced.
        /// </summary>
        public static void SaveConversionConfiguration(ConversionConfiguration _conversionConfiguration)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            ConversionConfiguration existing = GetConversionConfiguration(_conversionConfiguration.SourceProjectId, _conversionConfiguration.TargetProjectId);
            if (existing != null && existing.Id != _conversionConfiguration.Id)
            {
                _conversionConfiguration.Id = existing.Id;
                session.Evict(existing);
            }
            if (_conversionConfiguration.Id == 0)
            {
                session.Save(_conversionConfiguration);
            }
            else
            {
                session.Merge(_conversionConfiguration);
            }
        }

        /// <summary>The field rules with the given ids.</summary>
        public static IList<FieldRules> GetFieldRules(IList<int> _fieldRulesIds)
        {
            if (_fieldRulesIds == null || _fieldRulesIds.Count == 0)
            {
                return new List<FieldRules>();
            }
            ISession session = NHibernateHelper.GetCurrentSession();
            var result = new List<FieldRules>();
            foreach (IList<int> part in Chunk(_fieldRulesIds.Distinct().ToList()))
            {
                result.AddRange(session.CreateQuery("from FieldRules r where r.Id in (:ids)")
                    .SetParameterList("ids", part)
                    .List<FieldRules>());
            }
            return result;
        }

        /// <summary>The field rules of the project templates (all item types).</summary>
        public static IList<FieldRules> GetFieldRulesByProjectTemplateIds(IList<int> _projectTemplateIds)
        {
            if (_projectTemplateIds == null || _projectTemplateIds.Count == 0)
            {
                return new List<FieldRules>();
            }
            ISession session = NHibernateHelper.GetCurrentSession();
            var result = new List<FieldRules>();
            foreach (IList<int> part in Chunk(_projectTemplateIds.Distinct().ToList()))
            {
                result.AddRange(session.CreateQuery("from FieldRules r where r.ProjectTemplateId in (:templateIds)")
                    .SetParameterList("templateIds", part)
                    .List<FieldRules>());
            }
            return result;
        }

        /// <summary>The field rules of the project template for the item type, or null.</summary>
        public static FieldRules GetFieldRulesByProjectTemplateAndObjectType(int _projectTemplateId, ObjectType _objectType)
        {
            return NHibernateHelper.GetCurrentSession()
                .CreateQuery("from FieldRules r where r.ProjectTemplateId = :templateId and r.ObjectType = :objectType order by r.Id")
                .SetInt32("templateId", _projectTemplateId)
                .SetParameter("objectType", _objectType)
                .SetMaxResults(1)
                .List<FieldRules>()
                .FirstOrDefault();
        }

        /// <summary>The item name dictionaries (customer specific names of the item types) of the current database.</summary>
        public static List<ItemNameDict> GetAllItemNameDicts()
        {
            return NHibernateHelper.GetCurrentSession()
                .CreateQuery("from ItemNameDict d order by d.Id")
                .List<ItemNameDict>()
                .ToList();
        }

        List<ItemNameDict> IProjectDataManager.GetAllItemNameDicts()
        {
            return GetAllItemNameDicts();
        }

        IList<CustomField> IProjectDataManager.GetCustomFields(ObjectType _objectType, int _projectId)
        {
            return GetCustomFields(_objectType, _projectId);
        }

        #endregion

        #region roles

        /// <summary>
        /// Deletes each role to delete: the project assignments with that role get the
        /// replacement role (or are removed when there is none), the project of each changed
        /// assignment is added to _changedProjectIds (project id to project id), and the role
        /// itself is deleted.
        /// </summary>
        public static void ReplaceProjectRoles(IList<RoleReplacement> _rolesToDelete, IDictionary<int, int> _changedProjectIds)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            foreach (RoleReplacement replacement in _rolesToDelete)
            {
                if (replacement == null || replacement.RoleToDelete == null)
                {
                    continue;
                }
                Role replacementRole = replacement.ReplacementRole == null ? null : session.Get<Role>(replacement.ReplacementRole.Id);
                IList<ProjectUserAssignment> assignments = session
                    .CreateQuery("from ProjectUserAssignment a where a.Role.Id = :roleId")
                    .SetInt32("roleId", replacement.RoleToDelete.Id)
                    .List<ProjectUserAssignment>();
                foreach (ProjectUserAssignment assignment in assignments)
                {
                    if (replacementRole == null)
                    {
                        session.Delete(assignment);
                    }
                    else
                    {
                        assignment.Role = replacementRole;
                        session.SaveOrUpdate(assignment);
                    }
                    _changedProjectIds[assignment.ProjectId] = assignment.ProjectId;
                }
                Role toDelete = session.Get<Role>(replacement.RoleToDelete.Id);
                if (toDelete != null)
                {
                    session.Delete(toDelete);
                }
            }
        }

        #endregion

        #region favourites

        /// <summary>The projects the user marked as favourites.</summary>
        public static IList<ProjectFavourite> GetProjectFavourites(int _userId)
        {
            return NHibernateHelper.GetCurrentSession()
                .CreateQuery("from ProjectFavourite f where f.UserId = :userId order by f.Id")
                .SetInt32("userId", _userId)
                .List<ProjectFavourite>();
        }

        /// <summary>Marks the projects as favourites of the user; projects already marked are left as they are.</summary>
        public static void AddProjectFavourites(int _userId, IList<int> _projectIds)
        {
            if (_projectIds == null || _projectIds.Count == 0)
            {
                return;
            }
            ISession session = NHibernateHelper.GetCurrentSession();
            var existing = new HashSet<int>(GetProjectFavourites(_userId).Select(f => f.ProjectId));
            foreach (int projectId in _projectIds.Distinct())
            {
                if (existing.Add(projectId))
                {
                    session.Save(new ProjectFavourite { UserId = _userId, ProjectId = projectId });
                }
            }
            session.Flush();
        }

        /// <summary>Removes the projects from the favourites of the user.</summary>
        public static void DeleteProjectFavourites(int _userId, IList<int> _projectIds)
        {
            if (_projectIds == null || _projectIds.Count == 0)
            {
                return;
            }
            ISession session = NHibernateHelper.GetCurrentSession();
            foreach (IList<int> part in Chunk(_projectIds.Distinct().ToList()))
            {
                session.CreateQuery("delete from ProjectFavourite f where f.UserId = :userId and f.ProjectId in (:projectIds)")
                    .SetInt32("userId", _userId)
                    .SetParameterList("projectIds", part)
                    .ExecuteUpdate();
            }
        }

        /// <summary>The folders the user marked as favourites.</summary>
        public static IList<ProjectFolderFavourite> GetProjectFolderFavourites(int _userId)
        {
            return NHibernateHelper.GetCurrentSession()
                .CreateQuery("from ProjectFolderFavourite f where f.UserId = :userId order by f.Id")
                .SetInt32("userId", _userId)
                .List<ProjectFolderFavourite>();
        }

        /// <summary>Removes the favourites (of all users) of the given folders of the project.</summary>
        public static void DeleteProjectFolderFavourites(int _projectId, IList<int> _folderIds)
        {
            if (_folderIds == null || _folderIds.Count == 0)
            {
                return;
            }
            ISession session = NHibernateHelper.GetCurrentSession();
            foreach (IList<int> part in Chunk(_folderIds.Distinct().ToList()))
            {
                session.CreateQuery("delete from ProjectFolderFavourite f where f.ProjectId = :projectId and f.FolderId in (:folderIds)")
                    .SetInt32("projectId", _projectId)
                    .SetParameterList("folderIds", part)
                    .ExecuteUpdate();
            }
        }

        private static IEnumerable<IList<int>> Chunk(IList<int> _ids)
        {
            int max = Util.SafeInClauseWrapper.DefaultMaxElementCountInClause;
            for (int i = 0; i < _ids.Count; i += max)
            {
                yield return _ids.Skip(i).Take(max).ToList();
            }
        }

        #endregion
    }
}
