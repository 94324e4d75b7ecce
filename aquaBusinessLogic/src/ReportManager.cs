/*
 * Serves remote clients with report generation, the management of saved report definitions (edit
 * locks, saving, listing, fetching, soft delete, renaming, privacy, copying) and the listing of
 * server-side plugin descriptors. Each public method first gets the caller's rights from
 * ServerRightsManager and checks them, either before opening a session scope or just after loading
 * the definition whose project id the check needs. Reads run inside a ReadOnlySessionScope, and
 * changes run inside a ReadWriteSessionScope that is committed explicitly. Data access goes
 * through the injected IReportDataManager, and plugin lookup and lock-aware saving go through
 * IServerReportManager. Edit locks use a new ReportDefinitionLockingManager on each call.
 */
using System;
using log4net;
using NHibernate;
using System.Collections.Generic;
using System.Linq;
using aqua.Dto;
using aqua.Dto.Reports;
using aqua.Dto.Reports.Store;
using aqua.Dto.Reports.Plugins;
using aqua.Exceptions;
using aqua.Dto.Utils;
using aqua.Interfaces;
using aqua.Remoting;
using aqua.DataAccess.Reports;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess;
using aqua.BusinessLogic.ServerSide;
using aqua.BusinessLogic.ServerSide.Objects;
using Microsoft.Extensions.DependencyInjection;
using aqua.Dto.RightsManagement;
using DI = aqua.DI.ServiceLocator;
using IServerReportManager = aqua.BusinessLogic.ServerSide.IServerReportManager;
using ServerReportManager = aqua.BusinessLogic.ServerSide.ServerReportManager;
using ObjectNotFoundException = aqua.Exceptions.ObjectNotFoundException;

namespace aqua.BusinessLogic
{
	/// <summary>
	/// Derives from MarshalByRefObject, so remote callers work through a proxy and every call runs
	/// on the server-side instance.
	/// </summary>
	[ExposeRemoting(SoapUrl = "ReportManager.soap")]
	public class ReportManager : MarshalByRefObject, aqua.Interfaces.IReportManager
    {
		/// <summary>
		/// Reads and queries reports and report definitions; set once by a constructor so tests can
		/// pass their own implementation.
		/// </summary>
		private readonly IReportDataManager _reportDataManager;
		/// <summary>
		/// Supplies the available server-side plugins and saves definitions while handling their
		/// edit lock.
		/// </summary>
		private readonly IServerReportManager _serverReportManager;

		/// <summary>
		/// Konstruktor pro testovani.
		/// </summary>
		public ReportManager(IReportDataManager reportDataManager, IServerReportManager serverReportManager)
		{
			_reportDataManager = reportDataManager;
			_serverReportManager = serverReportManager;
		}

		/// <summary>
		/// Klasicky konstruktor.
		/// </summary>
		public ReportManager()
			: this(aqua.DI.ServiceLocator.ServiceProvider.GetRequiredService<IReportDataManager>(),
				   aqua.DI.ServiceLocator.ServiceProvider.GetRequiredService<IServerReportManager>())
		{
		}

	    /// <summary>
	    /// Used only to log whether a requested server-side plugin was run or not found.
	    /// </summary>
	    private static readonly ILog _Log = LogManager.GetLogger(typeof(ReportManager));

		#region IReportManager Members

		/// <summary>
		/// Builds one Report, with one sub-report for each non-null per-type options section, after
		/// checking rights on every involved project. Returns the same Report instance the optional
		/// plugin was given.
		/// </summary>
		public Report GetReport(ReportOptions _options)
		{
			UserRightsInCustomer userRights = ServerRightsManager.GetUserRightsInCustomer();
			IList<int> involvedProjects = _options.GetInvolvedProjects();
			// FolderId 0 is the root folder the message refers to. Folder 5 with projects {1,2}
			// throws; folder 0 with {1,2}, or folder 5 with {3}, passes.
			if (_options.FolderId != 0 && involvedProjects.Count > 1)
			{
				throw new ArgumentException("Cannot generate multi-project report with non-root folder selected.");
			}
			// Check the per-project permissions for all involved projects
			foreach (int projectId in involvedProjects)
			{
				// A single denied project aborts the whole report before any data is read.
				PermissionCheckResult allowedToUseReporting = userRights.AllowUseReporting(projectId);
				if (allowedToUseReporting != PermissionCheckResult.Allowed) throw new PermissionException("No permission to use reporting", allowedToUseReporting);
				foreach (ObjectType objectType in _options.GetRequestedObjectTypes())
				{
					// The same FolderId is checked in every project; with more than one project
					// the guard above ensures it is 0.
					if (userRights.AllowViewContentAnySubfolder(projectId, _options.FolderId, objectType) != PermissionCheckResult.Allowed)
						throw new PermissionException("No permission to view item type", PermissionExceptionType.PermissionDenied);
				}
			}
			// All sub-reports and the creator info are read in this one scope, and nothing is
			// committed.
			using (new ReadOnlySessionScope())
			{
				Report result = new Report();
				result.Options = _options;
				// generate all requested report components
				if (_options.RequirementOptions != null)
				{
					// Each section gets the shared options, its own section options and the
					// caller's id; the other three calls follow the same pattern.
					result.SetRequirementReport(_reportDataManager.GetReport(_options, _options.RequirementOptions, userRights.UserId));
				}
				if (_options.TestCaseOptions != null)
				{
					result.SetTestCaseReport(_reportDataManager.GetReport(_options, _options.TestCaseOptions, userRights.UserId));
				}
				if (_options.DefectOptions != null)
				{
					result.SetDefectReport(_reportDataManager.GetReport(_options, _options.DefectOptions, userRights.UserId));
				}
				if (_options.TestScenarioOptions != null)
				{
					result.SetTestScenarioReport(_reportDataManager.GetReport(_options, _options.TestScenarioOptions, userRights.UserId));
				}
				// Records the calling user as the report's creator.
				result.SetCreatedBy(UserDataManager.GetUserInfo(userRights.UserId, false));

				// Ak bol specifikovany plugin a bol nam poslany, spustime ho AJ na straznej strane
				if (_options.PluginCode != null)
				{
					// The plugin is matched by descriptor UniqueCode equal to PluginCode; if
					// several match, the first one returned is used.
					IServerSideReportPlugin plugin = _serverReportManager
						.GetServerSideReportPlugins()  // Vrati vsetky dostupne pluginy
						.FirstOrDefault(plugin2 => plugin2.GetDescriptor().UniqueCode == _options.PluginCode);  // Najde ten, ktory nas zaujima
					// An unknown plugin code is not an error: the report is still returned,
					// unprocessed, and only a warning is logged.
					if (plugin != null)
					{
                        _Log.DebugFormat("Executing server-side report plugin {0}", _options.PluginCode);
						// Spustime ho nad nasim reportom
						plugin.Execute(result);
					}
					else
					{
                        _Log.WarnFormat("Requested server-side report plugin {0} has not been found.", _options.PluginCode);
					}
				}
				// The plugin ran on this same object, so whatever it changed in result is part of
				// the returned report.
				return result;
			}
		}

		/// <summary>
		/// Prevedie danu definiciu reportu do edit modu
		/// Najprv urobi kontrolu praw
		/// </summary>
		public void StartReportDefinitionEditMode(int _reportDefinitionId)
		{
			// The definition is loaded in its own read-only scope first because its project id is
			// needed to get project rights; the lock is then taken in a separate read-write scope.
			ReportDefinitionInfo reportDefinitionInfo = null;
			using (new ReadOnlySessionScope())
			{
				reportDefinitionInfo = _reportDataManager.GetReportDefinitionInfo(_reportDefinitionId);
			}
			if (reportDefinitionInfo == null)
				throw new ArgumentException("Report definition does not exist");

			var userRights = ServerRightsManager.GetUserRightsInProject(reportDefinitionInfo.ProjectId);

			// Locking requires the manage-templates right, not just the right to use reporting.
			if (userRights.AllowManageReportTemplates() != PermissionCheckResult.Allowed)
				throw new PermissionException(userRights.AllowManageReportTemplates());

			// Potom sa prevedie do edit modu
			using (ReadWriteSessionScope scope = new ReadWriteSessionScope())
			{
				ReportDefinitionLockingManager lockingManager = new ReportDefinitionLockingManager();
				// The lock is tied to both the caller's session id and user id, and the scope is
				// committed right after.
				lockingManager.StartEditMode(_reportDefinitionId, userRights.SessionId, userRights.UserId);
				scope.Commit();
			}
		}

		/// <summary>
		/// Reports who holds the edit lock, if anyone. Only the reporting-use right is required, so
		/// users who cannot edit can still see the lock.
		/// </summary>
		public ReportDefinitionLockingStatus GetReportDefinitionLockingStatus(int _reportDefinitionId)
		{
			UserRightsInCustomer userRights = ServerRightsManager.GetUserRightsInCustomer();
			using (new ReadOnlySessionScope())
			{
				ReportDefinitionInfo reportDefinitionInfo = _reportDataManager.GetReportDefinitionInfo(_reportDefinitionId);
				PermissionCheckResult allowedToUseReporting = userRights.AllowUseReporting(reportDefinitionInfo.ProjectId);
				if (allowedToUseReporting != PermissionCheckResult.Allowed)
				{
					throw new PermissionException(allowedToUseReporting);
				}
				ReportDefinitionLockingStatus result = new ReportDefinitionLockingStatus(reportDefinitionInfo);
				var lockingManager = new ReportDefinitionLockingManager();
				// With no lock, the status keeps whatever defaults its constructor set from the
				// definition info.
				var reportDefinitionLock = lockingManager.GetExistingLock(_reportDefinitionId);
				if (reportDefinitionLock != null)
				{
					result.LockedForEdit = true;
					result.LockingUserId = reportDefinitionLock.Owner.Id;
					// The locking user's full name is looked up separately, so the status can show
					// it without a second call.
					result.LockingUserFullName = UserDataManager.GetUserInfo(reportDefinitionLock.Owner.Id, false).FullName;
					result.LockingDate = reportDefinitionLock.StartTime;
				}
				return result;
			}
		}

		/// <summary>
		/// Mirrors StartReportDefinitionEditMode but releases the lock through CancelEditMode with
		/// the same session and user id; a missing definition throws ObjectNotFoundException here
		/// rather than ArgumentException.
		/// </summary>
		public void FinishReportDefinitionEditMode(int _reportDefinitionId)
		{
			ReportDefinitionInfo reportDefinitionInfo = null;
			using (new ReadOnlySessionScope())
			{
				reportDefinitionInfo = _reportDataManager.GetReportDefinitionInfo(_reportDefinitionId);
			}
			if (reportDefinitionInfo == null)
				throw new ObjectNotFoundException("Report definition with id: " + _reportDefinitionId + " does not exist");

			var userRights = ServerRightsManager.GetUserRightsInProject(reportDefinitionInfo.ProjectId);

			if (userRights.AllowManageReportTemplates() != PermissionCheckResult.Allowed)
				throw new PermissionException(userRights.AllowManageReportTemplates());

			using (ReadWriteSessionScope scope = new ReadWriteSessionScope())
			{
				ReportDefinitionLockingManager lockingManager = new ReportDefinitionLockingManager();
				lockingManager.CancelEditMode(_reportDefinitionId, userRights.SessionId, userRights.UserId);
				scope.Commit();
			}
		}

		/// <summary>
		/// Rights are checked against the ProjectId carried by the incoming definition. The save,
		/// lock reacquisition and optional end of edit mode are left to the server manager.
		/// </summary>
		public ReportDefinition SaveReportDefinition(ReportDefinition _def, bool _finishEditMode)
		{
			var userRights = ServerRightsManager.GetUserRightsInProject(_def.ProjectId);
			if (userRights.AllowManageReportTemplates() != PermissionCheckResult.Allowed)
				throw new PermissionException(userRights.AllowManageReportTemplates());

			using (ReadWriteSessionScope scope = new ReadWriteSessionScope())
			{
				_serverReportManager.SaveReportDefinitionWithReacquire(_def, _finishEditMode, userRights.SessionId, userRights.UserId);
				scope.Commit();
			}
			// Returns the instance passed in, so anything set on it during the save is visible to
			// the caller.
			return _def;
		}

		/// <summary>
		/// Needs only the reporting-use right on the one project; the caller's id is passed along
		/// with the project id.
		/// </summary>
		public IList<ReportDefinitionInfo> GetReportDefinitions(int _projectId)
		{
			UserRightsInProject userRights = ServerRightsManager.GetUserRightsInProject(_projectId);

			PermissionCheckResult allowedToUseReporting = userRights.AllowUseReporting();
			if (allowedToUseReporting != PermissionCheckResult.Allowed)
			{
				throw new PermissionException("No permission to use reporting", allowedToUseReporting);
			}

			using (new ReadOnlySessionScope())
			{
				return _reportDataManager.GetProjectReportDefinitions(_projectId, userRights.UserId);
			}
		}

		/// <summary>
		/// Returns null both for an unknown id and for another user's private definition, so
		/// callers cannot tell the two apart; a missing reporting right throws instead.
		/// </summary>
		public ReportDefinition GetReportDefinition(int _id)
		{
			UserRightsInCustomer userRights = ServerRightsManager.GetUserRightsInCustomer();

			using (new ReadOnlySessionScope())
			{
				ReportDefinition definition = _reportDataManager.GetReportDefinition(_id);
				if (definition == null) return null;
				PermissionCheckResult allowedToUseReporting = userRights.AllowUseReporting(definition.ProjectId);
				if (allowedToUseReporting != PermissionCheckResult.Allowed)
				{
					throw new PermissionException("No permission to use reporting", allowedToUseReporting);
				}
				// Pokial je definicia sukromna, musi ju mat pristupnu iba jej vlastnik
				if (definition.Private && definition.Owner.Id != userRights.UserId)
				{
					return null;
				}
				return definition;
			}
		}

		/// <summary>
		/// Soft delete: the definition is only flagged InRecycleBin. An unknown id is ignored, and
		/// the scope is still committed.
		/// </summary>
		public void DeleteReportDefinition(int _id)
		{
			UserRightsInCustomer userRights = ServerRightsManager.GetUserRightsInCustomer();
			using (ReadWriteSessionScope scope = new ReadWriteSessionScope())
			{
				ReportDefinition definition = _reportDataManager.GetReportDefinition(_id);
				if (definition != null)
				{
					var lockingManager = new ReportDefinitionLockingManager();
					lockingManager.IsObjectEditModeFree(_id);

					if (userRights.AllowManageReportTemplates(definition.ProjectId) != PermissionCheckResult.Allowed)
						throw new PermissionException(userRights.AllowManageReportTemplates(definition.ProjectId));

					// The flag is set on the definition loaded in this read-write scope, and no
					// explicit save call follows before the commit.
					definition.InRecycleBin = true;
				}
				scope.Commit();
			}
		}

		/// <summary>
		/// Renames in place and returns Version read after Commit, so the caller gets its value
		/// once the rename is committed. No name uniqueness check is made here, unlike in
		/// CopyReportDefinition.
		/// </summary>
		public int ChangeReportDefinitionName(int _id, string _newName)
		{
			UserRightsInCustomer userRights = ServerRightsManager.GetUserRightsInCustomer();
			using (ReadWriteSessionScope scope = new ReadWriteSessionScope())
			{
				var reportDefinition = _reportDataManager.GetReportDefinitionInfo(_id);
				if (userRights.AllowManageReportTemplates(reportDefinition.ProjectId) != PermissionCheckResult.Allowed)
					throw new PermissionException(userRights.AllowManageReportTemplates(reportDefinition.ProjectId));
				reportDefinition.Name = _newName;
				scope.Commit();
				return reportDefinition.Version;
			}
		}

		/// <summary>
		/// Besides the flag, ownership always moves to the caller, whichever value is set; a
		/// definition made private this way is then visible through GetReportDefinition only to
		/// that caller.
		/// </summary>
		public int ChangeReportDefinitionPrivate(int _id, bool _private)
		{
			UserRightsInCustomer userRights = ServerRightsManager.GetUserRightsInCustomer();
			using (ReadWriteSessionScope scope = new ReadWriteSessionScope())
			{
				var reportDefinition = _reportDataManager.GetReportDefinitionInfo(_id);
				if (userRights.AllowManageReportTemplates(reportDefinition.ProjectId) != PermissionCheckResult.Allowed)
					throw new PermissionException(userRights.AllowManageReportTemplates(reportDefinition.ProjectId));
				reportDefinition.Private = _private;
				reportDefinition.Owner = UserDataManager.GetUserInfo(userRights.UserId, false);
				scope.Commit();
				return reportDefinition.Version;
			}
		}

		/// <summary>
		/// Copies a definition, possibly into another project. This requires the manage-templates
		/// right on both the source project and the target project.
		/// </summary>
		public ReportDefinitionInfo CopyReportDefinition(int _id, int _targetProjectId, string _copyOfString, bool useCopyOfAsNewName = false)
		{
			UserRightsInCustomer userRights = ServerRightsManager.GetUserRightsInCustomer();
			int newId;
			using (ReadWriteSessionScope scope = new ReadWriteSessionScope())
			{
				ReportDefinition original = _reportDataManager.GetReportDefinition(_id);
				// Prava pre zdrojovy aj cieľový projekt
				if (userRights.AllowManageReportTemplates(original.ProjectId) != PermissionCheckResult.Allowed)
					throw new PermissionException(userRights.AllowManageReportTemplates(original.ProjectId));
				if (userRights.AllowManageReportTemplates(_targetProjectId) != PermissionCheckResult.Allowed)
					throw new PermissionException(userRights.AllowManageReportTemplates(_targetProjectId));

				// Vyrobím kópiu originálu, zmením iba metadáta, aby sme zbytočne nevyrábali nový xml
				ReportDefinition replacement = original.GetTransientCopy();
				// Example: useCopyOfAsNewName with "Weekly" gives "Weekly". Otherwise a copy
				// within the same project of "Sales" with prefix "Copy of " gives "Copy of Sales",
				// and a copy into another project keeps "Sales".
				if (useCopyOfAsNewName && !string.IsNullOrWhiteSpace(_copyOfString))
				{
					replacement.Name = _copyOfString;
				}
				else if (replacement.ProjectId == _targetProjectId)
				{
					// Pokiaľ kopírujeme v rámci projektu, musíme tu spravit Copy of name
					replacement.Name = _copyOfString + replacement.Name;
				}
				replacement.Owner = UserDataManager.GetUserInfo(userRights.UserId, false);
				// Set only after the name rule above, which compares the target with the source
				// project id still held by the copy.
				replacement.ProjectId = _targetProjectId;
                // The final name is adjusted against the names already in the target project.
                replacement.Name = GenericHelper.GetNextAvailableName(replacement.Name, _reportDataManager.GetReportDefinitionNames(_targetProjectId));
				// The transient copy is saved as a new entity, and its Id is read only after
				// Commit.
				scope.SaveOrUpdate(replacement);
				scope.Commit();
				newId = replacement.Id;
			}
			// The new definition's info is reloaded in a fresh read-only scope and returned.
			using (new ReadOnlySessionScope())
			{
				return _reportDataManager.GetReportDefinitionInfo(newId);
			}
		}

		/// <summary>
		/// Vrati von metadata pluginov, ktore mozu byt dostupne v projektoch podla zadanych zoznamov id-ciek projektov
		/// </summary>
		public IDictionary<int, IList<ServerSideReportPluginDescriptor>> GetServerSideReportPlugins(IList<int> _projectIds)
		{
			// Every requested project must be accessible before any descriptor is gathered; one
			// denial throws for the whole call.
			UserRightsInCustomer userRights = ServerRightsManager.GetUserRightsInCustomer();
			// Overenie prav cez vsetky projekty
			foreach (int projectId in _projectIds)
			{
				if (!userRights.AllowProjectAccess(projectId))
				{
					throw new PermissionException("Access not permitted", PermissionCheckResult.Denied);
				}
			}
			using (new ReadOnlySessionScope())
			{
				var descriptors = new Dictionary<int, IList<ServerSideReportPluginDescriptor>>();
				// Every project id maps to the descriptors of all plugins the server manager
				// returns, and nothing here filters them by project. An empty id list yields an
				// empty dictionary.
				foreach (int projectId in _projectIds)
				{
					List<ServerSideReportPluginDescriptor> projectDescriptors = new List<ServerSideReportPluginDescriptor>();
					foreach (IServerSideReportPlugin plugin in _serverReportManager.GetServerSideReportPlugins())
					{
						projectDescriptors.Add(plugin.GetDescriptor());
					}
					// A project id that appears twice in the input makes Dictionary.Add throw
					// ArgumentException.
					descriptors.Add(projectId, projectDescriptors);
				}
				return descriptors;
			}
		}

		#endregion
	}
}
