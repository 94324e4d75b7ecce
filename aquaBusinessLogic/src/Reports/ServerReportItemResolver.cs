/*
 * Resolves ids, enum values and entity references found while building reports into display text
 * on the server side, using a project and its complete template loaded once in the constructor.
 * Enum names are localized through TypeStringHelper with the culture chosen at construction.
 * Folder and project names come from ProjectDataManager. User and sprint names are read through
 * the current NHibernate session, which is made to load the entity when only a lazy proxy is at
 * hand. Field-title lookups build a ReferenceFieldSet from the template on first use and keep it
 * for later calls, while picture handling returns text unchanged and produces no screenshot image.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using aqua.DataAccess;
using aqua.Dto;
using aqua.Dto.Agile;
using aqua.Dto.Attachments;
using aqua.Dto.Customization;
using aqua.Dto.Reports;
using aqua.Dto.Tree;
using aqua.Fields;
using aqua.Utils;
using aqua.DataAccess.Caching;
using aqua.LazyLoadSupport;

namespace aqua.BusinessLogic.Reports
{
    public abstract class ServerReportItemResolver : IReportItemResolver
    {
        /// <summary>
        /// Loaded with its folders; GetFolderPath reuses it without another cache call when the
        /// requested project id matches.
        /// </summary>
        private Project _Project;
        // for projects with empty culture dom is returning missing or empty 
        // culture name. then we fall back to invariant culture
        private CultureInfo _Culture;
        private ReferenceFieldSet _ReferenceFieldSet;
        private readonly ProjectTemplate _projectTemplate;

        public ServerReportItemResolver(int _projectId, string _cultureName)
        {
            // If the name is null or not a known culture, _Culture stays null.
            if (_cultureName != null)
            {
                try
                {
                    // GetCultureInfo throws an ArgumentException (CultureNotFoundException derives
                    // from it) for unknown names, and the catch swallows it so construction still
                    // succeeds.
                    _Culture = CultureInfo.GetCultureInfo(_cultureName);
                }
                catch (ArgumentException) { }
            }

            _Project = ProjectCache.Instance.GetProjectById(_projectId, ProjectContainers.Folders);
            // The template is the complete one for the project rather than one resolved for a
            // folder.
            _projectTemplate = ProjectCache.Instance.GetCompleteProjectTemplateByProject(_projectId);
        }
        #region IReportItemResolver Members

        public string GetFolderName(int _projectId, int _folderId)
        {
            // Folder id 0 means no folder, so the project name is returned instead; an unknown
            // folder, or id 0 for both, yields an empty string rather than null.
            if (_folderId != 0)
            {
                ProjectFolder projectFolder = ProjectDataManager.GetProjectFolder(_folderId);
                if (projectFolder != null)
                {
                    return projectFolder.Name;
                }
            }
            else
            {
                // this is true when none of the requirements is within a folder
                // this is usually the case for a servered report
                if (_projectId != 0)
                {
                    return ProjectDataManager.GetProjectNameById(_projectId);
                }
            }
            return "";
        }

        public string GetFolderPath(int _projectId, int _folderId)
        {
            Project project = _Project;
            // Reuses the project loaded in the constructor when the ids match; otherwise another
            // project is fetched without containers, since only its name is needed.
            if (_projectId != _Project.Id)
            {
                project = ProjectCache.Instance.GetProjectById(_projectId, ProjectContainers.None);
            }

            return ProjectDataManager.GetFolderPath(project.Name, _folderId);
        }

        // path of the folder relative to the given base folder
        public string GetRelativeFolderPath(int _projectId, int _folderId, int _baseProjectId, int _baseFolderId)
        {
            string folderPath = GetFolderPath(_projectId, _folderId);
            string basePath = GetFolderPath(_baseProjectId, _baseFolderId);

            // Drops the base path and one separator character, so a folder path of 9 characters
            // under a base path of 5 yields its last 3 characters; the folder path must start with
            // the base path plus a separator, and Substring throws when it is shorter than the
            // base path plus one.
            string relativeFolderPath = folderPath.Substring(basePath.Length + 1);

            return relativeFolderPath;
        }

        public string GetValueName(int _valueId)
        {
            // The template comes through GetProjectTemplate, so a subclass override changes the
            // source; an unknown value id gives null.
            FieldValue fieldValue = GetProjectTemplate().GetFieldValue(_valueId);

            if (fieldValue == null) return null;

            return fieldValue.Name;
        }

        public string GetTestStepTypeName(StepType _stepType)
        {
            return TypeStringHelper.GetName(_stepType, _Culture);
        }

        public string GetTestJobExecutionStatusName(TestJobExecutionStatus _status)
        {
            return TypeStringHelper.GetName(_status, _Culture);
        }

        public string GetTestStepExecutionStatusName(TestStepExecutionStatus _status)
        {
            return TypeStringHelper.GetName(_status, _Culture);
        }

        public string GetEnclosureTypeName(EnclosureType  _type)
        {
            return TypeStringHelper.GetName(_type, _Culture);
        }

        public string GetTimeUnitName(TimeUnit  _unit)
        {
            return TypeStringHelper.GetName(_unit, _Culture);
        }

        public string GetRequirementCoverageName(RequirementCoverage _coverage)
        {
            return TypeStringHelper.GetName(_coverage, _Culture);
        }

        public string GetTestCaseExecutionStatusName(TestCaseRunStatus? _executionStatus)
        {
            // A missing status maps to null instead of a name.
            if (_executionStatus == null) return null;

            return TypeStringHelper.GetName((TestCaseRunStatus)_executionStatus, _Culture);
        }

        public string GetTestScenarioExecutionStatusName(TestScenarioRunStatus? _executionStatus)
        {
            if (_executionStatus == null) return null;

            return TypeStringHelper.GetName((TestScenarioRunStatus)_executionStatus, _Culture);
        }

        public string GetHierarchyStatusName(HierarchyStatus _status)
        {
            // Unlike the other enum lookups, this one passes no culture to the helper.
            return TypeStringHelper.GetName(_status);
        }

        /// <summary>
        /// Virtual so subclasses can supply another template; GetValueName,
        /// GetFieldPropertyNameByBaseObjectPropertyName and GetTitleByByBaseObjectPropertyName all
        /// read the template through this method.
        /// </summary>
        public virtual ProjectTemplate GetProjectTemplate()
        {
            return _projectTemplate;
        }

        public string GetUserName(User _u)
        {
            // A lazy proxy may not have its data loaded, so the user is fetched by id from the
            // current session instead of being read directly.
            if (_u is ILazyLoadProxy)
            {
                var session = NHibernateHelper.GetCurrentSession();
                var reloadUser = session.Get<User>(_u.Id);
                // If the session hands back the same proxy, evicting it lets the second Get load
                // the entity anew instead of returning the cached proxy.
                if (reloadUser is ILazyLoadProxy)
                {
                    session.Evict(reloadUser);
                    reloadUser = session.Get<User>(_u.Id);
                }

                // A user that no longer exists yields null.
                return reloadUser == null ? null : reloadUser.FullName;
            }
            else
            {
                return _u.FullName;
            }
        }

        public string GetSprintName(Sprint _s)
        {
            // Same proxy reload steps as GetUserName, applied to sprints; a sprint that is not a
            // proxy is read directly.
            if (_s is ILazyLoadProxy)
            {
                var session = NHibernateHelper.GetCurrentSession();
                var reloadSprint = session.Get<Sprint>(_s.Id);
                if (reloadSprint is ILazyLoadProxy)
                {
                    session.Evict(reloadSprint);
                    reloadSprint = session.Get<Sprint>(_s.Id);
                }

                return reloadSprint == null ? null : reloadSprint.Name;
            }
            else
            {
                return _s.Name;
            }
        }

        /// <summary>
        /// The server side leaves the text as it is; neither the screenshot list nor the flag is
        /// used.
        /// </summary>
        public string HandlePictures(string _text, IList<ScreenShotInfo> _screenShots, bool _useRealPictures)
        {
            return _text;
        }

        public Image GetScreenshotByHashcode(string _hashcode)
        {
            // No images are resolved on the server, so every hash code maps to null.
            return null;
        }

        public string GetUserNameById(int _userId)
        {
            // Loads by id directly, with the same evict-and-reload step when the session returns a
            // proxy; an unknown id gives null.
            var session = NHibernateHelper.GetCurrentSession();
            var user = session.Get<User>(_userId);
            if (user is ILazyLoadProxy)
            {
                session.Evict(user);
                user = session.Get<User>(_userId);
            }

            return user == null ? null : user.FullName;
        }

        public string GetDependencyType(DependencyType _type, bool _reverse)
        {
            return TypeStringHelper.GetName(_type, _reverse, false, _Culture);
        }

        #endregion

        #region IReportItemResolver Members


        /// <summary>
        /// Both multi-value methods are virtual and delegate to MultiValuesHelper, so a subclass
        /// overriding one should keep it consistent with the other.
        /// </summary>
        public virtual string FormatMultiValues(IList<int> _params)
        {
            return MultiValuesHelper.FormatMultiValues<int>(_params);
        }

        public virtual IList<int> ParseMultiValues(string _param)
        {
            return MultiValuesHelper.ParseMultiValues(_param);
        }

        public virtual string GetFieldPropertyNameByBaseObjectPropertyName(ObjectType _type, string _propertyName)
        {
            // Built once on the first call from the template at that time and reused afterwards; a
            // later change to what GetProjectTemplate returns is not picked up.
            if (_ReferenceFieldSet == null)
            {
                _ReferenceFieldSet = new ReferenceFieldSet(GetProjectTemplate());
            }

            AbstractField result = _ReferenceFieldSet.GetFieldByBaseObjectPropertyName(_propertyName, _type);

            // Null means no field matches this base-object property for the given object type.
            if (result == null)
            {
                return null;
            }
            else
            {
                return result.PropertyName;
            }
        }

        public virtual string GetTitleByByBaseObjectPropertyName(ObjectType _objectType, string _boPropertyName)
        {
            // Two-step lookup: base-object property to field property name, then field property
            // name to its title in the object type's template; null if either step finds nothing.
            string propertyName = GetFieldPropertyNameByBaseObjectPropertyName(_objectType, _boPropertyName);

            if (propertyName != null)
            {
                string fieldTitle = GetProjectTemplate().GetBaseObjectTemplateByType(_objectType).FieldPropertyNameToTitle(propertyName);
                if (fieldTitle != null)
                {
                    return fieldTitle;
                }
            }

            return null;
        }

        #endregion
    }
}
