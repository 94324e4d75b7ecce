/*
 * Runs a spreadsheet import into one project folder as a long-running task. Execute takes the
 * uploaded bytes, which are either an Excel workbook or a zip whose top-level .xls entry is the
 * workbook, and opens them with FlexCel. It scans the visible worksheets whose names match the
 * localized requirement, defect, test case or test scenario sheet names, and fills _Settings with
 * each sheet's values, field mappings and import key. It then reports progress and hands the
 * workspace to the server import manager type by type, followed by dependency, test job and
 * hierarchy creation for the new objects. The read-write session is committed only when no error
 * was reported or when incorrect rows are to be ignored, and the target folder is blocked from
 * deletion while the task runs.
 */
using aqua.BusinessLogic.ServerSide.LongRunningTask.Import;
using aqua.BusinessLogic.ServerSide.Objects;
using aqua.BusinessLogic.ServerSide.Util;
using aqua.Dto;
using aqua.Dto.Customization;
using aqua.Dto.Import;
using aqua.Dto.Reports;
using aqua.Dto.Utils;
using aqua.LongRunningTask;
using aqua.DataAccess.NHibernateSupport;
using aqua.DI;
using FlexCel.Core;
using FlexCel.XlsAdapter;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace aqua.BusinessLogic.ServerSide.LongRunningTask
{
    /// <summary>
    /// Execute mutates _Settings while scanning the workbook, so the settings hold per-run state
    /// such as StartRowNumber and the chosen worksheets, not just the constructor arguments.
    /// </summary>
    public class ImportFromFileTask : ProjectAwareLongRunningTask
    {
        private static readonly ILog _Log = LogManager.GetLogger(typeof(ImportFromFileTask));

        /// <summary>
        /// Rights of the user who started the import; they are passed into the ImportWorkspace.
        /// </summary>
        private UserRightsInProject _InitiatorUserRights;
        private string _FileName;
        /// <summary>
        /// Raw uploaded bytes, read as a zip when _FileName ends in .zip in any letter case, and
        /// otherwise read as the workbook itself.
        /// </summary>
        private byte[] _File;
        /// <summary>
        /// Built once in the constructor and filled further by Execute with the worksheets,
        /// mappings and keys it finds.
        /// </summary>
        private ImportSettings _Settings;

        /// <summary>
        /// Fixes the parse options: the first row is the header, worksheet names use the English
        /// culture, and StartRowNumber is 0, which Execute reads as "header row not yet known".
        /// _ignoreIncorrectRow decides whether an import with row errors is still committed.
        /// </summary>
        public ImportFromFileTask(UserRightsInProject _initiatorUserRights, byte[] _file, string _fileName, int _projectId, int _folderId, bool _ignoreIncorrectRow)
        {
            _InitiatorUserRights = _initiatorUserRights;
            _File = _file;
            _FileName = _fileName;

            _Settings = new ImportSettings()
            {
                ProjectId = _projectId,
                ProjectFolderId = _folderId,
                UseFirstLineAsHeader = true,
                CultureName = ImportHelper.CultureNameEn,
                IgnoreIncorrectRow = _ignoreIncorrectRow,
                StartRowNumber = 0,
            };
        }

        // this is not thread safe. It accesses mutable fields.

        public override void Execute()
        {
            _Log.DebugFormat("{0}: Going to import file {1} in project {2}", Guid, _FileName, _Settings.ProjectId);

            // Publishes an Initializing state with zero counts before any work, so the task info
            // already shows progress if reading the file fails.
            GetImportLongRunningTaskInfo().UpdateProgress(ImportLongRunningTaskPhase.Initializing, 0, 0, 0);
            try
            {
                // Keeps the target folder from being deleted while the task runs. The entry is
                // keyed by this task's Guid and is removed in the inner finally and again in the
                // outer catch; the outer catch covers failures before the inner try, such as the
                // culture lookup, session creation or template loading.
                LongRunningTaskDeleteFolderBlocker.Instance.AddFolder(_Settings.ProjectId, _Settings.ProjectFolderId, Guid);
                var culture = CultureInfoHelper.GetCulture(_Settings.CultureName);
                // Everything the import manager writes happens inside this session, and
                // scope.Commit() is called only in the success branch below.
                using (ReadWriteSessionScope scope = new ReadWriteSessionScope())
                {
                    // Project template that is used to auto-map worksheet columns to fields.
                    var templateHolder = DataAccess.Caching.ProjectCache.Instance.GetCompleteProjectTemplateByProject(_Settings.ProjectId);
                    Stream excelStream = null;
                    Stream zipStream = null;
                    try
                    {
                        var workspace = new ImportWorkspace(_Settings, _InitiatorUserRights, culture);
                        var file = new XlsFile();

                        // The extension test ignores case, so "Data.ZIP" is also unpacked.
                        if (Path.GetExtension(_FileName).Equals(".zip", StringComparison.InvariantCultureIgnoreCase))
                        {
                            zipStream = new MemoryStream(_File);
                            try
                            {
                                var archive = new ZipArchive(zipStream, ZipArchiveMode.Read);
                                // Picks the first entry at the archive root with the extension
                                // .xls. "Import.XLS" matches, while "sub/Import.xls" and
                                // "Import.xlsx" do not, because Path.GetExtension returns ".xlsx"
                                // for the latter.
                                var entry = archive.Entries.FirstOrDefault(a =>
                                        !a.FullName.Contains('/') && !a.FullName.Contains('\\')
                                                && Path.GetExtension(a.FullName).Equals(".xls", StringComparison.InvariantCultureIgnoreCase));
                                if (entry != null)
                                {
                                    excelStream = new MemoryStream(entry.GetArchiveContent());
                                    // The whole entry list, the workbook entry included, is handed
                                    // to the workspace.
                                    workspace.PopulateArchive(archive.Entries.ToList());
                                }
                                else
                                {
                                    // An archive without such an entry leaves excelStream null;
                                    // the recorded error keeps the open step below from running.
                                    workspace.ImportReturnObject.ErrorReport.AddNewErrorToReport(ImportErrorType.ExcelFileNotFoundInAnArchive, 0, 0, null, null, null, null);
                                }
                            }
                            catch (InvalidDataException)
                            {
                                // ZipArchive throws InvalidDataException when the bytes are not a
                                // readable zip, and this is reported as an import error rather
                                // than an internal failure.
                                workspace.ImportReturnObject.ErrorReport.AddNewErrorToReport(ImportErrorType.ArchivedFileIsNotAnArchive, 0, 0, null, null, null, null);
                            }
                        }
                        else
                        {
                            excelStream = new MemoryStream(_File);
                        }

                        // Every path that leaves excelStream null adds an error first, so this
                        // check also guarantees that Open gets a stream.
                        if (workspace.ImportReturnObject.ErrorReport.ErrorList.Count == 0)
                        {
                            try
                            {
                                file.Open(excelStream);
                            }
                            catch (FlexCelXlsAdapterException)
                            {
                                // A file that FlexCel cannot parse becomes a CorruptedExcelFile
                                // error, which leads to the Failed branch at the end rather than
                                // to the outer catch.
                                workspace.ImportReturnObject.ErrorReport.AddNewErrorToReport(ImportErrorType.CorruptedExcelFile, 0, 0, null, null, null, null);
                            }
                        }
                        // Any archive or open error skips the whole import and ends in the Failed
                        // status with zero counts below.
                        if (workspace.ImportReturnObject.ErrorReport.ErrorList.Count == 0)
                        {
                            // FlexCel sheet indexes start at 1, hence the range 1..SheetCount.
                            // Setting ActiveSheet makes SheetName and SheetVisible refer to that
                            // sheet.
                            for (int i = 1; i <= file.SheetCount; i++)
                            {
                                file.ActiveSheet = i;
                                // Sheets that are not visible are skipped without recording an
                                // error.
                                if (file.SheetVisible == TXlsSheetVisible.ExcelSheetVisible_Visible)
                                {
                                    // Names are compared, ignoring case, with the localized sheet
                                    // names for the fixed English culture. A visible sheet that
                                    // matches none of the four goes to the WorksheetNotFound
                                    // branch.
                                    if (ImportExportExtensions.GetWorksheetName(ObjectType.Requirement, culture)
                                            .Equals(file.SheetName, StringComparison.InvariantCultureIgnoreCase)
                                        || ImportExportExtensions.GetWorksheetName(ObjectType.Defect, culture)
                                            .Equals(file.SheetName, StringComparison.InvariantCultureIgnoreCase)
                                        || ImportExportExtensions.GetWorksheetName(ObjectType.TestCase, culture)
                                            .Equals(file.SheetName, StringComparison.InvariantCultureIgnoreCase)
                                        || ImportExportExtensions.GetWorksheetName(ObjectType.TestScenario, culture)
                                            .Equals(file.SheetName, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        var workSheet = new WorkSheet(file.SheetName, _FileName);
                                        // Fills WorkSheetValues from the active sheet and returns
                                        // the key column's header. A null result is reported as a
                                        // missing "Id" cell, and the sheet is not imported.
                                        string keyColumn = ImportHelper.ReadCellValuesFindKeyColumn(file, workSheet.WorkSheetValues);
                                        if (keyColumn == null)
                                        {
                                            workspace.ImportReturnObject.ErrorReport.AddNewErrorToReport(ImportErrorType.CellWithSpecifiedValueIsNotFound, 0, 0, file.SheetName, null, "Id", null);
                                        }
                                        else
                                        {
                                            // The first accepted sheet fixes the header row as its
                                            // smallest row key, and every later sheet must start
                                            // on the same row. For example, a requirement sheet
                                            // with its header on row 3 sets StartRowNumber to 3; a
                                            // defect sheet starting on row 1 then throws, and the
                                            // outer catch reports that as an internal error.
                                            if (_Settings.StartRowNumber == 0)
                                            {
                                                _Settings.StartRowNumber = workSheet.WorkSheetValues.Keys.Min();
                                            }
                                            else if (_Settings.StartRowNumber != workSheet.WorkSheetValues.Keys.Min())
                                            {
                                                throw new Exception(@"All worksheets header rows must be on the same row number.");
                                            }

                                            // The header row is one of the entries, so a count of
                                            // 1 means a header with no data rows.
                                            if (workSheet.WorkSheetValues.Count() <= 1)
                                            {
                                                workspace.ImportReturnObject.ErrorReport.AddNewErrorToReport(ImportErrorType.WorksheetIsEmpty, 0, 0, file.SheetName, null, null, null);
                                            }
                                            else
                                            {
                                                // Only the settings of the sheet's own type are
                                                // filled: its worksheet, its import flag, its
                                                // auto-mapped fields and its import key.
                                                if (ImportExportExtensions.GetWorksheetName(ObjectType.Defect, culture).Equals(file.SheetName, StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    _Settings.DefectWorkSheet = workSheet;
                                                    _Settings.ImportDefect = true;
                                                    _Settings.ImportFieldsDefect = ImportHelper.CreateAutoMappings(ObjectType.Defect, templateHolder, workSheet, culture);
                                                    if (keyColumn != null)
                                                    {
                                                        // The import key is the Name of the mapped field
                                                        // whose DisplayName equals the key column header,
                                                        // ignoring case, or null when no mapping has that
                                                        // display name.
                                                        _Settings.DefectImportKey = _Settings.ImportFieldsDefect.FirstOrDefault(a => keyColumn.Equals(a.DisplayName, StringComparison.InvariantCultureIgnoreCase))?.Name;
                                                    }
                                                }
                                                else if (ImportExportExtensions.GetWorksheetName(ObjectType.Requirement, culture).Equals(file.SheetName, StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    _Settings.RequirementWorkSheet = workSheet;
                                                    _Settings.ImportRequirement = true;
                                                    _Settings.ImportFieldsRequirement = ImportHelper.CreateAutoMappings(ObjectType.Requirement, templateHolder, workSheet, culture);
                                                    if (keyColumn != null)
                                                    {
                                                        _Settings.RequirementImportKey = _Settings.ImportFieldsRequirement.FirstOrDefault(a => keyColumn.Equals(a.DisplayName, StringComparison.InvariantCultureIgnoreCase))?.Name;
                                                    }
                                                }
                                                else if (ImportExportExtensions.GetWorksheetName(ObjectType.TestCase, culture).Equals(file.SheetName, StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    _Settings.TestCaseWorkSheet = workSheet;
                                                    _Settings.ImportTestCase = true;
                                                    _Settings.ImportFieldsTestCase = ImportHelper.CreateAutoMappings(ObjectType.TestCase, templateHolder, workSheet, culture);
                                                    if (keyColumn != null)
                                                    {
                                                        _Settings.TestCaseImportKey = _Settings.ImportFieldsTestCase.FirstOrDefault(a => keyColumn.Equals(a.DisplayName, StringComparison.InvariantCultureIgnoreCase))?.Name;
                                                    }
                                                }
                                                else if (ImportExportExtensions.GetWorksheetName(ObjectType.TestScenario, culture).Equals(file.SheetName, StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    _Settings.TestScenarioWorkSheet = workSheet;
                                                    _Settings.ImportTestScenario = true;
                                                    _Settings.ImportFieldsTestScenario = ImportHelper.CreateAutoMappings(ObjectType.TestScenario, templateHolder, workSheet, culture);
                                                    if (keyColumn != null)
                                                    {
                                                        _Settings.TestScenarioImportKey = _Settings.ImportFieldsTestScenario.FirstOrDefault(a => keyColumn.Equals(a.DisplayName, StringComparison.InvariantCultureIgnoreCase))?.Name;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // The unknown sheet is recorded along with the four
                                        // accepted names joined by commas, and scanning continues
                                        // with the next sheet. The error still counts toward the
                                        // report that is checked before commit.
                                        workspace.ImportReturnObject.ErrorReport.AddNewErrorToReport(ImportErrorType.WorksheetNotFound,
                                            0, 0, file.SheetName, null, null, ImportExportExtensions.GetWorksheetName(ObjectType.Requirement, culture) + "," + ImportExportExtensions.GetWorksheetName(ObjectType.Defect, culture) + "," + ImportExportExtensions.GetWorksheetName(ObjectType.TestCase, culture) + "," + ImportExportExtensions.GetWorksheetName(ObjectType.TestScenario, culture));
                                    }
                                }
                            }

                            // Data-row counts per type, each being the sheet's entry count minus
                            // the header row; they stay 0 for types that are not imported.
                            int numberOfDefects = 0;
                            int numberOfRequirements = 0;
                            int numberOfTestCases = 0;
                            int numberOfTestScenarios = 0;
                            
                            // Phases the progress display should expect. Initializing and
                            // Finalizing are always included and the others depend on which sheets
                            // were accepted; the list is sorted by enum value before it is
                            // published.
                            List<ImportLongRunningTaskPhase> reason = new List<ImportLongRunningTaskPhase> { ImportLongRunningTaskPhase.Initializing, ImportLongRunningTaskPhase.Finalizing };

                            if (_Settings.ImportDefect)
                            {
                                numberOfDefects = _Settings.DefectWorkSheet.WorkSheetValues.Count() - 1;
                                reason.Add(ImportLongRunningTaskPhase.ImportDefects);
                            }
                            if (_Settings.ImportRequirement)
                            {
                                numberOfRequirements = _Settings.RequirementWorkSheet.WorkSheetValues.Count() - 1;
                                reason.Add(ImportLongRunningTaskPhase.ImportRequirements);
                                reason.Add(ImportLongRunningTaskPhase.CreateHierarchyRelations);
                            }
                            if (_Settings.ImportTestCase)
                            {
                                numberOfTestCases = _Settings.TestCaseWorkSheet.WorkSheetValues.Count() - 1;
                                reason.Add(ImportLongRunningTaskPhase.ImportTestCases);
                            }
                            if (_Settings.ImportTestScenario)
                            {
                                numberOfTestScenarios = _Settings.TestScenarioWorkSheet.WorkSheetValues.Count() - 1;
                                reason.Add(ImportLongRunningTaskPhase.ImportTestScenarios);
                                reason.Add(ImportLongRunningTaskPhase.CreateTestJobs);
                            }
                            
                            // Example: a requirement sheet with 11 entries and a test case sheet
                            // with 6 entries give 10 + 5 = 15 processable rows.
                            int numberOfAllProcessableRows = numberOfDefects + numberOfRequirements + numberOfTestCases + numberOfTestScenarios;
                            GetImportLongRunningTaskInfo().UpdateProgress(ImportLongRunningTaskPhase.Initializing, 0, numberOfAllProcessableRows, 0, reason: reason.OrderBy(a => a).ToList());

                            // Shared by all import calls and the follow-up steps, so dependencies,
                            // test jobs and hierarchy can work across objects from different
                            // sheets. The Count check below relies on the imports adding to it.
                            Dictionary<string, aquaThinBaseObject> newObjectBusinessIds = new Dictionary<string, aquaThinBaseObject>();
                            // Passed to the test scenario import and later to CreateTestJobs.
                            Dictionary<string, List<TestJobHolder>> newTestScenariosByName = new Dictionary<string, List<TestJobHolder>>();

                            var serverImportManager = ServiceLocator.ServiceProvider.GetRequiredService<IServerImportManager>();

                            // Types run in a fixed order: requirements, defects, test cases, then
                            // test scenarios. The completed-row figure in each progress update is
                            // the sum of the rows of the types before it; for example, 10
                            // requirements and 4 defects make the test case phase start at 14.
                            if (_Settings.ImportRequirement)
                            {
                                GetImportLongRunningTaskInfo().UpdateProgress(ImportLongRunningTaskPhase.ImportRequirements, 0, numberOfAllProcessableRows, 0);
                                serverImportManager.ImportRequirements(workspace, newObjectBusinessIds);
                            }
                            if (_Settings.ImportDefect)
                            {
                                GetImportLongRunningTaskInfo().UpdateProgress(ImportLongRunningTaskPhase.ImportDefects, numberOfRequirements, numberOfAllProcessableRows, workspace.ImportReturnObject.ErrorReport.ErrorList.Count);
                                serverImportManager.ImportDefects(workspace, newObjectBusinessIds);
                            }
                            if (_Settings.ImportTestCase)
                            {
                                GetImportLongRunningTaskInfo().UpdateProgress(ImportLongRunningTaskPhase.ImportTestCases, numberOfDefects + numberOfRequirements, numberOfAllProcessableRows, workspace.ImportReturnObject.ErrorReport.ErrorList.Count);
                                serverImportManager.ImportTestCase(workspace, newObjectBusinessIds);
                            }
                            if (_Settings.ImportTestScenario)
                            {
                                GetImportLongRunningTaskInfo().UpdateProgress(ImportLongRunningTaskPhase.ImportTestScenarios, numberOfDefects + numberOfRequirements + numberOfTestCases, numberOfAllProcessableRows, workspace.ImportReturnObject.ErrorReport.ErrorList.Count);
                                serverImportManager.ImportTestScenario(workspace, newObjectBusinessIds, newTestScenariosByName);
                            }

                            // The linking steps run only when the imports recorded at least one
                            // new object.
                            if (newObjectBusinessIds.Count > 0)
                            {
                                GetImportLongRunningTaskInfo().UpdateProgress(ImportLongRunningTaskPhase.CreateDependencies, numberOfAllProcessableRows, numberOfAllProcessableRows, workspace.ImportReturnObject.ErrorReport.ErrorList.Count);
                                serverImportManager.CreateDependenciesForAllObjectType(newObjectBusinessIds, workspace);

                                GetImportLongRunningTaskInfo().UpdateProgress(ImportLongRunningTaskPhase.CreateTestJobs, numberOfAllProcessableRows, numberOfAllProcessableRows, workspace.ImportReturnObject.ErrorReport.ErrorList.Count);
                                serverImportManager.CreateTestJobs(newObjectBusinessIds, newTestScenariosByName, workspace);

                                GetImportLongRunningTaskInfo().UpdateProgress(ImportLongRunningTaskPhase.CreateHierarchyRelations, numberOfAllProcessableRows, numberOfAllProcessableRows, workspace.ImportReturnObject.ErrorReport.ErrorList.Count);
                                serverImportManager.CreateHierarchy(newObjectBusinessIds, workspace);
                            }

                            GetImportLongRunningTaskInfo().UpdateProgress(ImportLongRunningTaskPhase.Finalizing, numberOfAllProcessableRows, numberOfAllProcessableRows, workspace.ImportReturnObject.ErrorReport.ErrorList.Count);

                            // With IgnoreIncorrectRow the session is committed even when rows
                            // failed, which gives PartialFinished along with the error list.
                            // Without it, any error leaves the session uncommitted and the task
                            // Failed.
                            if (workspace.ImportReturnObject.ErrorReport.NoErrorInReport || _Settings.IgnoreIncorrectRow)
                            {
                                scope.Commit();
                                if (workspace.ImportReturnObject.ErrorReport.NoErrorInReport)
                                {
                                    GetImportLongRunningTaskInfo().SetFinalStatus(LongRunningTaskStatus.Finished, ImportLongRunningTaskPhase.Finished,
                                        numberOfAllProcessableRows, numberOfAllProcessableRows, 0);
                                }
                                else
                                {
                                    GetImportLongRunningTaskInfo().SetFinalStatus(LongRunningTaskStatus.PartialFinished, ImportLongRunningTaskPhase.Finished,
                                        numberOfAllProcessableRows, numberOfAllProcessableRows, 0, null, workspace.ImportReturnObject.ErrorReport.ErrorList);
                                }
                            }
                            else
                            {
                                GetImportLongRunningTaskInfo().SetFinalStatus(LongRunningTaskStatus.Failed, ImportLongRunningTaskPhase.Finished,
                                    numberOfAllProcessableRows, numberOfAllProcessableRows, workspace.ImportReturnObject.ErrorReport.ErrorList.Count, LongRunningTaskMessageId.ImportFileIsIncorrect, workspace.ImportReturnObject.ErrorReport.ErrorList);
                                // The imported id lists are cleared because nothing was committed,
                                // so the return object names no objects.
                                workspace.ImportReturnObject.ImportedDefectIds.Clear();
                                workspace.ImportReturnObject.ImportedRequirementIds.Clear();
                                workspace.ImportReturnObject.ImportedTestCaseIds.Clear();
                                workspace.ImportReturnObject.ImportTestScenarioIds.Clear();
                            }
                        }
                        else
                        {
                            // Reached only for archive or open errors; the counts are 0 because no
                            // sheet was read.
                            GetImportLongRunningTaskInfo().SetFinalStatus(LongRunningTaskStatus.Failed, ImportLongRunningTaskPhase.Finished, 0, 0, workspace.ImportReturnObject.ErrorReport.ErrorList.Count, LongRunningTaskMessageId.ImportFileIsIncorrect, workspace.ImportReturnObject.ErrorReport.ErrorList);
                        }
                    }
                    finally
                    {
                        // The streams are disposed whether the import succeeded, failed or threw,
                        // and either may be null depending on the path taken.
                        excelStream?.Dispose();
                        zipStream?.Dispose();

                        LongRunningTaskDeleteFolderBlocker.Instance.RemoveFolder(Guid);
                    }
                }
            }
            catch (Exception byEx)
            {
                // Any exception, including the header-row mismatch thrown above, ends the task as
                // Failed with ImportInternalError and the exception attached.
                GetImportLongRunningTaskInfo().SetFinalStatus(LongRunningTaskStatus.Failed, 0, 1, 1, LongRunningTaskMessageId.ImportInternalError, byEx);
                string message = string.Format("{0}: Failed to import into folder {1} in project {2}", Guid, _Settings.ProjectFolderId, _Settings.ProjectId);
                _Log.Error(message, byEx);
                LongRunningTaskDeleteFolderBlocker.Instance.RemoveFolder(Guid);
            }
        }

        /// <summary>
        /// Called from the base constructor, so it runs before this class's constructor body and
        /// must not read _Settings or the other fields. It uses only Guid, which is set before the
        /// call.
        /// </summary>
        protected override LongRunningTaskInfo PrepareLongRunningTaskInfo()
        {
            return new ImportLongRunningTaskInfo(Guid, TaskType);
        }

        /// <summary>
        /// The cast succeeds because PrepareLongRunningTaskInfo above creates an
        /// ImportLongRunningTaskInfo.
        /// </summary>
        protected ImportLongRunningTaskInfo GetImportLongRunningTaskInfo()
        {
            return GetTaskInfo() as ImportLongRunningTaskInfo;
        }

        public override LongRunningTaskType TaskType => LongRunningTaskType.Import;

        /// <summary>
        /// Reads the id from _Settings.
        /// </summary>
        public int ProjectId => _Settings.ProjectId;
    }
}
