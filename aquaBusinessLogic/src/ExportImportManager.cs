/*
 * Remote entry point for exporting and importing project items. It stores and deletes saved export
 * options and import settings per project, runs synchronous exports and imports, and starts
 * long-running import and export tasks. Calls get the caller's rights from ServerRightsManager and
 * work inside a read-only or read-write session scope. Export and import work is delegated to the
 * injected IServerExportManager and IServerImportManager, while option storage goes through
 * ExportImportDataManager. An import is committed only when its error report is clean or incorrect
 * rows are to be ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Dto.Export;
using aqua.Remoting;
using aqua.Interfaces;
using aqua.DataAccess;
using aqua.Dto.Import;
using log4net;
using aqua.BusinessLogic.ServerSide;
using aqua.Exceptions;
using aqua.BusinessLogic.ServerSide.Util;
using aqua.DataAccess.NHibernateSupport;
using System.Security.Permissions;
using aqua.BusinessLogic.ServerSide.Objects;
using aqua.Dto.RightsManagement;
using aqua.LongRunningTask;
using aqua.BusinessLogic.ServerSide.LongRunningTask;
using Microsoft.Extensions.DependencyInjection;
using aqua.DI;
using aqua.BusinessLogic.ServerSide.LongRunningTask.Import;

namespace aqua.BusinessLogic
{
    [ExposeRemoting(SoapUrl = "ExportImportManager.soap")]
    public class ExportImportManager : MarshalByRefObject, IExportImportManager
    {
        private readonly IServerExportManager _serverExportManager;
        private readonly IServerImportManager _serverImportManager;

        public ExportImportManager(IServerExportManager serverExportManager, IServerImportManager serverImportManager)
        {
            _serverExportManager = serverExportManager;
            _serverImportManager = serverImportManager;
        }

        /// <summary>
        /// Resolves both server managers from the global ServiceLocator.
        /// </summary>
        public ExportImportManager()
            : this(ServiceLocator.ServiceProvider.GetRequiredService<IServerExportManager>(), ServiceLocator.ServiceProvider.GetRequiredService<IServerImportManager>())
        {
        }

        #region IExportImportManager members

        public IList<ExportOptions> GetExportOptions(int _projectId)
        {
            // The returned rights are discarded; only the call itself guards the read.
            ServerRightsManager.GetUserRightsInProject(_projectId);
            using (new ReadOnlySessionScope()) {
                return ExportImportDataManager.GetExportOptions(_projectId);
            }
        }

        public int SaveExportOptions(ExportOptions _options)
        {
            ServerRightsManager.GetUserRightsInProject(_options.ProjectId);
            using (var scope = new ReadWriteSessionScope()) {
                //load persistent version and evict from session because of mapping restrictions of export options / export field
                //(to prevent reading back export fields from session, which may be attached to different export options)
                if (_options.Id != 0) {
                    // An existing options row may not move to another project; when no row is
                    // found, this check is skipped.
                    var options = ExportImportDataManager.GetExportOptionsById(_options.Id);
                    if (options != null && options.ProjectId != _options.ProjectId) //not allowed, changing project Id of existing options
                        throw new PermissionException("changing project IDs of options is not allowed");
                    scope.Session.Evict(options);
                }
                // Each field is stamped with the object type of the list it came in, whatever the
                // client sent; for example, every entry of TestCaseExportFields becomes
                // ObjectType.TestCase.
                foreach (var defectField in _options.DefectExportFields)
                    defectField.ObjectType = Dto.ObjectType.Defect;
                foreach (var requirementField in _options.RequirementExportFields)
                    requirementField.ObjectType = Dto.ObjectType.Requirement;
                foreach (var testCaseField in _options.TestCaseExportFields)
                    testCaseField.ObjectType = Dto.ObjectType.TestCase;
                foreach (var testScenarioField in _options.TestScenarioExportFields)
                    testScenarioField.ObjectType = Dto.ObjectType.TestScenario;
                scope.SaveOrUpdate(_options);
                scope.Commit();
            }
            // For new options (Id 0), this is the id assigned by SaveOrUpdate.
            return _options.Id;
        }

        public void DeleteExportOptions(int _id)
        {
            ExportOptions options = null;

            // The options are read in a separate read-only scope only to learn their project for
            // the rights check; the delete then runs in its own read-write scope.
            using (new ReadOnlySessionScope())
            {
                options = ExportImportDataManager.GetExportOptionsById(_id);
            }

            if (options != null)
            {
                ServerRightsManager.GetUserRightsInProject(options.ProjectId);
            }

            using (var scope = new ReadWriteSessionScope())
            {
                ExportImportDataManager.DeleteExportOptions(_id);
                scope.Commit();
            }
        }

        public List<ExportFile> ExportToFile(ExportOptions _options)
        {
            var userRights = ServerRightsManager.GetUserRightsInCustomer();
            List<ExportFile> exports;
            // Only project access is checked here, as a boolean; a refusal is reported as Denied.
            if (userRights.AllowProjectAccess(_options.ProjectId))
            {
                using (new ReadOnlySessionScope())
                {
                    // The export runs in a read-only scope and receives the customer-wide rights.
                    exports = _serverExportManager.ExportToFile(_options, userRights);
                }
            }
            else
            {
                throw new PermissionException(PermissionCheckResult.Denied);
            }
            return exports;
        }

        public ImportReturnObject ImportFromFile(ImportSettings _settings)
        {
            var userRightsInProject = ServerRightsManager.GetUserRightsInProject(_settings.ProjectId);
            // The culture named in the settings is resolved before the session opens and goes into
            // the workspace with the settings and the project rights.
            var cultureInfo = CultureInfoHelper.GetCulture(_settings.CultureName);
            using (var scope = new ReadWriteSessionScope())
            {
                var importWorkspace = new ImportWorkspace(_settings, userRightsInProject, cultureInfo);
                _serverImportManager.ImportFromFile(importWorkspace);
                // Example: a file with one bad row and IgnoreIncorrectRow false leaves the scope
                // uncommitted; with IgnoreIncorrectRow true, the scope is committed despite the
                // reported errors.
                if (importWorkspace.ImportReturnObject.ErrorReport.NoErrorInReport || _settings.IgnoreIncorrectRow)
                {
                    scope.Commit();
                }
                else
                {
                    //Do not save items
                    importWorkspace.ImportReturnObject.ImportedDefectIds.Clear();
                    importWorkspace.ImportReturnObject.ImportedRequirementIds.Clear();
                    importWorkspace.ImportReturnObject.ImportedTestCaseIds.Clear();
                    importWorkspace.ImportReturnObject.ImportTestScenarioIds.Clear();
                }
                // The error report is returned either way; when nothing was committed, its
                // imported-id lists are empty.
                return importWorkspace.ImportReturnObject;
            }
        }

        public IList<ImportSettings> GetImportSettings(int _projectId)
        {
            ServerRightsManager.GetUserRightsInProject(_projectId);
            using (new ReadOnlySessionScope()) {
                return ExportImportDataManager.GetImportSettings(_projectId);
            }
        }

        public int SaveImportSetting(ImportSettings _settings)
        {
            ServerRightsManager.GetUserRightsInProject(_settings.ProjectId);
            using (var scope = new ReadWriteSessionScope()) {
                //load persistent version and evict from session because of mapping restrictions of import settings / import field
                //(to prevent reading back import fields from session, which may be attached to different import settings)
                if (_settings.Id != 0) {
                    // Same rule as for export options: an existing setting keeps its project.
                    var options = ExportImportDataManager.GetImportSettingById(_settings.Id);
                    if (options != null && options.ProjectId != _settings.ProjectId) //not allowed, changing project Id of existing options
                        throw new PermissionException("changing project IDs of settings is not allowed");
                    scope.Session.Evict(options);
                }
                scope.SaveOrUpdate(_settings);
                scope.Commit();
            }
            // For a new setting (Id 0), this is the id assigned by SaveOrUpdate.
            return _settings.Id;
        }

        public void DeleteImportSetting(int _id)
        {
            ImportSettings settings = null;

            using (new ReadOnlySessionScope())
            {
                // The setting is read only to find its project for the rights check before the
                // separate delete scope.
                settings = ExportImportDataManager.GetImportSettingById(_id);
            }

            if (settings != null)
            {
                ServerRightsManager.GetUserRightsInProject(settings.ProjectId);
            }

            using (var scope = new ReadWriteSessionScope())
            {
                ExportImportDataManager.DeleteImportSetting(_id);
                scope.Commit();
            }
        }

        public LongRunningTaskInfo CreateImportFromFileTask(byte[] file, string fileName, int projectId, int folderId, bool ignoreIncorrectRow)
        {
            var userRightsInCustomer = ServerRightsManager.GetUserRightsInCustomer();
            // Import rights are checked on the customer rights for the target project and folder;
            // the task itself receives the project-level rights fetched afterwards.
            var permissionCheckResult = userRightsInCustomer.AllowImportItems(projectId, folderId);
            if (permissionCheckResult == PermissionCheckResult.Success)
                return ServerLongRunningTaskManager.Execute(new ImportFromFileTask(ServerRightsManager.GetUserRightsInProject(projectId), file, fileName, projectId, folderId, ignoreIncorrectRow));

            // Any non-success result is reported as Denied, not as the specific result the check
            // returned.
            throw new PermissionException(PermissionCheckResult.Denied);
        }

        public LongRunningTaskInfo CreateExportToFileTask(ImportExportOptions exportOptions)
        {
            var userRights = ServerRightsManager.GetUserRightsInCustomer();

            var permissionCheckResult = userRights.AllowExportItems(exportOptions.ProjectId, exportOptions.FolderId);
            if (permissionCheckResult == PermissionCheckResult.Success)
                return ServerLongRunningTaskManager.Execute(new ExportToFileTask(userRights, exportOptions));

            throw new PermissionException(PermissionCheckResult.Denied);
        }

        #endregion
    }
}
