/*
 * Exports the items of the object types chosen in the options as a zip holding an Excel workbook,
 * with RTF and attachment files next to it, and stores the zip in the file repository.
 * ExportToFileNG first fetches a report per object type and keeps only items of the project in
 * folders the user may view. It then builds a dependency mapping over every kept id. It writes one
 * worksheet per type, handing each item to ExportItemToWorkSheet, which fills its rows and flags
 * items whose files go into the zip. Last, it writes those files under the paths the sheet cells
 * point to and returns the repository id.
 */
using aqua.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using DevExpress.Spreadsheet;
using log4net;
using aqua.Dto.Export;
using aqua.DataAccess.Reports;
using aqua.Dto;
using aqua.Dto.Reports;
using System.Linq;
using aqua.Dto.Utils;
using aqua.Dto.RightsManagement;
using aqua.BusinessLogic.Reports;
using aqua.BusinessLogic.ServerSide.Objects.ImportExport;
using aqua.DataAccess;

namespace aqua.BusinessLogic.ServerSide
{
    /// <summary>
    /// Holds only the two data managers: the report manager supplies the items, and the attachment
    /// manager is handed to each sheet workspace.
    /// </summary>
    public class ServerExportManagerNG : IServerExportManagerNG
    {
        private readonly IReportDataManager _reportDataManager;
        private readonly IAttachmentDataManager _attachmentDataManager;

        public ServerExportManagerNG(IAttachmentDataManager attachmentDataManager, IReportDataManager reportDataManager)
        {
            _attachmentDataManager = attachmentDataManager;
            _reportDataManager = reportDataManager;
        }

        private static readonly ILog _Log = LogManager.GetLogger(typeof(ServerExportManagerNG));

        /// <summary>
        /// Returns the id that PutToRepository gives the finished zip. CultureName must name a
        /// known culture, since GetCultureInfo throws otherwise.
        /// </summary>
        public string ExportToFileNG(ImportExportOptions _options, UserRightsInCustomer _operationRights)
        {
            UserDataManager.GetUserInfo(_operationRights.UserId, false);
            var culture = System.Globalization.CultureInfo.GetCultureInfo(_options.CultureName);
            // The culture stays on the calling thread after the export. The access-denied text in
            // ExportItemToWorkSheet reads it back from there.
            System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            var workSpace = new ImportExportWorkspace(_options);

            // All types share one set of report options. The RTF flag switches both descriptions
            // and pictures, the attachment flag switches attachments, and test steps and test jobs
            // are always fetched.
            var reportOptions = new ReportOptions
            {
                ProjectId = _options.ProjectId,
                FolderId = _options.FolderId,
                Recursive = _options.Recursive,
                RequirementOptions = new RequirementReportOptions { IncludeDescription = _options.IncludeRtfFiles, IncludePictures = _options.IncludeRtfFiles, IncludeAttachments = _options.IncludeAttachments },
                DefectOptions = new DefectReportOptions { IncludeDescription = _options.IncludeRtfFiles, IncludeAttachments = _options.IncludeAttachments, IncludePictures = _options.IncludeRtfFiles },
                TestCaseOptions = new TestCaseReportOptions { IncludeTestSteps = true, IncludeDescription = _options.IncludeRtfFiles, IncludeAttachments = _options.IncludeAttachments, IncludePictures = _options.IncludeRtfFiles },
                TestScenarioOptions = new TestScenarioReportOptions { IncludeTestJobs = true, IncludeDescription = _options.IncludeRtfFiles, IncludeAttachments = _options.IncludeAttachments, IncludePictures = _options.IncludeRtfFiles },
            };

            var itemResolver = new ServerExportItemResolver(_options.ProjectId, _options.CultureName);

            // The reversed order matters: the TestScenario case adds job test case ids to the
            // shared TestCase options. Those ids reach the TestCase fetch only if the scenario
            // pass comes first in this order.
            foreach (ObjectType objectType in ImportHelper.ImportableObjectTypes.AsEnumerable().Reverse())
            {

                var otOptions = _options.ImportExportObjectTypeOptions.FirstOrDefault(a => a.ObjectType == objectType);
                // A type with no options entry, or without view rights on any subfolder, gets no
                // worksheet at all.
                if (otOptions != null && _operationRights.AllowViewContentAnySubfolder(workSpace.ProjectId, workSpace.FolderId, otOptions.ObjectType) == PermissionCheckResult.AccessGranted)
                {
                    IEnumerable<ReportItem> items = null;
                    switch (otOptions.ObjectType)
                    {
                        case ObjectType.Requirement:
                            // When GetItemsByFolder is set, null is passed instead of the chosen
                            // ids. Items whose ProjectId differs from the exported project are
                            // then dropped.
                            var reqReport = _reportDataManager.GetReport(reportOptions, reportOptions.RequirementOptions, otOptions.GetItemsByFolder ? null : otOptions.ItemIds, _operationRights.UserId);
                            reqReport.Resolver = itemResolver;
                            items = reqReport.Requirements.Where(a => a.Requirement.ProjectId == _options.ProjectId).ToList();
                            workSpace.AddScreenShotInfos(reqReport.Pictures);
                            break;

                        case ObjectType.Defect:
                            var defReport = _reportDataManager.GetReport(reportOptions, reportOptions.DefectOptions, otOptions.GetItemsByFolder ? null : otOptions.ItemIds, _operationRights.UserId);
                            defReport.Resolver = itemResolver;
                            items = defReport.Defects.Where(a => a.Defect.ProjectId == _options.ProjectId).ToList();
                            workSpace.AddScreenShotInfos(defReport.Pictures);
                            break;

                        case ObjectType.TestCase:
                            var tcReport = _reportDataManager.GetReport(reportOptions, reportOptions.TestCaseOptions, otOptions.GetItemsByFolder ? null : otOptions.ItemIds, _operationRights.UserId);
                            tcReport.Resolver = itemResolver;
                            items = tcReport.TestCases.Where(a => a.TestCase.ProjectId == _options.ProjectId).ToList();
                            workSpace.AddScreenShotInfos(tcReport.Pictures);
                            // Ids that the folder fetch did not return are fetched by id and
                            // merged in. For example, ItemIds {5, 7} and a folder result of {5, 9}
                            // give remainingIds {7} and a final set of {5, 9, 7}.
                            if (otOptions.GetItemsByFolder && otOptions.ItemIds?.Length > 0)
                            {
                                var remainingIds = otOptions.ItemIds.Except(items.Select(a => a.Id)).ToList();
                                if (remainingIds.Count > 0)
                                {
                                    tcReport = _reportDataManager.GetReport(reportOptions, reportOptions.TestCaseOptions, remainingIds, _operationRights.UserId);
                                    tcReport.Resolver = itemResolver;
                                    items = items.Union(tcReport.TestCases.Where(a => a.TestCase.ProjectId == _options.ProjectId)).ToList();
                                    workSpace.AddScreenShotInfos(tcReport.Pictures);
                                }
                            }
                            break;

                        case ObjectType.TestScenario:
                            var scReport = _reportDataManager.GetReport(reportOptions, reportOptions.TestScenarioOptions, otOptions.GetItemsByFolder ? null : otOptions.ItemIds, _operationRights.UserId);
                            scReport.Resolver = itemResolver;
                            var scenarios = scReport.TestScenarios.Where(a => a.TestScenario.ProjectId == _options.ProjectId).ToList();
                            items = scenarios;
                            workSpace.AddScreenShotInfos(scReport.Pictures);
                            // The jobs' test case ids are added only when the options hold a
                            // TestCase entry.
                            _options.ImportExportObjectTypeOptions.FirstOrDefault(a => a.ObjectType == ObjectType.TestCase)?.AddItemIds(scenarios.SelectMany(ts => ts.TestJobs.Select(tj => tj.TestCaseId)).ToArray());
                            break;

                        // Jumps to the next type, so no permission filtering and no sheet happen
                        // for this one.
                        default:
                            continue;
                    }

                    if (items != null && items.Any())
                    {
                        // This is a second, per-folder check. For example, items in folders 3 and
                        // 4, with view rights only on 3, leave just the items of folder 3 on the
                        // sheet.
                        var allowedFolderIds = items.Select(a => a.GetBaseObject().ProjectFolderId).Distinct().Where(a => _operationRights.AllowViewContent(_options.ProjectId, a, otOptions.ObjectType) == PermissionCheckResult.AccessGranted).ToHashSet();

                        var workSheet = new ImportExportWorkSheetWorkSpace(otOptions, _attachmentDataManager);
                        workSheet.Items = items.Where(a => allowedFolderIds.Contains(a.GetBaseObject().ProjectFolderId)).ToList();
                        // The sheet is keyed by object type; the workbook loop below looks it up
                        // by that key.
                        workSpace.WorkSheetWorkSpaces.Add(workSheet.ObjectType, workSheet);
                        // Ids from every sheet are gathered so the dependency mapping covers items
                        // across types.
                        workSpace.ItemIds.AddRange(workSheet.Items.Select(a => a.GetBaseObject().Id));
                    }
                }
            }

            // The mapping is built only after every type has been collected. It feeds the
            // Dependencies column and the test job name cells.
            workSpace.DependencyMapping = new DependencyMapping(workSpace.ItemIds).GetMapping();

            using (var workbook = new Workbook())
            {
                // Cell writes between BeginUpdate and EndUpdate are batched.
                workbook.BeginUpdate();

                // The loop runs in forward order, so sheets follow the list order even though
                // collection ran reversed.
                foreach (ObjectType objectType in ImportHelper.ImportableObjectTypes)
                {
                    if (workSpace.WorkSheetWorkSpaces.TryGetValue(objectType, out ImportExportWorkSheetWorkSpace wsWorkSpace))
                    {
                        Worksheet workSheet = workbook.Worksheets.Add(objectType.GetWorksheetName(culture));

                        foreach (ImportExportFieldHolder field in wsWorkSpace.Options.Fields)
                        {
                            // Row 0 is the header. field.Index is the same column that
                            // SetValueInCell uses for the item rows.
                            workSheet.Cells[0, field.Index].Value = field.DisplayName;
                        }

                        int currentRow = 1;
                        foreach (ReportItem item in wsWorkSpace.Items)
                        {
                            // Each item may span several rows, so the row advances by the count
                            // ExportItemToWorkSheet returns.
                            currentRow += ExportItemToWorkSheet(workSheet, currentRow, item, wsWorkSpace, workSpace.DependencyMapping, workSpace.Options.IncludeRtfFiles, workSpace.Options.IncludeAttachments);
                        }

                        workSheet.Columns.AutoFit(0, wsWorkSpace.Options.Fields.Count() - 1);
                    }
                }
                // Index 0 is the workbook's initial sheet, ahead of the ones added above. It is
                // removed only when an added sheet exists, so an export with no items still saves
                // a workbook with one sheet.
                if (workbook.Worksheets.Count > 1)
                {
                    workbook.Worksheets.RemoveAt(0);
                }
                workbook.Worksheets.ActiveWorksheet = workbook.Worksheets[0];
                workbook.EndUpdate();

                // The name is the prefix plus the timestamp. When the sheet count is not 4, the
                // object type prefixes of the exported types are appended, comma-separated and
                // with no separator before them.
                string fileName = "aquaExport_" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + (workSpace.WorkSheetWorkSpaces.Count() != 4 ? string.Join(",", workSpace.WorkSheetWorkSpaces.Keys.Select(a => aquaThinBaseObject._ObjectTypePrefixes[(int)a])) : string.Empty);
                using (var outStream = new MemoryStream())
                {
                    using (ZipArchive archive = new ZipArchive(outStream, ZipArchiveMode.Create))
                    {
                        archive.AddEntry(fileName + ".xls", workbook.SaveDocument(DocumentFormat.Xls));

                        foreach (var wsWorkSpace in workSpace.WorkSheetWorkSpaces.Values)
                        {
                            // ItemsWithAttachment is filled by ExportItemToWorkSheet, so this loop
                            // needs the workbook loop to have run first.
                            foreach (var item in wsWorkSpace.ItemsWithAttachment)
                            {
                                string fileSystemItemId = item.GetBaseObject().FormattedId;
                                // These paths match the ones ExportItemToWorkSheet puts in cells
                                // and hyperlinks, so the links resolve inside the zip.
                                string zipFolderPath = $"Files/{fileSystemItemId}/{fileSystemItemId}";
                                string zipFolderAttachmentsPath = $"Files/{fileSystemItemId}/";
                                if (workSpace.Options.IncludeRtfFiles)
                                {
                                    foreach (var field in wsWorkSpace.Fields)
                                    {
                                        if (field.IsRtf)
                                        {
                                            // -1 marks a field of the item itself. Sub item fields
                                            // below get their position instead.
                                            field.WriteRtfAsFileToZip(archive, item, zipFolderPath, workSpace, -1);
                                        }
                                    }

                                    foreach (var subItem in wsWorkSpace.SubItems)
                                    {
                                        var k = subItem.Key;
                                        var subFields = subItem.Value;
                                        var subItems = item.GetSubItems(k).ToList();
                                        // Passes the same path and position i that
                                        // ExportItemToWorkSheet gave SetValueInCell for this sub
                                        // item.
                                        for (int i = 0, cnt = subItems.Count(); i < cnt; i++)
                                        {
                                            var subOtherItem = subItems[i];
                                            foreach (var subWsWorkSpace in subFields)
                                            {
                                                if (subWsWorkSpace.IsRtf)
                                                {
                                                    subWsWorkSpace.WriteRtfAsFileToZip(archive, subOtherItem, zipFolderPath, workSpace, i);
                                                }
                                            }
                                        }
                                    }
                                }
                                if (workSpace.Options.IncludeAttachments)
                                {
                                    foreach (var attachmentInfo in item.Attachments)
                                    {
                                        // An attachment with no binary data becomes an empty
                                        // entry, so its name still appears in the zip.
                                        archive.AddEntry(zipFolderAttachmentsPath + attachmentInfo.FileName, attachmentInfo.BinaryData ?? Array.Empty<byte>());
                                    }
                                }
                            }
                        }
                    }

                    // ToArray is called only after the archive is disposed, since disposal writes
                    // the zip's closing records. MemoryStream.ToArray still works on the stream
                    // the archive closed.
                    return ServerFileRepositoryManager.PutToRepository(fileName + ".zip", outStream.ToArray());
                }
            }
        }

        /// <summary>
        /// Writes one item from currentRow down and returns the number of rows it took, at least 1.
        /// As a side effect, it adds the item to ItemsWithAttachment when the zip needs files for
        /// it.
        /// </summary>
        private static int ExportItemToWorkSheet(Worksheet workSheet, int currentRow, ReportItem item, ImportExportWorkSheetWorkSpace wsWorkSpace, IDictionary<int, IList<aquaThinBaseObject>> dependencyMapping, bool includeRtfFiles, bool includeAttachments)
        {
            // The folder path is the attachment hyperlink target. The RTF path, which adds the id
            // again, is passed to RTF cells as the file base.
            string zipFolderPath = $"Files/{item.GetBaseObject().FormattedId}";
            string zipRtfPath = zipFolderPath + "/" + item.GetBaseObject().FormattedId;
            int extraRows = 1;
            bool hadRtf = false;
            foreach (var field in wsWorkSpace.Fields)
            {
                // The bitwise OR assignment lets every field write its cell even after one has
                // reported RTF content.
                hadRtf |= field.SetValueInCell(workSheet, currentRow, item, includeRtfFiles, zipRtfPath, -1);
            }

            foreach (var specialItem in wsWorkSpace.SpecialFields)
            {
                switch (specialItem.SpecialFieldType)
                {
                    case ImportExportSpecialFieldType.Attachments:
                        // The file names, joined by ';', are written whenever attachments exist. A
                        // hyperlink to the item's zip folder is added only when attachments are
                        // exported.
                        if (item.Attachments != null && item.Attachments.Count > 0)
                        {
                            var fileNamesString = string.Join(";", item.Attachments.Select(a => a.FileName));
                            if (includeAttachments)
                            {
                                workSheet.Hyperlinks.Add(workSheet[currentRow, specialItem.Index], zipFolderPath, true, fileNamesString);
                            }
                            workSheet[currentRow, specialItem.Index].Value = fileNamesString;
                        }
                        break;

                    case ImportExportSpecialFieldType.Dependencies:
                        // Items with no entry in the mapping leave the Dependencies cell empty.
                        if (dependencyMapping.TryGetValue(item.Id, out var dependencies))
                        {
                            workSheet[currentRow, specialItem.Index].Value = string.Join(";", dependencies.Select(a => a.FormattedId));
                        }
                        break;

                    case ImportExportSpecialFieldType.RequirementTreeView:
                        // Only requirement items get a tree path; other types leave the cell
                        // empty.
                        if (item is RequirementReportItem)
                        {
                            var path = ServerRequirementManager.ComputeRequirementPath(item.Id);
                            workSheet[currentRow, specialItem.Index].Value = path;
                        }
                        break;
                }
            }

            foreach (var subItem in wsWorkSpace.SubItems)
            {
                var k = subItem.Key;
                var v = subItem.Value;
                var subItems = item.GetSubItems(k).ToList();
                int cnt = subItems.Count();
                // Sub item kinds share rows, so the row count is the largest kind, not the sum.
                // For example, 3 test steps and 2 test jobs take 3 rows.
                extraRows = Math.Max(extraRows, cnt);
                for (int i = 0; i < cnt; i++)
                {
                    var subOtherItem = subItems[i];

                    // The item id is repeated on every sub item row so each row can be tied back
                    // to its item.
                    wsWorkSpace.IdField.SetValueInCell(workSheet, currentRow + i, item, false, null, -1);
                    foreach (var subWsWorkSpace in v)
                    {
                        if (subWsWorkSpace.FieldHolder.SubitemFieldType == SubitemFieldType.DependencyTestCaseName)
                        {
                            // This cast assumes sub items of this field type are test jobs.
                            var testJob = subOtherItem as TestJobReportItem;
                            if (dependencyMapping.ContainsKey(testJob.TestCaseId))
                            {
                                workSheet[currentRow + i, subWsWorkSpace.Index].Value = testJob.TestCase[0].Name;
                            }
                            else
                            {
                                // A job whose test case id is not a key in the mapping gets the
                                // localized access-denied text with the formatted id, shown white
                                // on red.
                                workSheet[currentRow + i, subWsWorkSpace.Index].Value = string.Format(aqua.Utils.UtilStrings.ResourceManager.GetString("AccessToItemDenied", System.Threading.Thread.CurrentThread.CurrentCulture), aquaThinBaseObject.FormatId(testJob.TestCaseId, ObjectType.TestCase));
                                workSheet[currentRow + i, subWsWorkSpace.Index].FillColor = System.Drawing.Color.Red;
                                workSheet[currentRow + i, subWsWorkSpace.Index].Font.Color = System.Drawing.Color.White;
                            }
                        }
                        else
                        {
                            hadRtf |= subWsWorkSpace.SetValueInCell(workSheet, currentRow + i, subOtherItem, includeRtfFiles, zipRtfPath, i);
                        }
                    }
                }
            }

            // Items are flagged only for files that are actually exported: attachments when
            // attachments are included, and RTF content when RTF files are included.
            if ((includeAttachments && item.Attachments != null && item.Attachments.Count > 0) || (hadRtf && includeRtfFiles))
            {
                wsWorkSpace.ItemsWithAttachment.Add(item);
            }

            return extraRows;
        }
    }
}
