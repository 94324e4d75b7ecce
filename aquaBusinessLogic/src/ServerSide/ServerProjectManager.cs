using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Web;
using FlexCel.Core;

using DevExpress.Data.Filtering;

using Microsoft.Extensions.DependencyInjection;

using NHibernate;
using NHibernate.Exceptions;
using NHibernate.Util;
using Polly;

using aqua.DataAccess;
using aqua.DataAccess.SignalR;
using aqua.DataAccess.Caching;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess.NHibernateSupport.CommitCommands;
using aqua.DataAccess.DataFetch;

using aqua.Utils;
using aqua.Logger;
using aqua.BusinessLogic;

using aqua.Dto;
using aqua.Dto.FolderCaching;
using aqua.Dto.Tree;
using aqua.Dto.Log;
using aqua.Dto.ProjectPlan;

using aqua.Dto.Resources.Meeting;


using aqua.Dto.Customization;
using aqua.Dto.ProjectPermissions;
using aqua.Dto.Interfaces;

using aqua.Dto.ConfigCache;
using aqua.Dto.ConfigCache.Wrapper;
using static aqua.Dto.ConfigCache.LongStringDataInfo;
using aqua.Dto.UserObjects;
using aqua.Dto.RightsManagement;
using aqua.Dto.Resources;

using aqua.SignalR.BackEnd;


using aqua.Exceptions;


using aqua.DI;
using aqua.Services.FolderTree;
using aqua.Transfer.ProjectConfig;

namespace aqua.BusinessLogic.ServerSide
{
	public static class ServerProjectManager
	{
		/// <summary>
		/// Gets the element count for project folder.
		/// </summary>
		/// <param name="_operationRights">The operation rights.</param>
		/// <param name="_projectId">The project id.</param>
		/// <param name="_projectFolderId">The project folder id.</param>
		/// <param name="_recursive">if set to <c>true</c> [recursive].</param>
		/// <returns></returns>
		public static ProjectFolderCounts GetElementCountForProjectFolder(UserRightsInCustomer _operationRights, int _projectId, int _projectFolderId, bool _recursive)
		{
			// -1 marks a type the caller may not view in any subfolder, which keeps it distinct
			// from a real count of 0.
			long numberOfDefects = -1; //number of Defects in the given folder
			long numberOfRequirements = -1; //number of Requirements in the given folder
			long numberOfTestCases = -1; //number of TestCases in the given folder
			long numberOfTestScenarios = -1; //number of TestScenarios in the given folder
			long numberOfScripts = -1; //number of Scripts in the given folder

			if (_operationRights.AllowViewContentAnySubfolder(_projectId, _projectFolderId, ObjectType.Defect) == PermissionCheckResult.Allowed)
			{
				IDataFetchProjectInfo dataFetch = BaseObjectDataFetchManagerAccessor.PrepareDataFetchProjectInfo(ObjectType.Defect, _projectId, _projectFolderId, _recursive, _operationRights);
				numberOfDefects = ProjectDataManager.GetElementCountForProjectFolders(ObjectType.Defect, dataFetch);
			}

			if (_operationRights.AllowViewContentAnySubfolder(_projectId, _projectFolderId, ObjectType.Requirement) == PermissionCheckResult.Allowed)
			{
				IDataFetchProjectInfo dataFetch = BaseObjectDataFetchManagerAccessor.PrepareDataFetchProjectInfo(ObjectType.Requirement, _projectId, _projectFolderId, _recursive, _operationRights);
				numberOfRequirements = ProjectDataManager.GetElementCountForProjectFolders(ObjectType.Requirement, dataFetch);
			}

			if (_operationRights.AllowViewContentAnySubfolder(_projectId, _projectFolderId, ObjectType.TestCase) == PermissionCheckResult.Allowed)
			{
				IDataFetchProjectInfo dataFetch = BaseObjectDataFetchManagerAccessor.PrepareDataFetchProjectInfo(ObjectType.TestCase, _projectId, _projectFolderId, _recursive, _operationRights);
				numberOfTestCases = ProjectDataManager.GetElementCountForProjectFolders(ObjectType.TestCase, dataFetch);
			}

			if (_operationRights.AllowViewContentAnySubfolder(_projectId, _projectFolderId, ObjectType.TestScenario) == PermissionCheckResult.Allowed)
			{
				IDataFetchProjectInfo dataFetch = BaseObjectDataFetchManagerAccessor.PrepareDataFetchProjectInfo(ObjectType.TestScenario, _projectId, _projectFolderId, _recursive, _operationRights);
				numberOfTestScenarios = ProjectDataManager.GetElementCountForProjectFolders(ObjectType.TestScenario, dataFetch);
			}

			if (_operationRights.AllowViewContentAnySubfolder(_projectId, _projectFolderId, ObjectType.Script) == PermissionCheckResult.Allowed)
			{
				IDataFetchProjectInfo dataFetch = BaseObjectDataFetchManagerAccessor.PrepareDataFetchProjectInfo(ObjectType.Script, _projectId, _projectFolderId, _recursive, _operationRights);
				numberOfScripts = ProjectDataManager.GetElementCountForProjectFolders(ObjectType.Script, dataFetch);
			}

			return new ProjectFolderCounts(_projectId, _projectFolderId, _recursive, numberOfDefects, numberOfRequirements, numberOfTestCases, numberOfTestScenarios, numberOfScripts);
		}

		/// <summary>
		/// Gets the element count for project folder.
		/// </summary>
		/// <param name="_projectId">The project id.</param>
		/// <param name="_projectFolderId">The project folder id.</param>
		/// <param name="_recursive">if set to <c>true</c> [recursive].</param>
		/// <returns></returns>
		public static ProjectFolderCounts GetElementCountForProjectFolder(int _projectId, int _projectFolderId, bool _recursive)
		{
			// No rights check here. One fetch info is shared by all five counts, so every type is
			// counted.
			IDataFetchProjectInfo dataFetch = BaseObjectDataFetchManagerAccessor.PrepareDataFetchProjectInfo(_projectId, _projectFolderId, _recursive);
			long numberOfDefects = ProjectDataManager.GetElementCountForProjectFolders(ObjectType.Defect, dataFetch);
			long numberOfRequirements = ProjectDataManager.GetElementCountForProjectFolders(ObjectType.Requirement, dataFetch);
			long numberOfTestCases = ProjectDataManager.GetElementCountForProjectFolders(ObjectType.TestCase, dataFetch);
			long numberOfTestScenarios = ProjectDataManager.GetElementCountForProjectFolders(ObjectType.TestScenario, dataFetch);
			long numberOfScripts = ProjectDataManager.GetElementCountForProjectFolders(ObjectType.Script, dataFetch);

			return new ProjectFolderCounts(_projectId, _projectFolderId, _recursive, numberOfDefects, numberOfRequirements, numberOfTestCases, numberOfTestScenarios, numberOfScripts);
		}


		/// <summary>
		/// Creates the project user admin assignment.
		/// </summary>
		/// <param name="_projectId">The project id.</param>
		/// <param name="_u">The user.</param>
		public static void CreateProjectUserAdminAssignment(int _projectId, User _u)
		{
			// Any existing assignment for this user in the project, whatever its role, makes the
			// call a no-op, so repeating it creates no duplicates.
			var projectUserAssignment = ProjectDataManager.GetProjectUserAssignment(_projectId, _u);
			if (projectUserAssignment != null)
			{
				return;
			}
			ISession s = NHibernateHelper.GetCurrentSession();
			var ua = new ProjectUserAssignment(_projectId, 0, _u, RightsManagementDataManager.GetDefaultProjectAdministratorRole());
			s.SaveOrUpdate(ua);
		}

		/// <summary>
		/// Saves the project.
		/// </summary>
		/// <param name="_project">The project.</param>
		/// <param name="_copyFromProjectId">The copy from project id.</param>
		/// <param name="_copyItems">if set to <c>true</c> [copy items].</param>
		/// <param name="_customerId">The customer id.</param>
		/// <param name="_userId">The user id.</param>
		/// <param name="_copyJobId">The copy job id.</param>
		/// <returns></returns>
		public static int SaveProject(
			Project _project, 
			int _copyFromProjectId, 
			bool _copyItems, 
			int _customerId, 
			int _userId,
			out int _copyJobId)
		{
			_copyJobId = 0;
			//provide an empty project object as _projectOptions when saving a new project
			var isProjectCreate = _project.Id == 0;
			int oldProjectTemplateId = 0;
			int oldCustomerId = 0;
			string oldName = null;

			//first check if this is a new project; if this is the case retrieve some old values and save them for later steps
			if (string.IsNullOrWhiteSpace(_project.Name)) { throw new Exception("Cannot create new project - project name is null or empty"); }

			if (!isProjectCreate)
			{
				// Old values are read in their own read-only scope before the write scope opens,
				// so they come from the stored row and not from the client-supplied object.
				using (new ReadOnlySessionScope())
				{
					// oldProjectTemplateId stays 0 unless an update arrives with a template whose
					// Id is 0. Only then is the template id check further down active.
					if (_project.ProjectTemplate != null && _project.ProjectTemplate.Id == 0)
						oldProjectTemplateId = ProjectDataManager.GetProjectTemplateIdByProject(_project.Id);
					oldCustomerId = ProjectDataManager.GetCustomerIdForProject(_project.Id);
					oldName = ProjectDataManager.GetProjectById(_project.Id).Name;
				}
			}

			using (ReadWriteSessionScope s = new ReadWriteSessionScope())
			{
				if (isProjectCreate)
				{
					IList<string> existingProjects = ProjectDataManager.GetProjectNamesInCustomer(_customerId);
					var maxProjects = ServiceLocator.ServiceProvider.GetRequiredService<IServerDescriptorManager>().GetServerDescriptor().MaximumNumberOfProjects;
					// The limit is inclusive. With a maximum of 10 and 10 existing projects,
					// another one is refused.
					if (existingProjects.Count >= maxProjects)
					{
						throw new ProjectMaxNumberReachedException(maxProjects);
					}

					// Names are compared with the list's default string equality, so two names
					// that differ only in case are both accepted.
					if (existingProjects.Contains(_project.Name))
					{
						throw new Exception("Cannot create new project - project with same name already exists: " + _project.Name);
					}
					
					_project.ProjectTreeVersion = 1;
					_project.ProjectUsersVersion = 1;
					_project.CustomerId = _customerId;

					if (_project.ProjectTemplate == null)
					{

						// The lazy NotificationTemplates collection is loaded first so the
						// transient copy includes it.
						NHibernateUtil.Initialize(ProjectCache.Instance.GetDefaultBareProjectTemplate().NotificationTemplates);
						var projectTemplate = ProjectCache.Instance.GetDefaultBareProjectTemplate().GetTransientCopy(ConfigCacheDataManager.GetLongStringData);

						// Id 0 makes the block below save this copy as a new template. IsDefault
						// false keeps the copy from acting as the default.
						projectTemplate.Id = 0;
						projectTemplate.IsDefault = false;

						_project.ProjectTemplate = projectTemplate;
					}
				}
				else //save project
				{
					//get cached customerId since this value is required later on; this is a read only operation (since the
					//project object is given from the client and not read from database)
					_project.CustomerId = oldCustomerId;
				}               

				//create a ProjectTemplate AFTER creating the POJO object but BEFORE storing the Project
				bool projectTemplateCreated = false;
				// The template must be persisted before the project so the project row can
				// reference it.
				if (_project.ProjectTemplate.Id == 0)
				{
					//customProperties are set together with ProjectTemplate - this won't be done in SaveProjectTemplate
					projectTemplateCreated = true;
					_project.ProjectTemplate = ProjectDataManager.SaveProjectTemplate(_project.ProjectTemplate, new int[0]);
					_project.ProjectTemplate.AfterLoad();
					
				}

				if (oldProjectTemplateId != 0 && _project.ProjectTemplate.Id != oldProjectTemplateId)
				{
					//theoretically this might happen when an update is done form the outside - calling the service interface always
					//sends the old projectTemplate Id on calling this method
					throw new NotImplementedException();
				}

				//store the project
				s.SaveOrUpdate(_project);

				//set project if for customproperties proactively since FK is created on SaveProjectTemplate
				if (projectTemplateCreated)
				{
					// The project Id only exists after SaveOrUpdate, so the owner link is set
					// afterwards and written on commit.
					_project.ProjectTemplate.OwnerProjectId = _project.Id;
					s.RegisterAfterCommitCommand(new ReloadProjectTemplateAfterCommitCommand(_project.ProjectTemplate.Id));
				}

				s.RegisterAfterCommitCommand(new ReloadProjectSubTemplatesAfterCommitCommand(_project.Id));

				var se = SignalRCachedContentChangedManager.GetInstanceInCallContext();
				var projectEvent = new CachedContentChangedProjectEntitySignalREvent(_customerId)
				{
					Created = isProjectCreate,
					ModifiedProjects = new[] {_project.Id}
				};
				se.RegisterEvent(projectEvent);

				//if new project, create full resync in the project tree by calling a SignalR-Event with new customer id
				if (isProjectCreate)
				{
					s.RegisterAfterCommitCommand(new FullResyncCachedProjectTreeAfterCommitCommand(_customerId, _project.Id));
					ServerOperationLogManager.SaveOperationLog(OperationLog.PrepareLogAdminProjectCreate(ServerOperationLogManager.LogUserResolver, _customerId, _project.Id));

					var u = UserDataManager.GetUserInfo(_userId);

					CreateProjectUserAdminAssignment(_project.Id, u);
					if ((_project.ProjectUsers != null) && (_project.ProjectUsers.ProjectUserAssignments != null))
					{
						foreach (var pua in _project.ProjectUsers.ProjectUserAssignments)
						{
							// The creating user already received the default project administrator
							// role above, so an assignment for that user in the incoming list is
							// skipped.
							if (pua.User.Id != _userId) //this is the (special) case of the project admin assignment
							{
								s.SaveOrUpdate(pua);
							}
						}
					}
				}
				else if (! String.Equals(oldName, _project.Name))
				{
					// A rename is logged only on update, when the stored name differs from the
					// submitted one.
					ServerOperationLogManager.SaveOperationLog(OperationLog.PrepareLogAdminProjectRename(ServerOperationLogManager.LogUserResolver, _customerId, _project.Id, oldName, _project.Name));
				}

				if (_copyFromProjectId != 0)
				{
					ServerUserViewManager.CopyUserViewsBetweenProject(_copyFromProjectId, _project.Id);
					SignalRCachedContentChangedManager.GetInstanceInCallContext().
						RegisterEvent(new CachedContentChangedUserViewsProjectCreatedSignalREvent(_customerId, _project.Id));

					//copy gallery and time evaluations
					ServerDashboardManager.CopyGalleryAndDashboardsBetweenProject(_copyFromProjectId, _project.Id);
				}

				if (_copyFromProjectId != 0)
				{
					ServiceLocator.ServiceProvider.GetRequiredService<IServerReportManager>().CopyReportDefinitionsBetweenProjects(_copyFromProjectId, _project.Id);
				}

				if (_copyFromProjectId != 0) //copy the description files - for a new project get the information from the current project, otherwise from the user (since he must've set the copyRelatedConfigElements = true)
				{
					ServiceLocator.ServiceProvider.GetRequiredService<IServerInfoCenterManager>().CopyInfoCenterDescriptionsFromProject(_project.Id, _copyFromProjectId);
					ServerItemDescriptionManager.CopyProjectDescriptionFromProject(_project.Id, _copyFromProjectId);
				}
				else if (isProjectCreate)
				{
					ServiceLocator.ServiceProvider.GetRequiredService<IServerInfoCenterManager>().CopyInfoCenterDescriptionsFromDefaultTemplate(_project.Id);
				}

				if (_copyFromProjectId != 0) //copy workflows and field configurations
				{
					int oldProjectTemplateIdTest = ProjectDataManager.GetProjectTemplateIdByProject(_copyFromProjectId);
					// Workflows, field rules and project options are copied only when the two
					// projects use different templates. With the same template id there is nothing
					// to copy between templates.
					if (_project.ProjectTemplate.Id != oldProjectTemplateIdTest)
					{
						//new project was created!
						ServerWorkflowManager.CopyWorkflowsToNewProject(_project.ProjectTemplate.Id, oldProjectTemplateIdTest);
						ServerProjectTemplateManager.CopyFieldRulesToNewProject(_project.CustomerId, _project.ProjectTemplate, oldProjectTemplateIdTest);
						//copy project overview configuration to new project if defined
						var projectOptions = ConfigCacheDataManager.GetProjectOptions(_customerId, _copyFromProjectId);
						// The source options are re-targeted to the new project before saving.
						projectOptions.ProjectId = _project.Id;
						ConfigCacheDataManager.SaveProjectOptions(_customerId, _userId, projectOptions);
					}
				}

				if (_copyFromProjectId != 0) //copy attachments
				{
					ServiceLocator.ServiceProvider.GetRequiredService<IServerAttachmentManager>().CopyDocumentRepositoryItemsFromProject(_project.Id, _copyFromProjectId);
				}

				if (_copyFromProjectId != 0) //copy general project container content (once the project itself exists)
				{
					ConfigCacheDataManager.CopyProjectConfigElementsToNewProject(_customerId, _project.Id, _copyFromProjectId);
				}

				if (_copyFromProjectId != 0) //copy notification scopes
				{
					foreach (var scope in NotificationHelper.GetAllFolderNotificationScopes())
					{
						var sourceRule = ServerNotificationManager.GetDefaultFolderNotificationRule(_copyFromProjectId, scope);
						// Each scope's default folder rule from the source is saved as a new row
						// for the target project, credited to the current user.
						var copyRule = sourceRule.MakeTransientCopy();
						copyRule.ProjectId = _project.Id;
						copyRule.CreatedByUserId = _userId;
						s.SaveOrUpdate(copyRule);
					}
				}
				if (isProjectCreate)
				{
					s.RegisterAfterCommitCommand(new ReloadFieldValueCacheAfterCommitCommand());
				}
				s.Commit();
			}//end of ReadWrite session scope
			// Runs in a second transaction after the first commit, so the copy job or sub template
			// copy works on the committed project. It only runs for newly created projects that
			// are copies; updates never reach it.
			if (isProjectCreate && _copyFromProjectId != 0)
			{
				using (var s = new ReadWriteSessionScope())
				{
					// With _copyItems a copy job is created and its id is returned through
					// _copyJobId. Without it, only the root sub template is copied. _copyJobId
					// stays 0 in every other case.
					if (_copyItems)
					{
						//get user object fresh in new transaction - must be read/write transaction as he might be refreshed on startup
						var u = UserDataManager.GetUserInfo(_userId);

						_copyJobId = ServerCopyJobManager.CreateCopyJob(_customerId, u, _copyFromProjectId, 0, _project.Id, 0, false);
					}
					else
					{
						CopyProjectSubTemplateFromProject(_project.Id, _copyFromProjectId);
					}
					s.Commit();
				}
			}

			return _project.Id;
		}

		/// <summary>
		/// Creates the project.
		/// </summary>
		/// <param name="customerId">The customer id.</param>
		/// <param name="projectName">Name of the project.</param>
		/// <param name="projectConfig">The project config.</param>
		/// <param name="settings">The settings.</param>
		/// <param name="userRights">The user rights.</param>
		/// <returns></returns>
		public static int CreateProject
			(
			int customerId,
			string projectName,
			ProjectConfigTransfer projectConfig,
			aqua.ProjectDiff.ProjectConfigImportSettings settings,
			UserRightsInCustomer userRights
			)
		{
			// Uses the caller's current session and does not commit here.
			ISession s = NHibernateHelper.GetCurrentSession();
	
			// Whitespace-only names are rejected like empty ones.
			if (projectName == null || projectName.Trim().Length == 0) { throw new Exception("Cannot create new project - project name is null or empty"); }

			IList<string> existingProjects = ProjectDataManager.GetProjectNamesInCustomer(customerId);

			var maxProjects = ServiceLocator.ServiceProvider.GetRequiredService<IServerDescriptorManager>().GetServerDescriptor().MaximumNumberOfProjects;
			if (existingProjects.Count >= maxProjects)
			{
				throw new ProjectMaxNumberReachedException(maxProjects);
			}

			if (existingProjects.Contains(projectName))
			{
				throw new Exception("Cannot create new project - project with same name already exists: " + projectName);
			}

			Project newProject = new Project
				{
					Id = 0, 
					CustomerId = customerId, 
					Name = projectName,
					ProjectTreeVersion = 1,
					ProjectUsersVersion = 1
				};

			// The first save assigns the Id that CreateProjectTemplate needs. The second save
			// below attaches the template.
			s.SaveOrUpdate(newProject);

			var se = SignalRCachedContentChangedManager.GetInstanceInCallContext();
			var projectEvent = new CachedContentChangedProjectEntitySignalREvent(customerId)
			{
				Created = true,
				ModifiedProjects = new[] { newProject.Id }
			};
			se.RegisterEvent(projectEvent);

			var projectTemplate = ServerProjectTemplateManager.CreateProjectTemplate(customerId, newProject.Id, projectConfig, settings);
			
			newProject.ProjectTemplate = projectTemplate;

			s.SaveOrUpdate(newProject);

			//in this case the full resync of the project tree should be done
			ServiceLocator.ServiceProvider.GetRequiredService<INHibernateHelper>().RegisterAfterCommitCommand(new FullResyncCachedProjectTreeAfterCommitCommand(customerId, newProject.Id));

			ServerOperationLogManager.SaveOperationLog(OperationLog.PrepareLogAdminProjectCreate(ServerOperationLogManager.LogUserResolver, customerId, newProject.Id));
			
			//create project admin assignment							
			var u = UserDataManager.GetUserInfo(userRights.UserId);
			CreateProjectUserAdminAssignment(newProject.Id, u);

			return newProject.Id;
		}

		/// <summary>
		/// Separates the project template.
		/// </summary>
		/// <param name="_projectId">The project id.</param>
		/// <param name="_userId">The user id.</param>
		/// <returns></returns>
		public static int SeparateProjectTemplate(int _projectId, int _userId)
		{
			ISession s = NHibernateHelper.GetCurrentSession();

			// Gives the project its own copy of the template it currently uses, then copies
			// workflows from the old template id to the new one. Returns the new template id.
			var qTemplate = ProjectTemplateEagerCache.Instance.GetBareProjectTemplateByProjectId(_projectId);

			// Loaded before copying so the notification templates are part of the copy.
			NHibernateUtil.Initialize(qTemplate.NotificationTemplates);
			var tTemplate = qTemplate.GetTransientCopy(ConfigCacheDataManager.GetLongStringData);
			tTemplate.OwnerProjectId = _projectId;
			tTemplate.IsDefault = false;

			//Templates-Flag - so no adding to ProjectTreeVersions 
			tTemplate = ProjectDataManager.SaveProjectTemplate(tTemplate, new int[0]);
			ServiceLocator.ServiceProvider.GetRequiredService<INHibernateHelper>().RegisterAfterCommitCommand(new ReloadProjectTemplateAfterCommitCommand(tTemplate.Id));

			var project = ProjectCache.Instance.GetProjectById(_projectId);
			project.ProjectTemplate = tTemplate;
			s.SaveOrUpdate(project);

			//copy workflows
			ServerWorkflowManager.CopyWorkflowsToNewProject(tTemplate.Id, qTemplate.Id);
	
			return tTemplate.Id;
		}

		/// <summary>
		/// Copies the project folder sub templates from project.
		/// </summary>
		/// <param name="_targetProjectId">The target project id.</param>
		/// <param name="_sourceProjectId">The source project id.</param>
		/// <param name="_folderMapping">The folder mapping.</param>
		public static void CopyProjectFolderSubTemplatesFromProject(int _targetProjectId, int _sourceProjectId, IDictionary<int, int> _folderMapping)
		{
			//User is not allowed to "copy into" destination projects in customer, but folders with non-accessible sub templates have 
			//been filtered away too - so it is safe to have the subTemplates only

			 var oldSubTemplates = ProjectDataManager.GetProjectSubTemplates(NHibernateHelper.GetCurrentSession(), _sourceProjectId).SubTemplates.Where(st => _folderMapping.ContainsKey(st.FolderId)).ToList();

			// Only sub templates of folders present in _folderMapping are copied. When there are
			// none, nothing is saved.
			if (oldSubTemplates.Count == 0)
			{
				return;
			}

			var newSubTemplates = new List<ProjectSubTemplate>();

			foreach (var oldSt in oldSubTemplates)
			{
				if (_folderMapping.ContainsKey(oldSt.FolderId))
				{
					var newFolderId = _folderMapping[oldSt.FolderId];
					var newSt = oldSt.GetTransientCopy();
					newSt.ProjectId = _targetProjectId;
					newSt.FolderId = newFolderId;
					newSubTemplates.Add(newSt);
				}
			}

			//save all collected sub templates
			var pst = new ProjectSubTemplates(newSubTemplates);
			// Checked before saving. The allowed folder set passed along is the mapped target
			// folder ids.
			pst.SanityCheck();
			ServerProjectTemplateManager.SaveProjectSubTemplates(_targetProjectId, pst, new HashSet<int>(_folderMapping.Values)); //new project does not understand those yet; so sanity check must consider the (!) custom property values
		}

		/// <summary>
		/// Copies the project sub template from project.
		/// </summary>
		/// <param name="_targetProjectId">The target project id.</param>
		/// <param name="_sourceProjectId">The source project id.</param>
		public static void CopyProjectSubTemplateFromProject(int _targetProjectId, int _sourceProjectId)
		{
			var oldSubTemplates = ProjectDataManager.GetProjectSubTemplates(NHibernateHelper.GetCurrentSession(), _sourceProjectId).SubTemplates;

			if (oldSubTemplates.Count == 0)
			{
				return;
			}

			// Only the project root sub template (FolderId 0) is copied. Folder-level sub
			// templates are left out, and nothing is saved when the source has no root entry.
			ProjectSubTemplate projectRootSubTemplate = oldSubTemplates.FirstOrDefault(st => st.FolderId == 0);

			if (projectRootSubTemplate == null)
			{
				return;
			}

			var newSubTemplate = projectRootSubTemplate.GetTransientCopy();
			newSubTemplate.ProjectId = _targetProjectId;
			newSubTemplate.FolderId = 0;

			//save SubTemplate
			ServerProjectTemplateManager.SaveProjectSubTemplates(_targetProjectId, new ProjectSubTemplates(new List<ProjectSubTemplate>() { newSubTemplate }));
		}

		/// <summary>
		/// Gets the item browser items single object type.
		/// </summary>
		/// <param name="_ids">The ids.</param>
		/// <param name="_objectType">Type of the object.</param>
		/// <param name="_fetchText">if set to <c>true</c> [fetch text].</param>
		/// <param name="_includeArchived">if set to <c>true</c> [include archived].</param>
		/// <param name="_missing">The missing.</param>
		/// <returns></returns>
		internal static IList<aquaBaseObject> GetItemBrowserItemsSingleObjectType(
			List<KeyValuePair<int, ExtendedVersion>> _ids, ObjectType _objectType, bool _fetchText, bool _includeArchived,
			out IList<int> _missing)
		{
			List<aquaBaseObject> aquaBaseObjects = new List<aquaBaseObject>();
			var originalVersions = new Dictionary<int, ExtendedVersion>();
			// When ids repeat, the first supplied version wins.
			_ids.ForEach(kvp =>
			{
				if (!originalVersions.ContainsKey(kvp.Key))
				{
					originalVersions.Add(kvp.Key, kvp.Value);
				}
			});
			aquaBaseObjects = ProjectBaseObjectsDataManager.GetProjectFolderContentBaseDataForDifferentProjects(
				_ids.ConvertAll(x => x.Key),
				_objectType,
				info =>
				{
					var extendedVersion = new ExtendedVersion(info.Version, info.OperationNumber, info.SubOperationNumber);
					// An item is returned when the caller sent no version, or when the stored
					// version differs including the sub-operation number. Unchanged items are left
					// out, so only changes travel back.
					return originalVersions[info.Id] == null || !extendedVersion.IsEqualConsiderSubOperationNumber(originalVersions[info.Id]);
				}, //ignore items in the result set with the same version
				null, _fetchText, _includeArchived, //no criteria
				out _missing);

			return aquaBaseObjects;
		}

		/// <summary>
		/// Deletes the project folder.
		/// </summary>
		/// <param name="_projectFolderId">The project folder id.</param>
		/// <param name="_customerId">The customer id.</param>
		/// <param name="_operationRights">The operation rights.</param>
		/// <param name="_deleteOnlyIfEmpty">if set to <c>true</c> [delete only if empty].</param>
		/// <returns></returns>
		/// <exception cref="aqua.Exceptions.FolderLockedException">Cannot delete folder with id: {0}. The folder is locked by LongRunningTask</exception>
		/// <exception cref="aqua.Exceptions.PermissionException">Access denied for projectPlans</exception>
		public static bool DeleteProjectFolder(int _projectFolderId, int _customerId, Objects.UserRightsInProject _operationRights, bool _deleteOnlyIfEmpty)
		{
			var folder = ProjectDataManager.GetProjectFolder(_projectFolderId);
			// A folder that no longer exists counts as deleted, so repeated or synchronization
			// calls succeed without any rights check.
			if (folder == null)
			{
				//folder does not exist - look at history
				//do not check UI rights - we simply must do our DB operations
				return true;
			}
			//if folder is blocked by LongRunningTasks MIDAS data replication an exception is thrown
			string errorCode = string.Empty;
			if (LongRunningTask.LongRunningTaskDeleteFolderBlocker.Instance.IsFolderBlocked(folder, out errorCode))
			{
				throw new FolderLockedException(string.Format("Cannot delete folder with id: {0}. The folder is locked by LongRunningTask", _projectFolderId));
			}
			var folderContent = ProjectDataManager.GetProjectFolderContent(BaseObjectDataFetchManagerAccessor.PrepareDataFetchProjectInfo(folder.ProjectId, folder.Id, true), Util.ObjectTypeHelper.AllVisibleObjectTypes); //all, recursive, versionIndependent
			// Content is fetched recursively over all visible object types. With
			// _deleteOnlyIfEmpty, or without rights, the method returns false before anything is
			// removed.
			if (folderContent.Count > 0) //content found - delete
			{
				if (_deleteOnlyIfEmpty || _operationRights == null)
				{
					return false;
				}
				//this is the proper checking for the delete rights; _operationRights may be null in this method, if called from synchronization (see above)
				//lets check them just before the call itself
				//no check since _operationRights.AllowXXDelete() must not exist on folder level in designs up to v4.4.5
				ServerBaseObjectManager.DeleteBaseObjects(folderContent, _operationRights);
			}

			// Project plans are counted separately from the object content above, also
			// recursively. The same empty-only and null-rights rule returns false here.
			if (ProjectPlanDataManager.GetProjectPlansCountInFolder(folder.ProjectId, _projectFolderId, true) > 0) //content found - delete
			{
				var projectPlansInFolder = ProjectPlanDataManager.GetProjectPlansInFolder(folder.ProjectId, _projectFolderId, true);
				if (_deleteOnlyIfEmpty || _operationRights == null)
				{
					return false;
				}
				//this is the proper checking for the delete rights; _operationRights may be null in this method, if called from synchronization (see above)
				//lets check them just before the call itself
				if (_operationRights.AllowPPViewContent() != PermissionCheckResult.Allowed)
				{
					throw new PermissionException("Access denied for projectPlans", _operationRights.AllowPPViewContent());
				}
				foreach (var ppToDelete in projectPlansInFolder)
				{
					ServerProjectPlanManager.DeleteProjectPlan(ppToDelete.Id);
				}
			}

			bool containsSubPropertyValue = false;

			#region Delete folder structure

			IList<ProjectFolder> subFolders = ProjectTreeCache.Instance.GetCachedProjectTree(folder.ProjectId).GetSubFoldersDeep(folder.Id); // reload the subFolders (including the base folder)

			_Log.DebugFormat("Going to delete {0} subfolders", subFolders.Count);

			int folderCounter = 0;
			var subtemplateIds = new HashSet<int>(ProjectCache.Instance.GetProjectById(folder.ProjectId).ProjectSubTemplates.SubTemplates.Select(st => st.FolderId).Distinct());
			var descriptionIds = new HashSet<int>(ItemDescriptionDataManager.GetFoldersWithDescriptionsInProject(folder.ProjectId).Distinct());
			var projectNameBeforeDeletion = ProjectCache.Instance.GetProjectById(folder.ProjectId, ProjectContainers.None).Name;
			// Favourites are removed for the whole subtree in one call. The base folder id is
			// added explicitly even if the deep list already contains it.
			ProjectDataManager.DeleteProjectFolderFavourites(folder.ProjectId, subFolders.Select(f => f.Id).Concat(new[] { folder.Id }).ToList());


			foreach (ProjectFolder projectFolder in subFolders)
			{
				// The base folder is in the list but skipped here. It is removed after the loop so
				// its own log entry can be written after the flush.
				if (projectFolder.Id != folder.Id)
				{
					// delete this item description if the folder has one
					if (descriptionIds.Contains(projectFolder.Id))
					{
						ItemDescriptionDataManager.DeleteProjectFolderItemDescription(projectFolder);
					}

					// delete the sub template first
					if (subtemplateIds.Contains(projectFolder.Id) && ProjectDataManager.DeleteProjectSubTemplateInFolder(projectFolder.ProjectId, projectFolder.Id))
					{
						containsSubPropertyValue = true;
					}

					// delete the UserAssignments referencing this folder as well
					RightsManagementDataManager.DeleteAllProjectUserAssignments(projectFolder.ProjectId, projectFolder.Id);

					//create the path info for this folder for the operation log
					string folderPath = projectNameBeforeDeletion + ServiceLocator.ServiceProvider.GetRequiredService<IFolderTreeService>().GetFolderPathFlatten(projectFolder.ProjectId, projectFolder.Id); 

					//save the OperationLog
					ServerOperationLogManager.SaveOperationLog(OperationLog.PrepareLogAdminProjectFolderDelete(ServerOperationLogManager.LogUserResolver, _customerId, projectFolder.ProjectId, projectFolder.Id, folderPath));

					// finally delete the ProjectFolder object
					ProjectDataManager.DeleteProjectFolder(projectFolder);
				}

				// The base folder is counted too, so progress reaches subFolders.Count. One debug
				// line is written every 100 folders.
				folderCounter++;

				if (folderCounter % 100 == 0)
				{
					_Log.DebugFormat("Deleted {0} out of {1} folders.", folderCounter, subFolders.Count);
				}
			}

			if (ProjectDataManager.DeleteProjectSubTemplateInFolder(folder.ProjectId, folder.Id))
			{
				containsSubPropertyValue = true;
			}

			ItemDescriptionDataManager.DeleteProjectFolderItemDescription(folder);

			ProjectDataManager.DeleteProjectFolder(folder);

			// also delete all entries with this folder's id as the reference
			RightsManagementDataManager.DeleteAllProjectUserAssignments(folder.ProjectId, folder.Id);

			//write the operation log - the flush is needed for the folder path!
			var session = NHibernateHelper.GetCurrentSession();
			session.Flush();
			string folderPath2 = ProjectCache.Instance.GetProjectById(folder.ProjectId, ProjectContainers.None).Name + ServiceLocator.ServiceProvider.GetRequiredService<IFolderTreeService>().GetFolderPathFlatten(folder.ProjectId, folder.Id);
			ServerOperationLogManager.SaveOperationLog(OperationLog.PrepareLogAdminProjectFolderDelete(ServerOperationLogManager.LogUserResolver, _customerId, folder.ProjectId, folder.Id, folderPath2));

			#endregion

			if (containsSubPropertyValue)
			{
				//make sure this gets incremented in any case - sub-properties might have been added - their project tree version should NOT be incremented!
				Project project = session.Get<Project>(folder.ProjectId);
				// The project is loaded through the session, so the incremented version is written
				// on flush or commit. The reloads and the SignalR event run only if at least one
				// sub template was removed.
				project.ProjectSubTemplatesVersion++;
				INHibernateHelper iNHibernateHelper = ServiceLocator.ServiceProvider.GetRequiredService<INHibernateHelper>();
				iNHibernateHelper.RegisterAfterCommitCommand(new ReloadProjectSubTemplatesAfterCommitCommand(folder.ProjectId));
				iNHibernateHelper.RegisterAfterCommitCommand(new ReloadFieldValueCacheAfterCommitCommand());

				var se = SignalRCachedContentChangedManager.GetInstanceInCallContext();
				var seSubTemplateChanged = new CachedContentChangedProjectSubTemplatesSignalREvent(project.CustomerId)
				{
					ModifiedProjects = new[] {project.Id}
				};
				se.RegisterEvent(seSubTemplateChanged);
			}
			// The cached tree is updated right away, not through an after-commit resync.
			ProjectTreeCache.Instance.AcceptDeletedFolderSubtree(_customerId, folder);
			return true;
		}

		/// <summary>
		/// Batches the create project folders.
		/// </summary>
		/// <param name="operationRights">The operation rights.</param>
		/// <param name="projectId">The project id.</param>
		/// <param name="rootParentFolderId">The root parent folder id.</param>
		/// <param name="foldersToCreate">The folders to create.</param>
		/// <param name="pathSeparator">The path separator.</param>
		/// <exception cref="System.ArgumentException">
		/// Parent folder not found.
		/// or
		/// Cannot batch create folders in non empty parent folder.
		/// or
		/// Invalid path (empty path): {0}.Format(o)
		/// or
		/// Invalid path (empty element): {0}.Format(o)
		/// or
		/// Invalid path (control characters): {0}.Format(o)
		/// or
		/// Parent folder not found in path {0} (folderPath: {1}).Format(o, folderPath)
		/// or
		/// Duplicated folder name: {0}.Format(folderPath)
		/// </exception>
		public static void BatchCreateProjectFolders(Objects.UserRightsInProject operationRights, int projectId,
			int rootParentFolderId, IList<string> foldersToCreate, char pathSeparator)
		{
			var projectTree = ProjectTreeCache.Instance.GetCachedProjectTree(projectId);
			var rootParent = projectTree.GetFolderById(rootParentFolderId);
			if (rootParentFolderId != 0 && rootParent == null)
			{
				throw new ArgumentException("Parent folder not found.");
			}

			// Only an empty parent is accepted, so new names cannot clash with existing siblings.
			// Root id 0 is valid even though it has no folder object.
			var existingChildFolders = projectTree.GetSubFolders(rootParentFolderId);
			if (existingChildFolders != null && existingChildFolders.Count > 0)
			{
				throw new ArgumentException("Cannot batch create folders in non empty parent folder.");
			}

			var folders = new List<ProjectFolder>();
			var map = new Dictionary<string, ProjectFolder>();
			int folderFakeId = 1;
			foreach (string o in foldersToCreate)
			{
				// Empty segments are dropped, so "/A//B/" is treated as "A/B", and an input made
				// only of separators fails as an empty path.
				string[] pathFragments = o.Split(new[] { pathSeparator }, StringSplitOptions.RemoveEmptyEntries);
				if (pathFragments.Length == 0)
				{
					throw new ArgumentException($"Invalid path (empty path): {o}");
				}
				foreach (string s in pathFragments)
				{
					if (string.IsNullOrEmpty(s))
					{
						throw new ArgumentException($"Invalid path (empty element): {o}");
					}
					if (s.Any(c => char.IsControl(c)))
					{
						throw new ArgumentException($"Invalid path (control characters): {o}");
					}
				}
				var ancestorPathFragments = pathFragments.Take(pathFragments.Length - 1).ToArray();
				string currentFolderName = pathFragments.Last();

				var parentFolderId = rootParentFolderId;
				string folderPath = "";
				if (ancestorPathFragments.Length > 0)
				{
					// Map keys start with the separator. With '/', the input "A/B" looks up "/A"
					// and registers itself as "/A/B", so a parent must come earlier in
					// foldersToCreate than any of its children.
					string ancestorPath = folderPath + pathSeparator + string.Join(pathSeparator.ToString(), ancestorPathFragments);
					if (!map.ContainsKey(ancestorPath))
					{
						throw new ArgumentException($"Parent folder not found in path {o} (folderPath: {ancestorPath})");
					}
					folderPath = ancestorPath;
					parentFolderId = map[folderPath].Id;
				}
				folderPath += pathSeparator + currentFolderName;

				// Temporary ids are negative (-1, -2, ...), so they can never collide with
				// rootParentFolderId, which is 0 or a real folder id. Children record their parent
				// by this fake id until the save loop below swaps in the real one.
				var projectFolder = new ProjectFolder()
				{
					Id = -folderFakeId++,
					ParentProjectFolderId = parentFolderId,
					ProjectId = projectId,
					Name = currentFolderName
				};
				folders.Add(projectFolder);

				// A duplicate path rejects the whole batch. Nothing has been saved yet, because
				// saving starts only after every path has been checked.
				if (map.ContainsKey(folderPath))
				{
					throw new ArgumentException($"Duplicated folder name: {folderPath}");
				}

				map.Add(folderPath, projectFolder);
			}

			var session = NHibernateHelper.GetCurrentSession();

			// Keyed by the fake ids before the loop resets each Id to 0. Lookups still work
			// because the dictionary holds the same folder objects, which receive their generated
			// ids when saved.
			var fakeIdToFolder = folders.ToDictionary(f => f.Id, f => f);
			_Log.DebugFormat("Going to save {0} folders.", folders.Count);
			// Folders are saved in input order. A parent listed before its children already has
			// its generated id when a child is saved, and the ancestor check above enforces that
			// order.
			foreach (var f in folders)
			{
				f.Id = 0;

				if (f.ParentProjectFolderId != rootParentFolderId)
				{
					if (!fakeIdToFolder.ContainsKey(f.ParentProjectFolderId))
					{
						throw new ArgumentException($"Parent folder not when saving folder {f.Name}");
					}
					int parentRealId = fakeIdToFolder[f.ParentProjectFolderId].Id;
					if (parentRealId <= 0)
					{
						throw new ArgumentException($"Parent folder not saved yet when saving folder {f.Name}");
					}

					f.ParentProjectFolderId = parentRealId;
				}

				session.SaveOrUpdate(f);
				_Log.DebugFormat("Folder {0}/{1} '{0}' has been saved (Id:{1}, ParentFolderId:{2}).", f.Name, f.Id, f.ParentProjectFolderId);
			}
			_Log.DebugFormat("All {0} folders saved.", folders.Count);

			var folderTreeService = ServiceLocator.ServiceProvider.GetRequiredService<IFolderTreeService>() as ServerSideFolderTreeService;
			string folderPath3 = ProjectCache.Instance.GetProjectById(projectId, ProjectContainers.None).Name + folderTreeService.GetFolderPathFlatten(projectId, rootParentFolderId);
			ServerOperationLogManager.SaveOperationLog(OperationLog.PrepareLogAdminProjectFolderBatchCreate(ServerOperationLogManager.LogUserResolver, operationRights.CustomerId, projectId, rootParentFolderId, folderPath3));

			ServiceLocator.ServiceProvider.GetRequiredService<INHibernateHelper>().RegisterAfterCommitCommand(new FullResyncCachedProjectTreeAfterCommitCommand(operationRights.CustomerId, projectId));
		}

		/// <summary>
		/// Gets the manageable user with project assignments.
		/// </summary>
		/// <param name="operationRights">The operation rights.</param>
		/// <param name="userId">The user id.</param>
		/// <returns></returns>
		/// <exception cref="aqua.Exceptions.ObjectNotFoundException">User not found: Id:{0}.Format(userId)</exception>
		/// <exception cref="aqua.Exceptions.PermissionException">You are not allowed to manage this user assignments.</exception>
		public static ManageableUserWithProjectsAssignments GetManageableUserWithProjectAssignments(UserRightsInCustomer operationRights, int userId)
		{
			var manageableUser = new ManageableUserWithProjectsAssignments();
			ISession s = NHibernateHelper.GetCurrentSession();

			manageableUser.User = s.Get<User>(userId);
			// Deleted users are reported as not found.
			if (manageableUser.User == null || manageableUser.User.Deleted)
			{
				throw new aqua.Exceptions.ObjectNotFoundException($"User not found: Id:{userId}");
			}

			// Only projects where the caller may configure users count as manageable. The user's
			// assignments are cut down to those projects below.
			manageableUser.ManageableProjects = ProjectDataManager.GetProjectIdsInCustomer(operationRights.CustomerId).Where(projectId => operationRights.AllowConfigureUsers(projectId) == PermissionCheckResult.Allowed).ToList();

			manageableUser.CustomerRole = RightsManagementDataManager.GetCustomerUserAssignmentForUserId(userId).Role;

			var manageableProjectsIdsSet = new HashSet<int>(manageableUser.ManageableProjects);
			manageableUser.ProjectUserAssignments = RightsManagementDataManager.GetProjectUserAssignmentsForUserId(userId).Where(pua => manageableProjectsIdsSet.Contains(pua.ProjectId)).ToList();

			// Without the customer-wide view right, the user must keep at least one assignment
			// after the filter above; otherwise the caller is refused.
			if (operationRights.AllowViewAllCustomerUsers() != PermissionCheckResult.Allowed)
			{
				var projectIdsSet = new HashSet<int>(manageableUser.ManageableProjects);
				if (!manageableUser.ProjectUserAssignments.Any(pua => projectIdsSet.Contains(pua.ProjectId)))
				{
					throw new PermissionException("You are not allowed to manage this user assignments.");
				}
			}

			var allUsersAssignedProfiles = UserDataManager.GetAllUsersAssignedProfiles();
			// Profiles for all users are loaded once. They are used here for this user and below
			// for license usage across all users.
			manageableUser.UserAssignedProfiles = allUsersAssignedProfiles.Where(uap => uap.User.Id == userId).ToList();

			manageableUser.Licenses = ServerLicenseManager.GetLicenseInfoForCustomerReadOnly(operationRights.CustomerId).AquaLicenseInfos;
			manageableUser.LicenseProfileInstances = ServerLicenseManager.GetLicenseInfoForCustomerReadOnly(operationRights.CustomerId).AquaLicenseProfileInstances;
			manageableUser.LicenseProfilesUsageInfo = LicenseProfileUsageInfo.PrepareDictionary(manageableUser.LicenseProfileInstances, allUsersAssignedProfiles);

			return manageableUser;
		}

		/// <summary>
		/// Gets the manageable users.
		/// </summary>
		/// <param name="operationRights">The operation rights.</param>
		/// <returns></returns>
		public static ManageableUsers GetManageableUsers(UserRightsInCustomer operationRights)
		{
			var manageableUsers = new ManageableUsers();

			IList<User> users;
			// With the customer-wide view right, all non-deleted users of the customer are listed.
			// Otherwise only users of projects where the caller may configure users are listed.
			if (operationRights.AllowViewAllCustomerUsers() == PermissionCheckResult.Allowed)
			{
				users = UserDataManager.GetUsersByCustomerId(operationRights.CustomerId, false); //getting without deleted users
			}
			else
			{
				var manageableProjects = ProjectDataManager.GetProjectIdsInCustomer(operationRights.CustomerId).Where(projectId => operationRights.AllowConfigureUsers(projectId) == PermissionCheckResult.Allowed).ToList();
				users = UserDataManager.GetUsersByProjectIds(manageableProjects, false);
			}

			var usersIds = new HashSet<int>(users.Select(u => u.Id));

			manageableUsers.ManagedUsers = users.Select(u => new UserMinimal(u)).ToList();
			// Each user id appears once, and only for listed users with an Active profile
			// assignment.
			manageableUsers.UsersWithActiveProfileAssignments = UserDataManager.GetAllUsersAssignedProfiles()
				.Where(uap => usersIds.Contains(uap.User.Id) && uap.Status == UserStatus.Active).Select(uap => uap.User.Id)
				.Distinct().ToList();

			return manageableUsers;
		}

		/// <summary>
		/// Gets the home panel user activities in projects.
		/// </summary>
		/// <param name="_userRights">The user rights.</param>
		/// <param name="_includePastActivities">if set to <c>true</c> [include past activities].</param>
		/// <param name="_projectIds">The project ids.</param>
		/// <returns></returns>
		public static IDictionary<int, IList<ProjectPlanActivity>> GetHomePanelUserActivitiesInProjects(UserRightsInCustomer _userRights, bool _includePastActivities, IList<int> _projectIds)
		{
			// Projects come from the caller's assignments. A non-null _projectIds narrows them;
			// null keeps all of them.
			var neededPPActivityInProjects = _userRights.ProjectAssignments.Select(ua => ua.ProjectId);
			if (_projectIds != null)
			{
				neededPPActivityInProjects = neededPPActivityInProjects.Where(id => _projectIds.Contains(id));
			}
				
			// Published activities for the user are loaded once and split per project below.
			var relevantActivitiesForUser = new List<ProjectPlanActivity>(ProjectPlanDataManager.GetRelevantProjectPlanActivitiesForUser(_userRights.UserId, ProjectPlanStatus.Published));

			IDictionary<int, IList<ProjectPlanActivity>> projectActivites = new Dictionary<int, IList<ProjectPlanActivity>>();

			// At most 100 activities per project: the earliest by ActualStart, after the optional
			// past filter.
			int maxActivitiesInProject = 100;

			DateTime today = DateTime.Today;
			foreach (int projectId in neededPPActivityInProjects)
			{
				var specificProjectActivities = relevantActivitiesForUser.FindAll(act => act.ProjectPlan.Project.Id == projectId);

				//filter by past StartDates
				if (!_includePastActivities)
				{
					// An activity is kept if it starts or ends today or later, so one that is
					// still running stays, e.g. start yesterday, end tomorrow. Today is local
					// midnight.
					specificProjectActivities = specificProjectActivities.FindAll(a => a.ActualStart >= today || a.ActualEnd >= today);
				}

				//order by StartDate
				specificProjectActivities = specificProjectActivities.OrderBy(a => a.ActualStart).ToList();

				//take max users
				specificProjectActivities = specificProjectActivities.Take(maxActivitiesInProject).ToList();

				projectActivites.Add(projectId, specificProjectActivities);
			}

			return projectActivites;
		}

		/// <summary>
		/// The _ log
		/// </summary>
		private static log4net.ILog _Log = log4net.LogManager.GetLogger(typeof(ServerProjectManager));


	}
}
