/*
 * Tests the server's Excel export and import through SOAP services taken from the shared
 * ServerFixture. Each test logs in and builds a fresh project with one folder and its
 * requirements. Most tests then export those requirements, either as a long-running task or
 * directly with ExportToFile. A task is polled to its end by WaitFor, and its zip is fetched from
 * the file repository. The workbook is edited with NPOI or as a dictionary of row values and
 * imported into a second folder. Names are read back through a report and compared sorted. Saved
 * export options and import settings are also written and read back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using aqua.BusinessLogic;
using aqua.Dto;
using aqua.Dto.Export;
using aqua.Dto.Import;
using aqua.Dto.Reports;
using aqua.Dto.Requirements;
using aqua.Dto.Tree;
using aqua.Exceptions;
using aqua.LongRunningTask;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

namespace aqua.Tests.Server
{
    /// <summary>
    /// Excel export and import over the desktop client's channel behind the licence check: the
    /// workbooks the server writes are opened with NPOI, changed and imported back.
    /// </summary>
    [Collection("Server")]
    public class ExcelExportImportTest
    {
        /// <summary>
        /// The fixture is shared by every test in the "Server" collection, so each test logs in
        /// first and builds its own project rather than relying on data left by another test.
        /// </summary>
        private readonly ServerFixture _Server;

        public ExcelExportImportTest(ServerFixture _server)
        {
            _Server = _server;
        }

        /// <summary>A new project with a folder and a requirement per name; returns project and folder id.</summary>
        private Tuple<int, int> CreateProjectWithRequirements(params string[] _names)
        {
            // The project, requirement and report services come from the same fixture session, so
            // they act as the user from the last Login.
            var projects = _Server.Service<ProjectManager>("ProjectManager.soap");
            var requirements = _Server.Service<RequirementManager>("RequirementManager.soap");
            // The Guid in the name keeps each call's project distinct on a server that other tests
            // share.
            int projectId = projects.CreateProject("Excel " + Guid.NewGuid(), 0, false, false).ProjectId;
            int folderId = projects.CreateProjectFolder(new ProjectFolder { ProjectId = projectId, Name = "Folder" });
            // With no names, only the empty folder is made; tests that need special fields on
            // their requirements save them afterwards.
            foreach (string name in _names)
            {
                requirements.SaveRequirement(new Requirement { Name = name, ProjectId = projectId, ProjectFolderId = folderId }, true);
            }
            // Item1 is the project id and Item2 the folder id. Every test reads them in that
            // order.
            return Tuple.Create(projectId, folderId);
        }

        private string[] RequirementNames(int _projectId, int _folderId)
        {
            // The report is limited to the one folder, with default requirement options.
            var options = new ReportOptions { ProjectId = _projectId, FolderId = _folderId, RequirementOptions = new RequirementReportOptions() };
            // Sorting lets callers ignore the order the server returns. Duplicate names stay, so
            // two requirements named "Sheet B" appear twice.
            return _Server.Service<ReportManager>("ReportManager.soap").GetReport(options).RequirementReport.Requirements.Select(r => r.Requirement.Name).OrderBy(n => n).ToArray();
        }

        /// <summary>The task's info once it has finished, as the polling service gives it.</summary>
        private LongRunningTaskInfo WaitFor(LongRunningTaskInfo _started)
        {
            var polling = _Server.Service<PollingManager>("PollingManager.soap");
            // There are 300 polls 100 ms apart, so a task gets about 30 seconds plus call time
            // before the test fails.
            for (int i = 0; i < 300; i++)
            {
                LongRunningTaskInfo info = polling.GetLongRunningTaskInfo(_started.Guid);
                // The finished info is returned whether the task succeeded or failed, so callers
                // check Status themselves; the broken-file import below relies on getting a Failed
                // result back.
                if (info.IsFinished()) return info;
                Thread.Sleep(100);
            }
            // Reached only if no poll reported the task finished.
            throw new TimeoutException("Task " + _started.Guid + " did not finish.");
        }

        [Fact]
        public void ExportTaskWorkbookImportsBackWithChangedAndNewRows()
        {
            Assert.True(_Server.Login());
            var created = CreateProjectWithRequirements("Export A", "Export B");
            var exportImport = _Server.Service<ExportImportManager>("ExportImportManager.soap");

            // Recursive includes subfolders. Field Index 0 puts Id in column A and Index 1 puts
            // Name in column B, which is why names are read from cell 1 below.
            var options = new ImportExportOptions { ProjectId = created.Item1, FolderId = created.Item2, Recursive = true, CultureName = "en" };
            options.ImportExportObjectTypeOptions.Add(new ImportExportObjectTypeOptions
            {
                ObjectType = ObjectType.Requirement,
                GetItemsByFolder = true,
                Fields = { new ImportExportFieldHolder { Name = "Id", DisplayName = "Id", Index = 0 }, new ImportExportFieldHolder { Name = "Name", DisplayName = "Name", Index = 1 } }
            });
            // The cast is what exposes FileUrl. It holds only if polling hands back the
            // export-specific info type.
            var export = (ExportLongRunningTaskInfo)WaitFor(exportImport.CreateExportToFileTask(options));
            Assert.Equal(LongRunningTaskStatus.Finished, export.Status);

            HSSFWorkbook workbook;
            // Item2 of the repository tuple is the file bytes, read here as a zip archive. Single
            // fails the test unless the archive holds exactly one .xls entry.
            using (var archive = new ZipArchive(new MemoryStream(_Server.Service<AttachmentManager>("AttachmentManager.soap").GetFileFromRepository(export.FileUrl).Item2)))
            using (Stream xls = archive.Entries.Single(e => e.Name.EndsWith(".xls")).Open())
            {
                // The whole workbook is read while both streams are open. It stays usable after
                // the using blocks dispose them.
                workbook = new HSSFWorkbook(xls);
            }
            ISheet sheet = workbook.GetSheetAt(0);
            // Row 0 holds the field names, and rows 1 and 2 hold the two requirements.
            Assert.Equal(new[] { "Export A", "Export B" }, new[] { 1, 2 }.Select(r => sheet.GetRow(r).GetCell(1).StringCellValue).OrderBy(n => n));

            // The expected names on the import check require row 1 to hold "Export A", because its
            // name gets ", changed" appended.
            sheet.GetRow(1).GetCell(1).SetCellValue(sheet.GetRow(1).GetCell(1).StringCellValue + ", changed");
            // The new row 3 fills only the Name column and leaves no Id cell.
            sheet.CreateRow(3).CreateCell(1).SetCellValue("Export C");
            var changed = new MemoryStream();
            // Passing true leaves the MemoryStream open, so ToArray can still read it.
            workbook.Write(changed, true);
            // A separate folder keeps imported requirements apart from the originals, so both sets
            // can be checked on their own.
            int importFolderId = _Server.Service<ProjectManager>("ProjectManager.soap").CreateProjectFolder(new ProjectFolder { ProjectId = created.Item1, Name = "Imported" });
            LongRunningTaskInfo import = WaitFor(exportImport.CreateImportFromFileTask(changed.ToArray(), "changed.xls", created.Item1, importFolderId, false));

            // The import adds every row as a new item.
            Assert.Equal(LongRunningTaskStatus.Finished, import.Status);
            // Three items arrive in the import folder, including the changed row 1 despite its Id
            // cell. The original folder below keeps its two unchanged names, so no existing item
            // was updated.
            Assert.Equal(new[] { "Export A, changed", "Export B", "Export C" }, RequirementNames(created.Item1, importFolderId));
            Assert.Equal(new[] { "Export A", "Export B" }, RequirementNames(created.Item1, created.Item2));
            // Three arbitrary bytes are not a workbook. The import still starts a task, which ends
            // Failed with ImportFileIsIncorrect instead of the call throwing.
            LongRunningTaskInfo refused = WaitFor(exportImport.CreateImportFromFileTask(new byte[] { 1, 2, 3 }, "broken.xls", created.Item1, importFolderId, false));
            Assert.Equal(LongRunningTaskStatus.Failed, refused.Status);
            Assert.Equal(LongRunningTaskMessageId.ImportFileIsIncorrect, refused.MessageId);
        }

        [Fact]
        public void ExportOfAnEmptyFolderFinishes()
        {
            Assert.True(_Server.Login());
            // No names gives an empty folder. The export task must still finish even though no
            // requirement row is written.
            var created = CreateProjectWithRequirements();
            var options = new ImportExportOptions { ProjectId = created.Item1, FolderId = created.Item2, CultureName = "en" };
            options.ImportExportObjectTypeOptions.Add(new ImportExportObjectTypeOptions
            {
                ObjectType = ObjectType.Requirement,
                GetItemsByFolder = true,
                Fields = { new ImportExportFieldHolder { Name = "Id", DisplayName = "Id", Index = 0 }, new ImportExportFieldHolder { Name = "Name", DisplayName = "Name", Index = 1 } }
            });
            Assert.Equal(LongRunningTaskStatus.Finished, WaitFor(_Server.Service<ExportImportManager>("ExportImportManager.soap").CreateExportToFileTask(options)).Status);
        }

        [Fact]
        public void ExportArchiveImportsBackWithItsRichText()
        {
            Assert.True(_Server.Login());
            var created = CreateProjectWithRequirements();
            var requirements = _Server.Service<RequirementManager>("RequirementManager.soap");
            // Description carries HTML markup and PlainTextDescription its plain text, so the
            // round trip can tell which one was imported.
            requirements.SaveRequirement(new Requirement { Name = "Rich", Description = "<p>req <b>descr</b></p>", PlainTextDescription = "req descr", ProjectId = created.Item1, ProjectFolderId = created.Item2 }, true);
            var exportImport = _Server.Service<ExportImportManager>("ExportImportManager.soap");
            // IncludeRtfFiles is set so the rich description goes into the export. The whole zip,
            // not only its workbook, is imported below.
            var options = new ImportExportOptions { ProjectId = created.Item1, FolderId = created.Item2, CultureName = "en", IncludeRtfFiles = true };
            options.ImportExportObjectTypeOptions.Add(new ImportExportObjectTypeOptions
            {
                ObjectType = ObjectType.Requirement,
                GetItemsByFolder = true,
                Fields = { new ImportExportFieldHolder { Name = "Id", DisplayName = "Id", Index = 0 }, new ImportExportFieldHolder { Name = "Name", DisplayName = "Name", Index = 1 }, new ImportExportFieldHolder { Name = "Description", DisplayName = "Description", Index = 2 } }
            });
            var export = (ExportLongRunningTaskInfo)WaitFor(exportImport.CreateExportToFileTask(options));
            byte[] zip = _Server.Service<AttachmentManager>("AttachmentManager.soap").GetFileFromRepository(export.FileUrl).Item2;

            int importFolderId = _Server.Service<ProjectManager>("ProjectManager.soap").CreateProjectFolder(new ProjectFolder { ProjectId = created.Item1, Name = "Imported" });
            // The archive bytes go to the import unchanged, named with a .zip extension.
            Assert.Equal(LongRunningTaskStatus.Finished, WaitFor(exportImport.CreateImportFromFileTask(zip, "export.zip", created.Item1, importFolderId, false)).Status);

            var report = new ReportOptions { ProjectId = created.Item1, FolderId = importFolderId, RequirementOptions = new RequirementReportOptions() };
            // Single requires that exactly one requirement was imported into the new folder.
            int imported = _Server.Service<ReportManager>("ReportManager.soap").GetReport(report).RequirementReport.Requirements.Single().Requirement.Id;
            // Finding the bold markup, and not only the plain text, shows the rich description
            // survived export and import.
            Assert.Contains("<b>descr</b>", requirements.GetRequirementById(imported).Description);
        }

        [Fact]
        public void WorkbookWithItsHeaderBlockImports()
        {
            Assert.True(_Server.Login());
            var created = CreateProjectWithRequirements("Block A", "Block B", "Block C");
            var exportImport = _Server.Service<ExportImportManager>("ExportImportManager.soap");
            // The header block options (date, project name, user name) put extra rows above the
            // field-name row.
            var options = new ExportOptions
            {
                ProjectId = created.Item1, FolderId = created.Item2, CultureName = "en", IncludeHeader = true, ShowDate = true, ShowProjectName = true, ShowUserName = true, IncludeFieldName = true,
                DefaultExportFileFormat = ExportImportFileFormat.Xls, ExportRequirement = true,
                RequirementExportFields = new ExportField[] { new ExportPropField { Name = "Id", DisplayName = "Id" }, new ExportPropField { Name = "Name", DisplayName = "Name" } }
            };
            // The direct export returns its files at once, with no task. Single expects one file
            // for the one exported type.
            byte[] workbook = exportImport.ExportToFile(options).Single().FileData;
            // With the header block, the field-name row lands at index 3, the fourth row, so cell
            // A there reads "Id".
            Assert.Equal("Id", new HSSFWorkbook(new MemoryStream(workbook)).GetSheetAt(0).GetRow(3).GetCell(0).StringCellValue);

            int importFolderId = _Server.Service<ProjectManager>("ProjectManager.soap").CreateProjectFolder(new ProjectFolder { ProjectId = created.Item1, Name = "Imported" });
            // The import must skip the header block by itself, since only the raw workbook and a
            // file name are passed.
            Assert.Equal(LongRunningTaskStatus.Finished, WaitFor(exportImport.CreateImportFromFileTask(workbook, "legacy.xls", created.Item1, importFolderId, false)).Status);
            Assert.Equal(new[] { "Block A", "Block B", "Block C" }, RequirementNames(created.Item1, importFolderId));
        }

        [Fact]
        public void ExportOptionsReadBackWithTheirFieldLists()
        {
            Assert.True(_Server.Login());
            var created = CreateProjectWithRequirements();
            var exportImport = _Server.Service<ExportImportManager>("ExportImportManager.soap");
            // The two names sort in a fixed order, so read[0] is "Requirements" and read[1] is
            // "Test cases" after the ordering below.
            foreach (string name in new[] { "Requirements", "Test cases" })
            {
                exportImport.SaveExportOptions(new ExportOptions
                {
                    ProjectId = created.Item1, Name = name, CultureName = "en", ExportRequirement = true,
                    RequirementExportFields = new ExportField[] { new ExportPropField { Name = "Id", DisplayName = "Id" }, new ExportSpecialField { Type = SpecialFieldType.Attachment, DisplayName = "Files" } },
                    DefectExportFields = new ExportField[0],
                    TestCaseExportFields = new ExportField[] { new ExportPropField { Name = "Name", DisplayName = name } },
                    TestScenarioExportFields = new ExportField[0],
                    TestStepProperties = new List<DisplayNameHolder> { new DisplayNameHolder { Name = "Action", DisplayName = "Step" } }
                });
            }

            var read = exportImport.GetExportOptions(created.Item1).OrderBy(o => o.Name).ToList();
            Assert.Equal(new[] { "Requirements", "Test cases" }, read.Select(o => o.Name));
            Assert.Equal(new[] { "Id", "Files" }, read[1].RequirementExportFields.Select(f => f.DisplayName));
            // The cast succeeds only if the second field comes back as the special-field type and
            // not as a property field.
            Assert.Equal(SpecialFieldType.Attachment, ((ExportSpecialField)read[1].RequirementExportFields[1]).Type);
            Assert.Equal("Test cases", read[1].TestCaseExportFields.Single().DisplayName);
            // An empty field array comes back empty.
            Assert.Empty(read[1].DefectExportFields);
            Assert.Equal("Step", read[1].TestStepProperties.Single().DisplayName);

            // Pointing an already-saved option set at another newly created project must be
            // refused with a PermissionException.
            read[0].ProjectId = CreateProjectWithRequirements().Item1;
            Assert.Throws<PermissionException>(() => exportImport.SaveExportOptions(read[0]));
        }

        [Fact]
        public void ExportedWorkbookImportsBackWithChangedAndNewRows()
        {
            Assert.True(_Server.Login());
            var created = CreateProjectWithRequirements("Sheet A", "Sheet B");
            var exportImport = _Server.Service<ExportImportManager>("ExportImportManager.soap");
            var options = new ExportOptions
            {
                ProjectId = created.Item1, FolderId = created.Item2, CultureName = "en", IncludeFieldName = true, DefaultExportFileFormat = ExportImportFileFormat.Xls, ExportRequirement = true,
                RequirementExportFields = new ExportField[] { new ExportPropField { Name = "Id", DisplayName = "Id" }, new ExportPropField { Name = "Name", DisplayName = "Name" } }
            };
            ExportFile file = exportImport.ExportToFile(options).Single();

            ISheet sheet = new HSSFWorkbook(new MemoryStream(file.FileData)).GetSheetAt(0);
            // Keys are 1-based row numbers (sheet row + 1). Each value holds the text of columns A
            // and B, the Id and Name.
            var sheetValues = new Dictionary<int, List<object>>();
            // LastRowNum is the zero-based index of the last row, so the loop includes it. With a
            // header and two data rows, the keys are 1, 2 and 3.
            for (int row = 0; row <= sheet.LastRowNum; row++)
            {
                sheetValues[row + 1] = new List<object> { sheet.GetRow(row).GetCell(0).ToString(), sheet.GetRow(row).GetCell(1).ToString() };
            }
            // The header row's "Name" sorts in with the data, giving Name, Sheet A and Sheet B.
            Assert.Equal(new[] { "Name", "Sheet A", "Sheet B" }, sheetValues.Values.Select(v => v[1]).OrderBy(n => n));
            // The row found is changed in place, because the lists are held by reference in the
            // dictionary.
            sheetValues.Values.Single(v => "Sheet A".Equals(v[1]))[1] = "Sheet A, changed";
            // Count + 1 is 4 here, so the new row follows the last one. Its Id is empty, like a
            // row never exported.
            sheetValues[sheetValues.Count + 1] = new List<object> { "", "Sheet C" };

            var settings = new ImportSettings
            {
                ProjectId = created.Item1, ProjectFolderId = created.Item2, CultureName = "en", UseFirstLineAsHeader = true, StartRowNumber = 1,
                ImportRequirement = true, RequirementWorkSheet = new WorkSheet("Requirement", "changed.xls") { WorkSheetValues = sheetValues }, RequirementImportKey = "Id",
                ImportFieldsRequirement = new List<DisplayNameHolder>()
            };
            // With an empty field list, nothing maps to the sheet's columns, and the import
            // reports errors instead of throwing.
            Assert.False(exportImport.ImportFromFile(settings).ErrorReport.NoErrorInReport);
            settings.ImportFieldsRequirement = new[] { new DisplayNameHolder { Name = "Id", DisplayName = "Id" }, new DisplayNameHolder { Name = "Name", DisplayName = "Name" } };
            // The settings are saved and then re-read by id, so the last import runs on the stored
            // copy, worksheet values included.
            int saved = exportImport.SaveImportSetting(settings);
            ImportReturnObject imported = exportImport.ImportFromFile(exportImport.GetImportSettings(created.Item1).Single(s => s.Id == saved));

            // The import, with the settings as saved, adds every row as a new item.
            Assert.Equal(3, imported.ImportedRequirementIds.Count);
            // The originals Sheet A and Sheet B stay, and the three imported rows add "Sheet A,
            // changed", "Sheet B" and "Sheet C". Matching on the Id key therefore updated no
            // existing item.
            Assert.Equal(new[] { "Sheet A", "Sheet A, changed", "Sheet B", "Sheet B", "Sheet C" }, RequirementNames(created.Item1, created.Item2));
        }
    }
}
