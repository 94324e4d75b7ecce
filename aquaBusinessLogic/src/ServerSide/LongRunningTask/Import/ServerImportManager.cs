/*
 * Imports requirements, defects, test cases and test scenarios from spreadsheet worksheets into
 * one project folder. ImportFromFile runs the four per-type importers in a fixed order. Each
 * importer turns rows into objects through CreateItem and SetPropertyValue, saves them through the
 * server managers and records every saved object in one shared dictionary keyed by its import key
 * cell value. Rows that hold only test step, enclosure or test job columns are tied to their
 * owning object through the Id column value. Once every object is saved, dependencies, test jobs
 * and the requirement hierarchy are resolved against that shared dictionary, so those steps must
 * follow all saves.
 */
using aqua.BusinessLogic.ServerSide.Util;
using aqua.DataAccess;
using aqua.DI;
using aqua.Dto;
using aqua.Dto.Attachments;
using aqua.Dto.Customization;
using aqua.Dto.Export;
using aqua.Dto.History;
using aqua.Dto.Import;
using aqua.Dto.Reports;
using aqua.Dto.Requirements;
using aqua.Dto.RightsManagement;
using aqua.Dto.TestCases;
using aqua.Dto.TestScenarios;
using aqua.Dto.Utils;
using aqua.LazyLoadSupport;
using aqua.Utils;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using NHibernate;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace aqua.BusinessLogic.ServerSide.LongRunningTask.Import
{
    /// <summary>
    /// Holds only the injected managers and a static logger. Per-run state lives in the
    /// ImportWorkspace and in the two dictionaries that ImportFromFile creates. Callers that use
    /// the public per-type methods directly must pass those dictionaries in, and must run the
    /// linking methods after all saves.
    /// </summary>
    public class ServerImportManager : IServerImportManager
    {
        private readonly IServerDefectManager _serverDefectManager;
        private readonly IServerRequirementManager _serverRequirementManager;
        private readonly IServerTestCaseManager _serverTestCaseManager;
        private readonly IServerTestScenarioManager _serverTestScenarioManager;
        /// <summary>
        /// Used only for the session in which dependencies are saved; user lookup goes through the
        /// static NHibernateHelper instead.
        /// </summary>
        private readonly INHibernateHelper _nHibernateHelper;
        /// <summary>
        /// Wires one ImportBaseObjectDataManager into all four managers, so saves made through any
        /// of them during an import share that single instance.
        /// </summary>
        public ServerImportManager(
            IServerDefectManager serverDefectManager,
            IServerRequirementManager serverRequirementManager,
            IServerTestCaseManager serverTestCaseManager,
            IServerTestScenarioManager serverTestScenarioManager,INHibernateHelper nHibernateHelper)
        {
            _serverDefectManager = serverDefectManager;
            _serverRequirementManager = serverRequirementManager;
            _serverTestCaseManager = serverTestCaseManager;
            _serverTestScenarioManager = serverTestScenarioManager;

            var importBaseObjectDataManager = new ImportBaseObjectDataManager();

            // set sur les manager de base object (bo)
            _serverDefectManager.SetService(importBaseObjectDataManager);
            _serverRequirementManager.SetService(importBaseObjectDataManager);
            _serverTestCaseManager.SetService(importBaseObjectDataManager);
            _serverTestScenarioManager.SetService(importBaseObjectDataManager);
            _nHibernateHelper= nHibernateHelper;
        }

        /// <summary>
        /// Requirements are imported first, then defects, test cases and test scenarios.
        /// AddSavedObjectToGivenDict keeps the first object registered under a key, so an earlier
        /// type wins a clash of import keys. The three linking steps run only when at least one
        /// object was registered, and always in the order dependencies, test jobs, hierarchy.
        /// </summary>
        public void ImportFromFile(ImportWorkspace _workspace)
        {
            // A fresh token for each run, so RemoveFolder releases only this run's block even when
            // several imports target the same folder.
            var blockFolderId = Guid.NewGuid().ToString();
            try
            {
                // Registers the target folder as in use by a long-running task, under the token,
                // while rows are written into it.
                LongRunningTaskDeleteFolderBlocker.Instance.AddFolder(_workspace.ImportSettings.ProjectId, _workspace.ImportSettings.ProjectFolderId, blockFolderId);
                // Shared by all importers, mapping an import key value to the saved object. Later
                // steps resolve dependency, parent and test case references against it.
                var dictPrepareForImportDependencies = new Dictionary<string, aquaThinBaseObject>();
                // Test jobs collected from scenario rows, keyed by the scenario's Id column value.
                // They are attached only in CreateTestJobs, once every test case has been saved.
                var testScenarioImportTestJobDictionary = new Dictionary<string, List<TestJobHolder>>();

                ImportRequirements(_workspace, dictPrepareForImportDependencies);
                ImportDefects(_workspace, dictPrepareForImportDependencies);
                ImportTestCase(_workspace, dictPrepareForImportDependencies);
                ImportTestScenario(_workspace, dictPrepareForImportDependencies, testScenarioImportTestJobDictionary);

                //import relationship to database and create hierarchy
                if (dictPrepareForImportDependencies.Count > 0)
                {
                    // Dependency cells may point at any object type, so this can only run after
                    // every type is saved.
                    CreateDependenciesForAllObjectType(dictPrepareForImportDependencies, _workspace);
                    // Test jobs reference test cases by key, so they are built only now that test
                    // cases are registered.
                    CreateTestJobs(dictPrepareForImportDependencies, testScenarioImportTestJobDictionary, _workspace);
                    CreateHierarchy(dictPrepareForImportDependencies, _workspace);
                }
            }
            finally
            {
                // Runs even when an import step throws, so a failed import does not leave the
                // folder blocked.
                LongRunningTaskDeleteFolderBlocker.Instance.RemoveFolder(blockFolderId);
            }
        }

        /// <summary>
        /// Proceeds only when test case import is switched on, a worksheet is present, at least one
        /// field is mapped and the sheet has rows beyond StartRowNumber. Without create permission
        /// in the folder, the whole type is skipped with one error. With the flag on but no mapped
        /// field, a field-list error is reported instead. Any other failing gate skips the type
        /// silently.
        /// </summary>
        public void ImportTestCase(ImportWorkspace _workspace, Dictionary<string, aquaThinBaseObject> _dictPrepareForImportDependencies)
        {
            if (_workspace.ImportSettings.ImportTestCase && _workspace.ImportSettings.TestCaseWorkSheet != null && !IsEmptyFieldList(_workspace.ImportSettings.ImportFieldsTestCase) && _workspace.ImportSettings.TestCaseWorkSheet.WorkSheetValues.Count > _workspace.ImportSettings.StartRowNumber)
            {
                if (_workspace.OperationRights.AllowCreateItem(ObjectType.TestCase, _workspace.ImportSettings.ProjectFolderId) == PermissionCheckResult.PermissionGranted)
                {
                    // Index StartRowNumber is read as the header row. A mapped field named Id
                    // takes precedence over a header cell that matches the localized Id title.
                    var idColPosition = GetIdColPosition(_workspace.ImportSettings.TestCaseWorkSheet.WorkSheetValues[_workspace.ImportSettings.StartRowNumber], _workspace.ImportSettings.ImportFieldsTestCase, _workspace.ImportReturnObject.ErrorReport.CultureInfo);
                    // True when the field list maps at least one test step field. This decides
                    // whether step columns are taken from the field list or from header titles.
                    var whetherImportSpecialFields = WhetherImportSpecialFieldsForGivenObjectType(_workspace.ImportSettings, _workspace.ImportReturnObject.ErrorReport.CultureInfo, ObjectType.TestCase);
                    // Null when no step column is found; the branch below treats null as having no
                    // steps.
                    var testStepItemPositions = GetImportSpecialItemPositions(_workspace.ImportSettings.TestCaseWorkSheet.WorkSheetValues[_workspace.ImportSettings.StartRowNumber], _workspace.ImportSettings.ImportFieldsTestCase, _workspace.ImportReturnObject.ErrorReport.CultureInfo, SpecialFieldType.TestStep, whetherImportSpecialFields);
                    // Used only by ImportObjectWithoutSpecialItem, which logs a notice when it is
                    // false.
                    var keyFieldSelected = ImportHelper.CheckWhetherImportKeyColumnExist(true, _workspace.ImportSettings.ImportFieldsTestCase, _workspace.ImportSettings.TestCaseWorkSheet, _workspace.ImportSettings.TestCaseImportKey);
                    // Rows are read at startRowIndex + 1 below, so with a header the first data
                    // row is StartRowNumber + 1, and without one it is StartRowNumber itself.
                    // Example: StartRowNumber 2 with a header reads from index 3; without a header
                    // it reads from index 2.
                    var startRowIndex = _workspace.ImportSettings.UseFirstLineAsHeader ? _workspace.ImportSettings.StartRowNumber : _workspace.ImportSettings.StartRowNumber - 1;
                    // Flat path: there are no step columns, or steps are not selected in the field
                    // list, so each row becomes one test case.
                    if (testStepItemPositions == null || !whetherImportSpecialFields)
                    {
                        var currentRow = 0;
                        for (int row = startRowIndex; row < _workspace.ImportSettings.TestCaseWorkSheet.WorkSheetValues.Count; row++)
                        {
                            currentRow = row + 1;
                            var emptyRow = CheckWhetherEmptyRow(_workspace.ImportSettings.TestCaseWorkSheet.WorkSheetValues[currentRow]);
                            // Rows that carry only step columns are skipped here, because without
                            // grouping there is no test case to attach them to. With null
                            // positions this check is always false.
                            var testStepItemRow = CheckWhetherWorkSheetSpecialItemRow(_workspace.ImportSettings.TestCaseWorkSheet.WorkSheetValues[currentRow], testStepItemPositions, idColPosition, _workspace.ImportSettings.ImportFieldsTestCase);

                            if (!emptyRow && !testStepItemRow)
                            {
                                ImportObjectWithoutSpecialItem(_workspace, currentRow, ObjectType.TestCase, keyFieldSelected, _dictPrepareForImportDependencies);
                            }
                        }
                    }
                    else
                    {
                        if (testStepItemPositions != null && whetherImportSpecialFields)
                        {
                            // Groups non-empty rows by the trimmed Id column value, and each group
                            // yields one test case with its steps. Without an Id column the result
                            // is empty and the missing steps are reported, so no test cases are
                            // imported.
                            var valueDictForImportTestSteps = PrepareForImportObjectWithSpecialItems(_workspace.ImportSettings.TestCaseWorkSheet, startRowIndex, testStepItemPositions, idColPosition, _workspace.ImportReturnObject.ErrorReport, SpecialFieldType.TestStep, _workspace.ImportSettings.UseFirstLineAsHeader);
                            if (valueDictForImportTestSteps.Count > 0)
                            {
                                // first import test steps because import test step to save empty datasets
                                foreach (var item in valueDictForImportTestSteps)
                                {
                                    ImportTestCaseWithTestStep(_workspace, item, testStepItemPositions, idColPosition, _dictPrepareForImportDependencies);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The localized type name fills the message; row and column 0 are passed
                    // because no single cell applies.
                    _workspace.ImportReturnObject.ErrorReport.AddNewErrorToReport(ImportErrorType.ImportWholeObjecttype_NotallowedInFolder, 0, 0, null, UtilStrings.ResourceManager.GetString("GlobalTestCase", _workspace.ImportReturnObject.ErrorReport.CultureInfo));
                }
            }
            else if (_workspace.ImportSettings.ImportTestCase && IsEmptyFieldList(_workspace.ImportSettings.ImportFieldsTestCase))
            {
                // Reported only when the type is switched on; a missing worksheet or too few rows
                // stay silent.
                _workspace.ImportReturnObject.ErrorReport.AddNewErrorToReport(ImportErrorType.TestCase_ImportFieldListEmpty, 0, 0, null);
            }
        }

        /// <summary>
        /// Builds one test case from a group of rows that share an Id value. A row holding only
        /// step columns adds a step. Any other row fills the test case properties through
        /// CreateItem and may also add a step from its own step columns. stepIndex counts every row
        /// of the group from 1, matching the position used to look up that step's rich text in the
        /// archive. Example: rows [main, step, step] get indices 1, 2 and 3.
        /// </summary>
        private void ImportTestCaseWithTestStep(ImportWorkspace _workspace, KeyValuePair<string, List<SpecialImportRowItem>> _item, Dictionary<int, ImportSpecialFieldItemType> testStepItemPositions, int? idColPosition, Dictionary<string, aquaThinBaseObject> _dictPrepareForImportDependencies)
        {
            // Set only by non-step rows. The key of the last such row is used for attachments and
            // for registering the saved test case. It stays null if the group has no such row.
            string _importKeyColValue = null;
            var testCase = new TestCase();

            // The test case is created in the target project and folder before any row is applied.
            testCase.ProjectId = _workspace.ImportSettings.ProjectId;
            testCase.ProjectFolderId = _workspace.ImportSettings.ProjectFolderId;

            var stepIndex = 0;
            foreach (var valueObject in _item.Value)
            {
                stepIndex++;
                if (CheckWhetherWorkSheetSpecialItemRow(valueObject.RowData, testStepItemPositions, idColPosition, _workspace.ImportSettings.ImportFieldsTestCase))
                {
                    // A step-only row can carry its own key cell, so its rich text is looked up
                    // under that row's key rather than the test case's.
                    var newImportKeyColValue = ImportHelper.GetImportKeyColValue(_workspace.ImportSettings.TestCaseImportKey, _workspace.ImportSettings.ImportFieldsTestCase, valueObject.RowData);
                    AddTestStepRowToGivenTestCase(testCase, valueObject.RowData, testStepItemPositions, valueObject.RowNumber, _workspace, _workspace.ImportSettings.TestCaseWorkSheet.Name, newImportKeyColValue, stepIndex);
                }
                else
                {
                    // If a group contains several non-step rows, each one writes its values onto
                    // the same test case, so later rows overwrite values from earlier ones.
                    _importKeyColValue = CreateItem(valueObject.RowData, testCase, ObjectType.TestCase, _workspace, valueObject.RowNumber);
                    AddTestStepRowToGivenTestCase(testCase, valueObject.RowData, testStepItemPositions, valueObject.RowNumber, _workspace, _workspace.ImportSettings.TestCaseWorkSheet.Name, _importKeyColValue, stepIndex);
                }
            }

            // Runs after all rows, so the archive lookup uses the final key of the group.
            testCase.AddAttachmentsFromArchive(_workspace.ArchivesByFormattedId, _importKeyColValue);
            // One save per group, with edit mode finished; the saved test case is registered under
            // the group's key.
            SaveItem(ObjectType.TestCase, testCase, _workspace, true, _dictPrepareForImportDependencies, _importKeyColValue);
        }

        /// <summary>
        /// Builds one TestStep from the mapped step columns of a row and appends it to the test
        /// case. For text columns, rich text stored in the archive under the object key, step index
        /// and field name is preferred. Otherwise an RTF cell is kept as it is, and any other text
        /// is passed through the HTML sanitizer. Images embedded in archive rich text are moved
        /// into the test case's screenshots.
        /// </summary>
        private static void AddTestStepRowToGivenTestCase(TestCase _tc, List<object> _list, Dictionary<int, ImportSpecialFieldItemType> _testStepItemPositions, int _row, ImportWorkspace _workspace, string _workSheetName, string _importKeyColValue, int _stepIndex)
        {
            var ts = new TestStep();

            // Only the mapped step columns are read; other cells of the row are ignored here.
            foreach (var item in _testStepItemPositions)
            {
                switch (item.Value)
                {
                    case ImportSpecialFieldItemType.TestStepName:
                        // Control characters, tabs and repeated spaces are removed from names; see
                        // SanitizeString.
                        ts.Name = SanitizeString(_list[item.Key].ToString());
                        break;

                    case ImportSpecialFieldItemType.TestStepStepType:

                        // Step type matches the localized type titles with all spaces removed on
                        // both sides, compared case-sensitively. An empty cell leaves the default
                        // type.
                        if (_list[item.Key].ToString().Replace(" ", "") == UtilStrings.ResourceManager.GetString("TestStepType_Step", _workspace.ImportReturnObject.ErrorReport.CultureInfo).Replace(" ", ""))
                        {
                            ts.StepType = StepType.Normal;
                        }
                        else if (_list[item.Key].ToString().Replace(" ", "") == UtilStrings.ResourceManager.GetString("TestStepType_Condition", _workspace.ImportReturnObject.ErrorReport.CultureInfo).Replace(" ", ""))
                        {
                            ts.StepType = StepType.Condition;
                        }
                        else if (_list[item.Key].ToString() != "")
                        {
                            // An unrecognized non-empty step type is reported with its cell, and
                            // the step keeps its default type.
                            _workspace.ImportReturnObject.ErrorReport.AddNewErrorToReport(ImportErrorType.Enclosure_IgnoreField_DateWrongFormat, _row, item.Key, _workSheetName, _list[item.Key].ToString(), "StepType", _importKeyColValue);
                        }

                        break;

                    case ImportSpecialFieldItemType.TestStepExpectedResult:
                        // Looked up under the object type, the key, the literal part name TestStep
                        // and this row's step index.
                        var richTextExpectedResult = ImportExportExtensions.ReadRtfFromZip(_workspace.ArchivesByFormattedId, ObjectType.TestCase, _importKeyColValue, "TestStep", _stepIndex, "ExpectedResults");
                        if (richTextExpectedResult != null)
                        {
                            ts.ExpectedResults = RtfScreenShotsHelper.ProcessImagesInRichText(richTextExpectedResult, _tc.ScreenShots, null);
                        }
                        else if(StringUtils.IsTextRtf(_list[item.Key].ToString()))
                        {
                            ts.ExpectedResults = _list[item.Key].ToString();
                        }
                        else
                        {
                            ts.ExpectedResults = ServiceLocator.ServiceProvider.GetRequiredService<Utils.TextExtraction.IHtmlParserService>().SanitizeHtml(_list[item.Key].ToString());
                        }
                        // Plain text is derived from whichever value was stored, so the emptiness
                        // test below sees the same content as the rich field.
                        ts.ExpectedResultsPlainText = ServiceLocator.ServiceProvider.GetRequiredService<IRtfHelper>().ExtractPlainText(ts.ExpectedResults);
                        break;

                    case ImportSpecialFieldItemType.TestStepDescription:
                        // Same lookup as for expected results, with Description as the field part.
                        var richTextDescription = ImportExportExtensions.ReadRtfFromZip(_workspace.ArchivesByFormattedId, ObjectType.TestCase, _importKeyColValue, "TestStep", _stepIndex, "Description");
                        if (richTextDescription != null)
                        {
                            ts.Description = RtfScreenShotsHelper.ProcessImagesInRichText(richTextDescription, _tc.ScreenShots, null);
                        }
                        else if (StringUtils.IsTextRtf(_list[item.Key].ToString()))
                        {
                            ts.Description = _list[item.Key].ToString();
                        }
                        else
                        {
                            ts.Description = ServiceLocator.ServiceProvider.GetRequiredService<Utils.TextExtraction.IHtmlParserService>().SanitizeHtml(_list[item.Key].ToString());
                        }
                        ts.DescriptionPlainText = ServiceLocator.ServiceProvider.GetRequiredService<IRtfHelper>().ExtractPlainText(ts.Description);
                        break;
                }
            }

            // A row with an empty name, description and expected result adds no step; this drops
            // blank step columns on a test case's main row.
            if (ts.Name == "" && ts.DescriptionPlainText == "" && ts.ExpectedResultsPlainText == "")
            {
                return;
            }

            // The step list is created on first use.
            if (_tc.TestSteps == null)
            {
                _tc.TestSteps = new List<TestStep>();
            }

            _tc.TestSteps.Add(ts);
        }

        /// <summary>
        /// Uses the same gates and error reporting as the other importers, but requirements have no
        /// grouped rows: each non-empty row becomes one requirement. History is written after the
        /// loop in one batch rather than per save, and SaveItem creates no history entry for
        /// requirements.
        /// </summary>
        public void ImportRequirements(ImportWorkspace _workspace, Dictionary<string, aquaThinBaseObject> _dictPrepareForImportDependencies)
        {
            if (_workspace.ImportSettings.ImportRequirement && _workspace.ImportSettings.RequirementWorkSheet != null && !IsEmptyFieldList(_workspace.ImportSettings.ImportFieldsRequirement) && _workspace.ImportSettings.RequirementWorkSheet.WorkSheetValues.Count > _workspace.ImportSettings.StartRowNumber)
            {
                if (_workspace.OperationRights.AllowCreateItem(ObjectType.Requirement, _workspace.ImportSettings.ProjectFolderId) == PermissionCheckResult.PermissionGranted)
                {
                    // Used only by ImportObjectWithoutSpecialItem, which logs a notice when it is
                    // false.
                    var keyFieldSelected = ImportHelper.CheckWhetherImportKeyColumnExist(true, _workspace.ImportSettings.ImportFieldsRequirement, _workspace.ImportSettings.RequirementWorkSheet, _workspace.ImportSettings.RequirementImportKey);

                    var currentRow = 0;

                    // Same row indexing as the other importers: the row at index row + 1 is read
                    // in the loop.
                    var startRowIndex = _workspace.ImportSettings.UseFirstLineAsHeader ? _workspace.ImportSettings.StartRowNumber : _workspace.ImportSettings.StartRowNumber - 1;
                    // Pairs each unsaved requirement built from a row with the object returned by
                    // its save, as input for the batch history calculation.
                    Dictionary<Requirement, Requirement> mapOfSavedRequirements = new Dictionary<Requirement, Requirement>();

                    for (int row = startRowIndex; row < _workspace.ImportSettings.RequirementWorkSheet.WorkSheetValues.Count; row++)
                    {
                        currentRow = row + 1;
                        var emptyRow = CheckWhetherEmptyRow(_workspace.ImportSettings.RequirementWorkSheet.WorkSheetValues[currentRow]);
                        if (!emptyRow)
                        {
                            // The map is passed only for requirements, and only requirements are
                            // added to it.
                            ImportObjectWithoutSpecialItem(_workspace, currentRow, ObjectType.Requirement, keyFieldSelected, _dictPrepareForImportDependencies, mapOfSavedRequirements);
                        }
                    }


                    // Filled by the calculation below with one entry per change to record.
                    Dictionary<int, HistoryEntry> historyEntries = new();

                    // Computes history entries for all saved requirements at once, using the
                    // user's id, the workspace's visible fields and its custom property names, and
                    // an empty extra object map.
                    ServerHistoryManager.CalculateHistoryEntriesAfterSaveRequirementWithSubrequirements(_workspace.OperationRights.UserId, mapOfSavedRequirements, historyEntries, new Dictionary<int, aquaThinBaseObject>(), _workspace.GetVisibleFields(ObjectType.Requirement), _workspace.GetCustomPropertyToNameMapping(ObjectType.Requirement));
                    foreach (HistoryEntry entry in historyEntries.Values)
                    {
                        // Each entry takes the last modification time of its requirement, so the
                        // history time matches the stored requirement. An entry with no matching
                        // requirement keeps its own timestamp.
                        Requirement matchingRequirement = mapOfSavedRequirements.Values.FirstOrDefault(rqf => rqf.Id == entry.ObjectId);
                        if (matchingRequirement != null)
                        {
                            entry.TimeStamp = matchingRequirement.LastModifiedDateTime.Value;
                        }

                        // Each entry is saved on its own through HistoryDataManager.
                        HistoryDataManager.SaveHistoryEntry(entry);
                    }
                }
                else
                {
                    _workspace.ImportReturnObject.ErrorReport.AddNewErrorToReport(ImportErrorType.ImportWholeObjecttype_NotallowedInFolder, 0, 0, null, UtilStrings.ResourceManager.GetString("GlobalRequirement", _workspace.ImportReturnObject.ErrorReport.CultureInfo));
                }
            }
            else if (_workspace.ImportSettings.ImportRequirement && IsEmptyFieldList(_workspace.ImportSettings.ImportFieldsRequirement))
            {
                _workspace.ImportReturnObject.ErrorReport.AddNewErrorToReport(ImportErrorType.Requirement_ImportFieldListEmpty, 0, 0, null);
            }
        }

        /// <summary>
        /// Mirrors ImportTestCase, with enclosures in place of test steps. It uses a flat path when
        /// no enclosure columns are selected; otherwise rows are grouped by Id value, one defect
        /// per group.
        /// </summary>
        public void ImportDefects(ImportWorkspace _workspace, Dictionary<string, aquaThinBaseObject> _dictPrepareForImportDependencies)
        {
            if (_workspace.ImportSettings.ImportDefect && _workspace.ImportSettings.DefectWorkSheet != null && !IsEmptyFieldList(_workspace.ImportSettings.ImportFieldsDefect) && _workspace.ImportSettings.DefectWorkSheet.WorkSheetValues.Count > _workspace.ImportSettings.StartRowNumber)
            {
                if (_workspace.OperationRights.AllowCreateItem(ObjectType.Defect, _workspace.ImportSettings.ProjectFolderId) == PermissionCheckResult.PermissionGranted)
                {
                    // The header row at StartRowNumber is used, and the field list entry named Id
                    // takes precedence.
                    var idColPosition = GetIdColPosition(_workspace.ImportSettings.DefectWorkSheet.WorkSheetValues[_workspace.ImportSettings.StartRowNumber], _workspace.ImportSettings.ImportFieldsDefect, _workspace.ImportReturnObject.ErrorReport.CultureInfo);
                    var whetherImportSpecialFields = WhetherImportSpecialFieldsForGivenObjectType(_workspace.ImportSettings, _workspace.ImportReturnObject.ErrorReport.CultureInfo, ObjectType.Defect);
                    // Taken from the field list when it maps enclosure fields, otherwise from
                    // header titles; null when neither finds any.
                    var enclosureItemPositions = GetImportSpecialItemPositions(_workspace.ImportSettings.DefectWorkSheet.WorkSheetValues[_workspace.ImportSettings.StartRowNumber], _workspace.ImportSettings.ImportFieldsDefect, _workspace.ImportReturnObject.ErrorReport.CultureInfo, SpecialFieldType.Enclosure, whetherImportSpecialFields);
                    var keyFieldSelected = ImportHelper.CheckWhetherImportKeyColumnExist(true, _workspace.ImportSettings.ImportFieldsDefect, _workspace.ImportSettings.DefectWorkSheet, _workspace.ImportSettings.DefectImportKey);

                    var startRowIndex = _workspace.ImportSettings.UseFirstLineAsHeader ? _workspace.ImportSettings.StartRowNumber : _workspace.ImportSettings.StartRowNumber - 1;
                    if (enclosureItemPositions == null || !whetherImportSpecialFields)
                    {
                        var currentRow = 0;
                        for (int row = startRowIndex; row < _workspace.ImportSettings.DefectWorkSheet.WorkSheetValues.Count; row++)
                        {
                            currentRow = row + 1;
                            var emptyRow = CheckWhetherEmptyRow(_workspace.ImportSettings.DefectWorkSheet.WorkSheetValues[currentRow]);
                            // Enclosure-only rows are skipped on the flat path because there is no
                            // defect to attach them to.
                            var enclosureRow = CheckWhetherWorkSheetSpecialItemRow(_workspace.ImportSettings.DefectWorkSheet.WorkSheetValues[currentRow], enclosureItemPositions, idColPosition, _workspace.ImportSettings.ImportFieldsDefect);

                            if (!emptyRow && !enclosureRow)
                            {
                                ImportObjectWithoutSpecialItem(_workspace, currentRow, ObjectType.Defect, keyFieldSelected, _dictPrepareForImportDependencies);
                            }
                        }
                    }
                    else
                    {
                        if (enclosureItemPositions != null && whetherImportSpecialFields)
                        {
                            // Groups non-empty rows by the trimmed Id value; without an Id column
                            // the result is empty and missing enclosures are reported.
                            var enclosureRowsDic = PrepareForImportObjectWithSpecialItems(_workspace.ImportSettings.DefectWorkSheet, startRowIndex, enclosureItemPositions, idColPosition, _workspace.ImportReturnObject.ErrorReport, SpecialFieldType.Enclosure, _workspace.ImportSettings.UseFirstLineAsHeader);
                            if (enclosureRowsDic.Count > 0)
                            {
                                // first import enclosures because import defect to save empty datasets
                                foreach (var items in enclosureRowsDic)
                                {
                                    ImportDefectWithEnclosures(_workspace, items, enclosureItemPositions, idColPosition, _dictPrepareForImportDependencies);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The localized type name fills the message for a defect type the folder does
                    // not allow.
                    _workspace.ImportReturnObject.ErrorReport.AddNewErrorToReport(ImportErrorType.ImportWholeObjecttype_NotallowedInFolder, 0, 0, null, UtilStrings.ResourceManager.GetString("GlobalDefect", _workspace.ImportReturnObject.ErrorReport.CultureInfo));
                }
            }
            else if (_workspace.ImportSettings.ImportDefect && IsEmptyFieldList(_workspace.ImportSettings.ImportFieldsDefect))
            {
                _workspace.ImportReturnObject.ErrorReport.AddNewErrorToReport(ImportErrorType.Defect_ImportFieldListEmpty, 0, 0, null);
            }
        }

        /// <summary>
        /// Builds one defect from a group of rows that share an Id value, like
        /// ImportTestCaseWithTestStep. Non-enclosure rows set the defect properties, and every row
        /// may add one enclosure. enclosureIndex counts rows from 1 and selects the enclosure's
        /// rich text in the archive.
        /// </summary>
        private void ImportDefectWithEnclosures(ImportWorkspace _workspace, KeyValuePair<string, List<SpecialImportRowItem>> _items, Dictionary<int, ImportSpecialFieldItemType> enclosureItemPositions, int? idColPosition, Dictionary<string, aquaThinBaseObject> _dictPrepareForImportDependencies)
        {
            // Key of the last non-enclosure row; used for archive attachments and for registering
            // the saved defect.
            string _importKeyColValue = null;
            var defect = new Defect();

            defect.ProjectId = _workspace.ImportSettings.ProjectId;
            defect.ProjectFolderId = _workspace.ImportSettings.ProjectFolderId;

            var enclosureIndex = 0;
            foreach (var valueObject in _items.Value)
            {
                enclosureIndex++;
                if (CheckWhetherWorkSheetSpecialItemRow(valueObject.RowData, enclosureItemPositions, idColPosition, _workspace.ImportSettings.ImportFieldsDefect))
                {
                    // An enclosure-only row is looked up in the archive under its own key cell.
                    var newImportKeyColValue = ImportHelper.GetImportKeyColValue(_workspace.ImportSettings.DefectImportKey, _workspace.ImportSettings.ImportFieldsDefect, valueObject.RowData);
                    AddEnclosureRowToGivenDefect(defect, _workspace, valueObject.RowData, enclosureItemPositions, valueObject.RowNumber, newImportKeyColValue, enclosureIndex);
                }
                else
                {
                    // Several non-enclosure rows in a group each write onto the same defect, so
                    // later values overwrite earlier ones.
                    _importKeyColValue = CreateItem(valueObject.RowData, defect, ObjectType.Defect, _workspace, valueObject.RowNumber);
                    AddEnclosureRowToGivenDefect(defect, _workspace, valueObject.RowData, enclosureItemPositions, valueObject.RowNumber, _importKeyColValue, enclosureIndex);
                }
            }

            // Runs after all rows so the group's final key is used.
            defect.AddAttachmentsFromArchive(_workspace.ArchivesByFormattedId, _importKeyColValue);
            SaveItem(ObjectType.Defect, defect, _workspace, true, _dictPrepareForImportDependencies, _importKeyColValue);
        }

        /// <summary>
        /// Enclosures are stored as the XML of a dsDefectEnclosures dataset in the defect's
        /// Description. Each call reads the XML built so far, adds at most one row, and writes the
        /// whole dataset back. Description therefore grows by one enclosure per accepted call, and
        /// PlainTextDescription is rebuilt from all enclosures.
        /// </summary>
        private static void AddEnclosureRowToGivenDefect(Defect defectForSaveEnclosure, ImportWorkspace _workspace, List<object> _list, Dictionary<int, ImportSpecialFieldItemType> enclosureItemPositions, int _row, string _importKeyColValue, int _enclosureIndex)
        {
            int col;
            var dstEnc = new dsDefectEnclosures();
            // When Description already holds text, it is read as the dataset XML of the enclosures
            // added before.
            if (defectForSaveEnclosure.Description != null)
            {
                var strReader = new System.IO.StringReader(defectForSaveEnclosure.Description);
                dstEnc.ReadXml(strReader);
            }

            // The new row is filled from the mapped columns and added to the table only if it
            // passes the checks after the loop.
            var enclosureRow = dstEnc.Enclosures.NewEnclosuresRow();

            foreach (var item in enclosureItemPositions)
            {
                // 1-based column number used in error reports; item.Key stays 0-based for reading
                // the row.
                col = item.Key + 1;

                switch (item.Value)
                {
                    case ImportSpecialFieldItemType.EnclosureType:
                        // Types match localized titles with spaces removed. Only the replication
                        // procedure title is compared ignoring case; the others must match case.
                        // Both the numeric type and its enum name are stored.
                        if (_list[item.Key].ToString() != "")
                        {
                            if (_list[item.Key].ToString().Replace(" ", "") == UtilStrings.ResourceManager.GetString("EnclosureNote", _workspace.ImportReturnObject.ErrorReport.CultureInfo).Replace(" ", ""))
                            {
                                enclosureRow.EnclosureType = (int)EnclosureType.Note;
                                enclosureRow.Enclosure = EnclosureType.Note.ToString();
                            }
                            else if (_list[item.Key].ToString().Replace(" ", "") == UtilStrings.ResourceManager.GetString("EnclosureDescription", _workspace.ImportReturnObject.ErrorReport.CultureInfo).Replace(" ", ""))
                            {
                                enclosureRow.EnclosureType = (int)EnclosureType.Description;
                                enclosureRow.Enclosure = EnclosureType.Description.ToString();
                            }
                            else if (_list[item.Key].ToString().Replace(" ", "").Equals(UtilStrings.ResourceManager.GetString("EnclosureReplicationProcedure", _workspace.ImportReturnObject.ErrorReport.CultureInfo).Replace(" ", ""), StringComparison.InvariantCultureIgnoreCase))
                            {
                                enclosureRow.EnclosureType = (int)EnclosureType.ReplicationProcedure;
                                enclosureRow.Enclosure = EnclosureType.ReplicationProcedure.ToString();
                            }
                            else if (_list[item.Key].ToString().Replace(" ", "") == UtilStrings.ResourceManager.GetString("EnclosureResolution", _workspace.ImportReturnObject.ErrorReport.CultureInfo).Replace(" ", ""))
                            {
                                enclosureRow.EnclosureType = (int)EnclosureType.Resolution;
                                enclosureRow.Enclosure = EnclosureType.Resolution.ToString();
                            }
                            else
                            {
                                // An unknown type is reported, and the type column is not set,
                                // which can lead to the row being dropped below.
                                _workspace.ImportReturnObject.ErrorReport.AddNewErrorToReport(ImportErrorType.Enclosure_IgnoreField_EnclosureTypeWrong, _row, col, _workspace.ImportSettings.DefectWorkSheet.Name, _list[item.Key].ToString(), "EnclosureType", _importKeyColValue);
                            }
                        }

                        break;

                    case ImportSpecialFieldItemType.EnclosureCreateDate:
                        if (_list[item.Key].ToString() != "")
                        {
                            DateTime printDate;
                            // Dates are parsed with the report's culture first; the parsed value
                            // goes into DateX and its ticks into Date.
                            if (DateTime.TryParse(_list[item.Key].ToString(), _workspace.ImportReturnObject.ErrorReport.CultureInfo.DateTimeFormat, DateTimeStyles.None, out printDate) == true)
                            {
                                enclosureRow.DateX = printDate;
                                enclosureRow.Date = printDate.Ticks;
                            }
                            else
                            {
                                // A cell that is a plain number is then read as an OLE Automation
                                // serial date through FlexCel, the form in which spreadsheet cells
                                // often hold dates.
                                if (Double.TryParse(_list[item.Key].ToString(), out double dateOADate))
                                {
                                    if (FlexCel.Core.FlxDateTime.TryFromOADate(dateOADate, false, out DateTime resultDate))
                                    {
                                        enclosureRow.DateX = resultDate;
                                        enclosureRow.Date = resultDate.Ticks;
                                    }
                                    else
                                    {
                                        // The number is outside the range FlexCel can convert to a
                                        // date.
                                        _workspace.ImportReturnObject.ErrorReport.AddNewErrorToReport(ImportErrorType.Property_IGNORED_WRONG_TYPE_DATE, _row, col, _workspace.ImportSettings.DefectWorkSheet.Name, _list[item.Key].ToString(), "EnclosureCreateDate", _importKeyColValue);
                                    }
                                }
                                else
                                {
                                    // Neither a culture date nor a number, so the date is reported
                                    // and left unset.
                                    _workspace.ImportReturnObject.ErrorReport.AddNewErrorToReport(ImportErrorType.Property_IGNORED_WRONG_TYPE_DATE, _row, col, _workspace.ImportSettings.DefectWorkSheet.Name, _list[item.Key].ToString(), "EnclosureCreateDate", _importKeyColValue);
                                }
                            }
                        }

                        break;

                    case ImportSpecialFieldItemType.EnclosurePlainText:
                        // Rich text is looked up under this enclosure's index, and images in it
                        // are moved into the defect's screenshots.
                        var richText = ImportExportExtensions.ReadRtfFromZip(_workspace.ArchivesByFormattedId, ObjectType.Defect, _importKeyColValue, "Enclosure", _enclosureIndex, "Text");
                        if (richText != null)
                        {
                            enclosureRow.Text = RtfScreenShotsHelper.ProcessImagesInRichText(richText, defectForSaveEnclosure.ScreenShots, null);
                        }
                        else if (StringUtils.IsTextRtf(_list[item.Key].ToString()))
                        {
                            enclosureRow.Text = _list[item.Key].ToString();
                        }
                        else
                        {
                            // Non-RTF text is passed through the HTML sanitizer before storing.
                            enclosureRow.Text = ServiceLocator.ServiceProvider.GetRequiredService<Utils.TextExtraction.IHtmlParserService>().SanitizeHtml(_list[item.Key].ToString());
                        }
                        // Plain text always follows the stored Text, whichever branch produced it.
                        enclosureRow.PlainText = ServiceLocator.ServiceProvider.GetRequiredService<IRtfHelper>().ExtractPlainText(enclosureRow.Text);
                        break;

                    case ImportSpecialFieldItemType.EnclosureEditor:
                        // Blank names return null at once, without a report.
                        var userByName = GetUserByUserName(_list[item.Key].ToString(), _workspace, _row, col, _workspace.ImportSettings.DefectWorkSheet.Name, ObjectType.Defect, "EnclosureEditor", _importKeyColValue);
                        // An editor name that matches no single project user falls back to the
                        // unknown user rather than leaving the editor empty.
                        enclosureRow.EditorId = userByName != null ? userByName.Id : User.UnknownUser.Id;
                        break;
                }
            }

            // An enclosure needs a date: without one it is reported with column 0 and not added. A
            // row whose EnclosureType is still 0 is then skipped silently. Only rows with both a
            // date and a type reach the dataset.
            if (enclosureRow.IsDateNull())
            {
                _workspace.ImportReturnObject.ErrorReport.AddNewErrorToReport(ImportErrorType.Enclosure_IgnoreField_EnclosureTypeWrong, _row, 0, _workspace.ImportSettings.DefectWorkSheet.Name, "", "EnclosureCreateDate", _importKeyColValue);
            }
            else if (enclosureRow.EnclosureType == 0)
            {
                // do nothing
            }
            else
            {
                // All enclosures, the earlier and the new one, are written back to Description as
                // XML.
                dstEnc.Enclosures.AddEnclosuresRow(enclosureRow);
                var strWriter = new System.IO.StringWriter();
                dstEnc.WriteXml(strWriter);
                defectForSaveEnclosure.Description = strWriter.ToString();
                // Plain text is rebuilt from the whole dataset, not appended.
                defectForSaveEnclosure.PlainTextDescription = RtfHelper.ConvertDataSetWithTextToPlaintext(dstEnc);
            }
        }

        /// <summary>
        /// Unlike test cases and defects, scenario rows are always imported one by one, skipping
        /// rows that hold only test job columns. Test job rows are then grouped separately and
        /// collected into _importTestJobDictionary. They become TestJobs only in CreateTestJobs,
        /// after the test cases exist.
        /// </summary>
        public void ImportTestScenario(ImportWorkspace _workspace, Dictionary<string, aquaThinBaseObject> _dictPrepareForImportDependencies, Dictionary<string, List<TestJobHolder>> _importTestJobDictionary)
        {
            if (_workspace.ImportSettings.ImportTestScenario && _workspace.ImportSettings.TestScenarioWorkSheet != null && !IsEmptyFieldList(_workspace.ImportSettings.ImportFieldsTestScenario) && _workspace.ImportSettings.TestScenarioWorkSheet.WorkSheetValues.Count > _workspace.ImportSettings.StartRowNumber)
            {
                if (_workspace.OperationRights.AllowCreateItem(ObjectType.TestScenario, _workspace.ImportSettings.ProjectFolderId) == PermissionCheckResult.PermissionGranted)
                {
                    var idColPosition = GetIdColPosition(_workspace.ImportSettings.TestScenarioWorkSheet.WorkSheetValues[_workspace.ImportSettings.StartRowNumber], _workspace.ImportSettings.ImportFieldsTestScenario, _workspace.ImportReturnObject.ErrorReport.CultureInfo);
                    var whetherImportSpecialFields = WhetherImportSpecialFieldsForGivenObjectType(_workspace.ImportSettings, _workspace.ImportReturnObject.ErrorReport.CultureInfo, ObjectType.TestScenario);
                    // Header matching finds only the tested version and test case id columns; a
                    // tester column comes only from the field list.
                    var testJobItemPositions = GetImportSpecialItemPositions(_workspace.ImportSettings.TestScenarioWorkSheet.WorkSheetValues[_workspace.ImportSettings.StartRowNumber], _workspace.ImportSettings.ImportFieldsTestScenario, _workspace.ImportReturnObject.ErrorReport.CultureInfo, SpecialFieldType.TestJob, whetherImportSpecialFields);

                    // Adds a test case version column next to the first of the tested version and
                    // test case id columns that is found: one to the right of tested version, or
                    // one to the left of test case id. Example: TestCaseId at index 5 adds index
                    // 4.
                    if (testJobItemPositions != null && testJobItemPositions.Count > 0)
                    {
                        // The break after each Add is needed because changing a dictionary while
                        // enumerating it would make the loop's next step throw. No case in
                        // FillImportTestJobsContainer reads the version column; it only makes the
                        // row check treat a value there as a test job value.
                        foreach (var item in testJobItemPositions)
                        {
                            if (item.Value == ImportSpecialFieldItemType.TestJobTestedVersionID)
                            {
                                testJobItemPositions.Add(item.Key + 1, ImportSpecialFieldItemType.TestJobTestCaseVersion);
                                break;
                            }
                            else if (item.Value == ImportSpecialFieldItemType.TestJobTestCaseId)
                            {
                                testJobItemPositions.Add(item.Key - 1, ImportSpecialFieldItemType.TestJobTestCaseVersion);
                                break;
                            }
                        }
                    }

                    // Used only by ImportObjectWithoutSpecialItem for its notice.
                    var keyFieldSelected = ImportHelper.CheckWhetherImportKeyColumnExist(true, _workspace.ImportSettings.ImportFieldsTestScenario, _workspace.ImportSettings.TestScenarioWorkSheet, _workspace.ImportSettings.TestScenarioImportKey);

                    var startRowIndex = _workspace.ImportSettings.UseFirstLineAsHeader ? _workspace.ImportSettings.StartRowNumber : _workspace.ImportSettings.StartRowNumber - 1;

                    var currentRow = 0;
                    for (int row = startRowIndex; row < _workspace.ImportSettings.TestScenarioWorkSheet.WorkSheetValues.Count; row++)
                    {
                        currentRow = row + 1;
                        var emptyRow = CheckWhetherEmptyRow(_workspace.ImportSettings.TestScenarioWorkSheet.WorkSheetValues[currentRow]);
                        // Rows holding only test job columns carry no scenario fields and are left
                        // to the grouping below.
                        var testStepItemRow = CheckWhetherWorkSheetSpecialItemRow(_workspace.ImportSettings.TestScenarioWorkSheet.WorkSheetValues[currentRow], testJobItemPositions, idColPosition, _workspace.ImportSettings.ImportFieldsTestScenario);

                        if (!emptyRow && !testStepItemRow)
                        {
                            // Each remaining row becomes one scenario, registered under its import
                            // key for CreateTestJobs.
                            ImportObjectWithoutSpecialItem(_workspace, currentRow, ObjectType.TestScenario, keyFieldSelected, _dictPrepareForImportDependencies);
                        }
                    }

                    // Test jobs are collected only when the field list maps test job fields.
                    // Header-detected columns alone only exclude rows in the loop above.
                    if (testJobItemPositions != null && whetherImportSpecialFields)
                    {
                        // Scenario rows fall into these groups too; FillImportTestJobsContainer
                        // drops rows whose test case id is blank.
                        var valueDictForImportTestJob = PrepareForImportObjectWithSpecialItems(_workspace.ImportSettings.TestScenarioWorkSheet, startRowIndex, testJobItemPositions, idColPosition, _workspace.ImportReturnObject.ErrorReport, SpecialFieldType.TestJob, _workspace.ImportSettings.UseFirstLineAsHeader);
                        if (valueDictForImportTestJob.Count > 0)
                        {
                            FillImportTestJobsContainer(_workspace, _importTestJobDictionary, valueDictForImportTestJob, testJobItemPositions);
                        }
                    }
                }
                else
                {
                    _workspace.ImportReturnObject.ErrorReport.AddNewErrorToReport(ImportErrorType.ImportWholeObjecttype_NotallowedInFolder, 0, 0, null, UtilStrings.ResourceManager.GetString("GlobalTestScenario", _workspace.ImportReturnObject.ErrorReport.CultureInfo));
                }
            }
            else if (_workspace.ImportSettings.ImportTestScenario && IsEmptyFieldList(_workspace.ImportSettings.ImportFieldsTestScenario))
            {
                _workspace.ImportReturnObject.ErrorReport.AddNewErrorToReport(ImportErrorType.TestScenario_ImportFieldListEmpty, 0, 0, null);
            }
        }

        /// <summary>
        /// Turns each grouped row into a TestJobHolder holding the referenced test case key, the
        /// row number for error reports, and a TestJob with its tested version and tester. Holders
        /// are appended in row order under the group's Id value, which CreateTestJobs matches
        /// against each saved scenario's key.
        /// </summary>
        private static void FillImportTestJobsContainer(ImportWorkspace _workspace, Dictionary<string, List<TestJobHolder>> _importTestJobDictionary, Dictionary<string, List<SpecialImportRowItem>> _testJobRowDic, Dictionary<int, ImportSpecialFieldItemType> _testJobItemPositions)
        {
            foreach (var dicItemsWithTestScenarioImportKeyValue in _testJobRowDic)
            {
                foreach (var dicItemsWithSpecialValues in dicItemsWithTestScenarioImportKeyValue.Value)
                {
                    var testJobHolder = new TestJobHolder();
                    var testJob = new TestJob();

                    foreach (var item in _testJobItemPositions)
                    {
                        switch (item.Value)
                        {
                            case ImportSpecialFieldItemType.TestJobTestedVersionID:
                                // Tested version is kept as raw cell text.
                                testJob.TestedVersion = dicItemsWithSpecialValues.RowData[item.Key].ToString();
                                break;

                            case ImportSpecialFieldItemType.TestJobTestCaseId:
                                // The test case id is trimmed before it is used as a lookup key.
                                testJobHolder.TestCaseId = dicItemsWithSpecialValues.RowData[item.Key].ToString().Trim();
                                break;

                            case ImportSpecialFieldItemType.TestJobTester:
                                // A tester that matches no single user leaves Tester null;
                                // ambiguous names are reported by GetUserByUserName.
                                var userByName = GetUserByUserName(dicItemsWithSpecialValues.RowData[item.Key].ToString().Trim(), _workspace, dicItemsWithSpecialValues.RowNumber, item.Key + 1, _workspace.ImportSettings.TestScenarioWorkSheet.Name, ObjectType.TestScenario, "TestJobTester", item.Key.ToString());

                                if (userByName != null)
                                {
                                    testJob.Tester = userByName;
                                }
                                else
                                {
                                    testJob.Tester = null;
                                }
                                break;
                        }
                    }

                    // Rows without a test case reference, such as a scenario's own row without
                    // one, produce no test job.
                    if (testJobHolder.TestCaseId.Replace(" ", "") == "")
                    {
                        continue;
                    }
                    else
                    {
                        // The row number is kept so CreateTestJobs can report an unresolved test
                        // case at its cell.
                        testJobHolder.Row = dicItemsWithSpecialValues.RowNumber;
                        testJobHolder.TestJob = testJob;

                        // The list for a group is created on first use and extended for further
                        // rows of the same Id value.
                        if (_importTestJobDictionary.ContainsKey(dicItemsWithTestScenarioImportKeyValue.Key))
                        {
                            _importTestJobDictionary[dicItemsWithTestScenarioImportKeyValue.Key].Add(testJobHolder);
                        }
                        else
                        {
                            var tempList = new List<TestJobHolder>();
                            tempList.Add(testJobHolder);
                            _importTestJobDictionary.Add(dicItemsWithTestScenarioImportKeyValue.Key, tempList);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True when the object type's selected field list contains a special field of its family:
        /// enclosure fields for defects, test step fields for test cases, test job fields for test
        /// scenarios. Any other object type yields false.
        /// </summary>
        private static bool WhetherImportSpecialFieldsForGivenObjectType(ImportSettings _settings, CultureInfo _culture, ObjectType _objectType)
        {
            switch (_objectType)
            {
                case ObjectType.Defect:
                    foreach (DisplayNameHolder field in _settings.ImportFieldsDefect)
                    {
                        var item = field as ImportSpecialFieldNameHolder;
                        if (item != null && item.Type.IsEnclosureField())
                        {
                            return true;
                        }
                    }

                    break;

                case ObjectType.TestCase:
                    foreach (DisplayNameHolder field in _settings.ImportFieldsTestCase)
                    {
                        var item = field as ImportSpecialFieldNameHolder;
                        if (item != null && item.Type.IsTestStepField())
                        {
                            return true;
                        }
                    }

                    break;

                case ObjectType.TestScenario:
                    foreach (DisplayNameHolder field in _settings.ImportFieldsTestScenario)
                    {
                        var item = field as ImportSpecialFieldNameHolder;
                        if (item != null && item.Type.IsTestJobField())
                        {
                            return true;
                        }
                    }

                    break;
            }

            return false;
        }

        /// <summary>
        /// Links saved requirements into a tree using their parent-key cells. The cell is split on
        /// backslashes as a path, and the second-to-last element is taken as the parent key.
        /// Example: A\B\C gives parent key B. The parent is looked up by key first, then by the id
        /// part of a formatted id. HierarchyStatus, Parent and ChildPosition are assigned here, but
        /// this method saves nothing itself.
        /// </summary>
        public void CreateHierarchy(Dictionary<string, aquaThinBaseObject> _savedObjectWithTheirOldIdDict, ImportWorkspace _workspace)
        {
            var rqDict = new Dictionary<string, Requirement>();
            var mappedParentIndices = new List<string>();
            foreach (var savedObject in _savedObjectWithTheirOldIdDict)
            {
                // Only requirements take part in the hierarchy; other saved objects are passed
                // over.
                if (!(savedObject.Value is Requirement rq))
                {
                    continue;
                }

                string[] parentString = null;
                // The cell is located through the requirement sheet, its field list and key
                // setting, and the header row at StartRowNumber.
                parentString = ImportHelper.GetSpecialFieldEntriesFromWorkSheet(_workspace.ImportSettings.RequirementWorkSheet, _workspace.ImportSettings.ImportFieldsRequirement, savedObject, _workspace.ImportSettings.RequirementImportKey, _workspace.ImportSettings.StartRowNumber, _workspace.ImportReturnObject.ErrorReport.CultureInfo, ImportSpecialFieldItemType.ParentImportKey, '\\');
                // With fewer than two path entries no parent is set.
                if (parentString != null && parentString.Length > 1)
                {
                    var parentKey = parentString[parentString.Length - 2];
                    Requirement parent = null;
                    if (_savedObjectWithTheirOldIdDict.TryGetValue(parentKey, out aquaThinBaseObject foundObjectByKey) == true)
                    {
                        parent = foundObjectByKey as Requirement;
                    }

                    // check whether maybe formatted id imported and in the dictionary are only the ids present
                    if (parent == null)
                    {
                        // The id lookup accepts only a formatted id whose type parses as
                        // Requirement.
                        var objectId = ImportHelper.GetIdStringFromFormattedId(parentKey, out ObjectType objectTypeOnly);

                        if (!string.IsNullOrWhiteSpace(objectId) && objectTypeOnly == ObjectType.Requirement)
                        {
                            if (_savedObjectWithTheirOldIdDict.TryGetValue(objectId, out foundObjectByKey) == true)
                            {
                                parent = foundObjectByKey as Requirement;
                            }
                        }
                    }

                    if (parent != null)
                    {
                        rq.Parent = parent;

                        // if the child requirement itself is the parent of another requirement, then this status is assigned already.
                        switch (rq.HierarchyStatus)
                        {
                            // The status transitions combine: a requirement that already has
                            // children becomes ParentChildItem when it gains a parent, so the
                            // order in which the dictionary lists items does not matter.
                            case HierarchyStatus.LeafItem: rq.HierarchyStatus = HierarchyStatus.ChildItem; break;
                            case HierarchyStatus.ParentItem: rq.HierarchyStatus = HierarchyStatus.ParentChildItem; break;
                        }
                        // The mirror transition for the parent: a leaf becomes a parent, and a
                        // child becomes a parent-and-child item.
                        switch (parent.HierarchyStatus)
                        {
                            case HierarchyStatus.LeafItem: parent.HierarchyStatus = HierarchyStatus.ParentItem; break;
                            case HierarchyStatus.ChildItem: parent.HierarchyStatus = HierarchyStatus.ParentChildItem; break;
                        }

                        // The position is computed from the parent keys recorded before this
                        // child; then this child's parent key is recorded, so later siblings see
                        // it.
                        rq.ChildPosition = ImportHelper.GetChildPosition(mappedParentIndices, parentKey);
                        mappedParentIndices.Add(parentKey);
                    }
                }
                rqDict.Add(savedObject.Key, rq);
            }
        }

        /// <summary>
        /// Removes requirements without a Parent from _rqDict. Then, via FillHierarchyList, it
        /// appends to _list the requirements under _parentRq, each ParentChildItem followed by its
        /// children. _rqDict is modified and _list is filled in place and returned.
        /// </summary>
        public static IList<Requirement> GetFillHierarchyList(IList<Requirement> _list, Dictionary<string, Requirement> _rqDict, Requirement _parentRq)
        {
            for (int i = 0; i < _rqDict.Count; i++)
            {
                if (_rqDict.ElementAt(i).Value.Parent == null)
                {
                    _rqDict.Remove(_rqDict.ElementAt(i).Key);
                }
            }
            FillHierarchyList(_rqDict, _parentRq, _list);
            return _list;
        }

        /// <summary>
        /// Appends every entry whose Parent equals _parent when compared with ==. An entry marked
        /// ParentChildItem is removed from _dict, and its children are appended right after it by
        /// recursion. Entries with other statuses are appended without descending into them.
        /// </summary>
        private static void FillHierarchyList(Dictionary<string, Requirement> _dict, Requirement _parent, IList<Requirement> _list)
        {
            for (int i = 0; i < _dict.Count; i++)
            {
                var item = _dict.ElementAt(i).Value;

                if (item.Parent == _parent)
                {
                    _list.Add(item);
                    if (item.HierarchyStatus == HierarchyStatus.ParentChildItem)
                    {
                        _dict.Remove(_dict.ElementAt(i).Key);
                        FillHierarchyList(_dict, item, _list);
                    }
                }
            }
        }

        /// <summary>
        /// For each saved scenario with collected test jobs, resolves each job's test case key in
        /// the saved-object dictionary, creates TestJobs numbered from 1 in row order, and saves
        /// the scenario. A key that is found but does not hold a test case is skipped silently; a
        /// key that is not found is reported with the job's row. Example: keys [TC1, missing, TC2]
        /// give jobs 1 and 2 and one error.
        /// </summary>
        public void CreateTestJobs(Dictionary<string, aquaThinBaseObject> _savedObjectDict, Dictionary<string, List<TestJobHolder>> _importTestJobDictionary, ImportWorkspace _workspace)
        {
            foreach (var item in _savedObjectDict)
            {
                // Scenarios are matched to their jobs by the key they were registered under.
                if (!(item.Value is TestScenario ts))
                {
                    continue;
                }

                if (_importTestJobDictionary.ContainsKey(item.Key) && _importTestJobDictionary[item.Key].Count > 0)
                {
                    int testJobIndex = 1;
                    foreach (var data in _importTestJobDictionary[item.Key])
                    {
                        // Only exact key matches count here; unlike dependencies, there is no
                        // formatted-id fallback.
                        if (_savedObjectDict.ContainsKey(data.TestCaseId))
                        {
                            if (!(_savedObjectDict[data.TestCaseId] is TestCase tc))
                            {
                                continue;
                            }

                            var newTestJob = new TestJob(tc);
                            // The index counts only created jobs, so numbering has no gaps for
                            // skipped rows.
                            newTestJob.IndexInTestScenario = testJobIndex;
                            newTestJob.TestedVersion = data.TestJob.TestedVersion;
                            // The tester and tested version come from the collected job; the test
                            // case comes from the saved object.
                            newTestJob.Tester = data.TestJob.Tester;
                            ts.TestJobs.Add(newTestJob);

                            testJobIndex += 1;
                        }
                        else
                        {
                            // The scenario key is passed both as the object reference and as the
                            // key value of the report entry.
                            _workspace.ImportReturnObject.ErrorReport.AddNewErrorToReport(ImportErrorType.Relation_TestCaseNotFound, data.Row, 0, _workspace.ImportSettings.TestScenarioWorkSheet.Name, data.TestCaseId, item.Key, item.Key);
                        }
                    }

                    // The scenario is put into edit mode for this session and user before saving,
                    // and it is saved even if no job could be created.
                    new BaseObjectLockingManager().StartEditMode(ts.Id, _workspace.OperationRights.SessionId, _workspace.OperationRights.UserId);
                    _serverTestScenarioManager.SaveTestScenario(ts, true, _workspace.OperationRights, false, true);
                }
            }
        }

        /// <summary>
        /// Sorts the result into a dictionary keyed by the value of the id column. For usage with multiple rows of the same object.
        /// </summary>
        private static Dictionary<string, List<SpecialImportRowItem>> PrepareForImportObjectWithSpecialItems(WorkSheet _workSheet, int _startRow, Dictionary<int, ImportSpecialFieldItemType> specialItemPositions, int? idColPosition, ImportErrorReport _errorReport, SpecialFieldType _specialItemType, bool _fieldNameRowExist)
        {
            var retVal = new Dictionary<string, List<SpecialImportRowItem>>();
            // Without an Id column, rows cannot be grouped, so the missing-items error for the
            // type is reported and an empty dictionary is returned.
            if (idColPosition == null)
            {
                switch (_specialItemType)
                {
                    case SpecialFieldType.TestStep:
                        _errorReport.AddNewErrorToReport(ImportErrorType.TestCase_TestSteps_Missing, 0, 0, _workSheet.Name, null, "TestSteps", null);
                        break;

                    case SpecialFieldType.Enclosure:
                        _errorReport.AddNewErrorToReport(ImportErrorType.Defects_Enclosure_Missing, 0, 0, _workSheet.Name, null, "Enclosures", null);
                        break;

                    case SpecialFieldType.TestJob:
                        _errorReport.AddNewErrorToReport(ImportErrorType.TestScenario_TestJobs_Missing, 0, 0, _workSheet.Name, null, "TestJobs", null);
                        break;
                }
            }
            else
            {
                var currentRow = 0;
                // Uses the same row indexing as the flat import loops: the row at index row + 1 is
                // read.
                for (int row = _startRow; row < _workSheet.WorkSheetValues.Count; row++)
                {
                    currentRow = row + 1;

                    if (!CheckWhetherEmptyRow(_workSheet.WorkSheetValues[currentRow]))
                    {
                        var rowItem = _workSheet.WorkSheetValues[currentRow];

                        // Groups on the trimmed text, so ' 7' and '7' share a group, and rows keep
                        // worksheet order within a group. Example: ids 5, 5, 7 give two groups, 5
                        // with two rows and 7 with one.
                        var idValue = rowItem[idColPosition.Value].ToString().Trim();
                        if (retVal.Keys.Contains(idValue))
                        {

                            retVal[idValue].Add(new SpecialImportRowItem(currentRow, rowItem));
                        }
                        else
                        {
                            List<SpecialImportRowItem> list = new List<SpecialImportRowItem>();
                            list.Add(new SpecialImportRowItem(currentRow, rowItem));
                            retVal.Add(idValue, list);
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Creates one object of the given type from a single worksheet row in the target project
        /// and folder, fills it through CreateItem and saves it. On this path only requirements and
        /// test scenarios take attachments from the archive. For requirements, the unsaved and
        /// saved objects are paired for the batch history in ImportRequirements.
        /// </summary>
        private void ImportObjectWithoutSpecialItem(ImportWorkspace _workspace, int _row, ObjectType _objectType, bool _keyFieldSelected, Dictionary<string, aquaThinBaseObject> _dictPrepareForImportDependencies, Dictionary<aqua.Dto.Requirements.Requirement, aqua.Dto.Requirements.Requirement> _mapOfSavedRequirements = null)
        {
            string _importKeyColValue = null;

            aqua.Dto.aquaBaseObject newObject = null;
            switch (_objectType)
            {
                case ObjectType.Requirement:

                    var rqf = new Requirement();
                    rqf.ProjectId = _workspace.ImportSettings.ProjectId;
                    rqf.ProjectFolderId = _workspace.ImportSettings.ProjectFolderId;
                    newObject = rqf;
                    // The returned key is the row's import key cell, or null when the row has
                    // none.
                    _importKeyColValue = CreateItem(_workspace.ImportSettings.RequirementWorkSheet.WorkSheetValues[_row], rqf, ObjectType.Requirement, _workspace, _row);
                    rqf.AddAttachmentsFromArchive(_workspace.ArchivesByFormattedId, _importKeyColValue);
                    break;

                case ObjectType.Defect:
                    var def = new Defect();
                    def.ProjectId = _workspace.ImportSettings.ProjectId;
                    def.ProjectFolderId = _workspace.ImportSettings.ProjectFolderId;
                    newObject = def;
                    _importKeyColValue = CreateItem(_workspace.ImportSettings.DefectWorkSheet.WorkSheetValues[_row], def, ObjectType.Defect, _workspace, _row);
                    break;

                case ObjectType.TestCase:
                    var tc = new TestCase();
                    tc.ProjectId = _workspace.ImportSettings.ProjectId;
                    tc.ProjectFolderId = _workspace.ImportSettings.ProjectFolderId;
                    newObject = tc;
                    _importKeyColValue = CreateItem(_workspace.ImportSettings.TestCaseWorkSheet.WorkSheetValues[_row], tc, ObjectType.TestCase, _workspace, _row);
                    break;

                case ObjectType.TestScenario:
                    var ts = new TestScenario();
                    ts.ProjectId = _workspace.ImportSettings.ProjectId;
                    ts.ProjectFolderId = _workspace.ImportSettings.ProjectFolderId;
                    newObject = ts;
                    _importKeyColValue = CreateItem(_workspace.ImportSettings.TestScenarioWorkSheet.WorkSheetValues[_row], ts, ObjectType.TestScenario, _workspace, _row);
                    ts.AddAttachmentsFromArchive(_workspace.ArchivesByFormattedId, _importKeyColValue);
                    break;
            }

            if (!_keyFieldSelected)
            {
                // Only a notice: the object is still imported. With a null key
                // AddSavedObjectToGivenDict does not register it, so dependencies, test jobs and
                // the hierarchy cannot refer to it.
                _Log.Info($"Import key field for object type {_objectType} is not selected in import field list, therefore all of this key related properties such as attachments, screen shots, dependencies etc. will not able be imported.");
            }

            // Edit mode is always finished for single-row objects.
            var savedObject = SaveItem(_objectType, newObject, _workspace, true, _dictPrepareForImportDependencies, _importKeyColValue);
            if (_mapOfSavedRequirements != null && _objectType == ObjectType.Requirement)
            {
                // Pairs the unsaved object with the instance returned by the save for the batch
                // history calculation.
                _mapOfSavedRequirements.Add((aqua.Dto.Requirements.Requirement)newObject, (aqua.Dto.Requirements.Requirement)savedObject);
            }
        }

        /// <summary>
        /// Returns the Col Positions for Special Item Types. Requirement, TestCase...
        /// </summary>
        private static Dictionary<int, ImportSpecialFieldItemType> GetImportSpecialItemPositions(List<object> _valueList, IList<DisplayNameHolder> _nameHolderList, CultureInfo _culture, SpecialFieldType _type, bool _importSpecialFiels)
        {
            Dictionary<int, ImportSpecialFieldItemType> retVal = new Dictionary<int, ImportSpecialFieldItemType>();
            // When the field list selects special fields, positions are field-list indexes, which
            // match column indexes. Otherwise header cells are matched against the localized
            // titles with spaces removed.
            if (_importSpecialFiels && _nameHolderList.Count > 0)
            {
                for (int i = 0; i < _nameHolderList.Count; i++)
                {
                    // Example: field-list entries 3 and 4 holding test step types give a map with
                    // keys 3 and 4 and those types.
                    if (_nameHolderList[i] is ImportSpecialFieldNameHolder item && item.Type.IsSubTypeField(_type))
                    {
                        retVal.Add(i, item.Type);
                    }
                }
            }
            else if (_valueList.Count > 0)
            {
                for (int i = 0; i < _valueList.Count; i++)
                {
                    switch (_type)
                    {
                        case SpecialFieldType.Enclosure:
                            // Each header cell is compared with every title of the family, so a
                            // cell that matches several titles would be added more than once.
                            if (_valueList[i].ToString().Replace(" ", "") == UtilStrings.ResourceManager.GetString("EnclosureType", _culture).Replace(" ", ""))
                            {
                                retVal.Add(i, ImportSpecialFieldItemType.EnclosureType);
                            }
                            if (_valueList[i].ToString().Replace(" ", "") == UtilStrings.ResourceManager.GetString("EnclosureEditor", _culture).Replace(" ", ""))
                            {
                                retVal.Add(i, ImportSpecialFieldItemType.EnclosureEditor);
                            }
                            if (_valueList[i].ToString().Replace(" ", "") == UtilStrings.ResourceManager.GetString("EnclosureCreateDate", _culture).Replace(" ", ""))
                            {
                                retVal.Add(i, ImportSpecialFieldItemType.EnclosureCreateDate);
                            }
                            if (_valueList[i].ToString().Replace(" ", "") == UtilStrings.ResourceManager.GetString("EnclosurePlainText", _culture).Replace(" ", ""))
                            {
                                retVal.Add(i, ImportSpecialFieldItemType.EnclosurePlainText);
                            }
                            break;

                        case SpecialFieldType.TestStep:
                            if (_valueList[i].ToString().Replace(" ", "") == UtilStrings.ResourceManager.GetString("StepType", _culture).Replace(" ", ""))
                            {
                                retVal.Add(i, ImportSpecialFieldItemType.TestStepStepType);
                            }
                            if (_valueList[i].ToString().Replace(" ", "") == UtilStrings.ResourceManager.GetString("TestStepDescription", _culture).Replace(" ", ""))
                            {
                                retVal.Add(i, ImportSpecialFieldItemType.TestStepDescription);
                            }
                            if (_valueList[i].ToString().Replace(" ", "") == UtilStrings.ResourceManager.GetString("TestStepExpectedResults", _culture).Replace(" ", ""))
                            {
                                retVal.Add(i, ImportSpecialFieldItemType.TestStepExpectedResult);
                            }
                            if (_valueList[i].ToString().Replace(" ", "") == UtilStrings.ResourceManager.GetString("TestStepName", _culture).Replace(" ", ""))
                            {
                                retVal.Add(i, ImportSpecialFieldItemType.TestStepName);
                            }
                            break;

                        case SpecialFieldType.TestJob:
                            if (_valueList[i].ToString().Replace(" ", "") == UtilStrings.ResourceManager.GetString("TestedVersionTestJob", _culture).Replace(" ", ""))
                            {
                                retVal.Add(i, ImportSpecialFieldItemType.TestJobTestedVersionID);
                            }

                            if (_valueList[i].ToString().Replace(" ", "") == UtilStrings.ResourceManager.GetString("TestCaseId", _culture).Replace(" ", ""))
                            {
                                retVal.Add(i, ImportSpecialFieldItemType.TestJobTestCaseId);
                            }
                            break;
                    }
                }
            }

            // Returns null rather than an empty map; callers treat null as having no special
            // columns.
            if (retVal.Count > 0)
            {
                return retVal;
            }

            return null;
        }

        /// <summary>
        /// Check whether in the current _workSheetRow are some Enclosure values and has the idColPosition field a value
        /// </summary>
        private static bool CheckWhetherWorkSheetSpecialItemRow(List<Object> _workSheetRow, Dictionary<int, ImportSpecialFieldItemType> _specialItemPositionList, int? _idColPosition, IList<DisplayNameHolder> _importFields)
        {
            // Without special columns, no row counts as a special row.
            if (_specialItemPositionList == null)
            {
                return false;
            }

            bool whetherSpecialItemGiven = false;
            bool whetherNotSelectedFieldValue = true;

            // Example: with Id at 0 and a step column at 3, a row with values only at 0 and 3 is a
            // special row. Any value in another mapped column makes it a normal row at once.
            for (int i = 0; i < _workSheetRow.Count; i++)
            {
                // The Id column never decides the outcome, and a null position never equals an
                // index.
                if (i == _idColPosition)
                {
                    continue;
                }
                // Blank and null cells are skipped as well.
                if (string.IsNullOrWhiteSpace(_workSheetRow[i]?.ToString()))
                {
                    continue;
                }

                if (_specialItemPositionList.ContainsKey(i))
                {
                    whetherSpecialItemGiven = true;
                }
                else
                {
                    // A column with neither a name nor a display name in the field list is
                    // unmapped and ignored, so stray cells there do not turn a special row into a
                    // normal one.
                    if (string.IsNullOrWhiteSpace(_importFields[i]?.DisplayName) && string.IsNullOrWhiteSpace(_importFields[i]?.Name))
                    {
                        continue;
                    }

                    whetherNotSelectedFieldValue = false;
                    return false;
                }
            }
            // A row of only the Id value and unmapped cells has no special value, so it is not a
            // special row.
            if (whetherSpecialItemGiven && whetherNotSelectedFieldValue)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A row is empty only when every cell's text is the empty string; a cell holding spaces
        /// counts as content.
        /// </summary>
        private static bool CheckWhetherEmptyRow(List<object> _list)
        {
            foreach (var item in _list)
            {
                if (item.ToString() != "")
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Read from the column head and returns the id/import Key column position
        /// </summary>
        private static int? GetIdColPosition(List<object> _list, IList<DisplayNameHolder> _nameHolderList, CultureInfo _cultureInfo)
        {
            // The field list takes precedence: its first entry named Id wins even if a header cell
            // also matches.
            for (int i = 0; i < _nameHolderList.Count; i++)
            {
                DisplayNameHolder item = _nameHolderList[i];
                if (item != null && item.Name == "Id")
                {
                    return i;
                }
            }

            // Falls back to header titles, compared with the localized Id title with spaces
            // removed.
            for (int i = 0; i < _list.Count; i++)
            {
                if (_list[i].ToString().Replace(" ", "") == UtilStrings.ResourceManager.GetString("Id", _cultureInfo).Replace(" ", ""))
                {
                    return i;
                }
            }

            return null;
        }

        /// <summary>
        /// True for an empty list or one holding only null entries; a null entry marks an unmapped
        /// column.
        /// </summary>
        private static bool IsEmptyFieldList(IList<DisplayNameHolder> _list)
        {
            foreach (DisplayNameHolder item in _list)
            {
                if (item != null)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Routes a row to GetPropertyListAndSetPropertyValue with the field list, sheet name and
        /// import key setting of the object type. The screenshot and attachment maps are shared by
        /// all types. Returns the row's import key value, or null for any other type.
        /// </summary>
        private static string CreateItem(List<object> _valueList, aquaBaseObject _object, ObjectType _objectType, ImportWorkspace _workspace, int _rowNumber)
        {
            switch (_objectType)
            {
                case ObjectType.Requirement:
                    return GetPropertyListAndSetPropertyValue(_workspace.ImportSettings.ImportFieldsRequirement, _valueList, _object, _rowNumber, _workspace, _workspace.ImportSettings.RequirementWorkSheet.Name, _workspace.ImportSettings.RequirementImportKey, _workspace.ImportSettings.ScreenShotInfos, _workspace.ImportSettings.Attachments);

                case ObjectType.Defect:
                    return GetPropertyListAndSetPropertyValue(_workspace.ImportSettings.ImportFieldsDefect, _valueList, _object, _rowNumber, _workspace, _workspace.ImportSettings.DefectWorkSheet.Name, _workspace.ImportSettings.DefectImportKey, _workspace.ImportSettings.ScreenShotInfos, _workspace.ImportSettings.Attachments);

                case ObjectType.TestCase:
                    return GetPropertyListAndSetPropertyValue(_workspace.ImportSettings.ImportFieldsTestCase, _valueList, _object, _rowNumber, _workspace, _workspace.ImportSettings.TestCaseWorkSheet.Name, _workspace.ImportSettings.TestCaseImportKey, _workspace.ImportSettings.ScreenShotInfos, _workspace.ImportSettings.Attachments);

                case ObjectType.TestScenario:
                    return GetPropertyListAndSetPropertyValue(_workspace.ImportSettings.ImportFieldsTestScenario, _valueList, _object, _rowNumber, _workspace, _workspace.ImportSettings.TestScenarioWorkSheet.Name, _workspace.ImportSettings.TestScenarioImportKey, _workspace.ImportSettings.ScreenShotInfos, _workspace.ImportSettings.Attachments);

                default:
                    return null;
            }
        }

        /// <summary>
        /// Walks the field list and row cells in parallel by index, skipping unmapped columns and
        /// cells that are blank once spaces are removed. The import key cell is not written to a
        /// property: it selects screenshots and, when an attached-file field is mapped, attachments
        /// stored under exactly that text, and it becomes the return value. Other regular fields
        /// are collected with their 1-based column and applied afterwards through
        /// SetPropertyValues.
        /// </summary>
        private static string GetPropertyListAndSetPropertyValue(IList<DisplayNameHolder> _fieldList, List<object> _valueList, aquaBaseObject _object, int _rowNumber, ImportWorkspace _workspace, string _workSheetName, string _importKey, Dictionary<string, IList<ScreenShotInfo>> _ssInfoDict, Dictionary<string, IList<HostedFileInfo>> _attachments)
        {
            var nameValuePairList = new List<KeyValuePair<string, ImportCellValueHolder>>();
            string importKeyLocalVar = null;

            for (int i = 0; i < _fieldList.Count; i++)
            {
                var item = _fieldList[i];
                if (item != null)
                {
                    // Only spaces are removed for this test, so a cell of tabs or line breaks
                    // counts as a value.
                    if (_valueList[i].ToString().Replace(" ", "") != "")
                    {
                        if (item.Name == _importKey)
                        {
                            if (_ssInfoDict.Count > 0)
                            {
                                foreach (var dicItem in _ssInfoDict)
                                {
                                    // Exact text match on the untrimmed cell; since the map keys
                                    // are unique, at most one entry applies.
                                    if (dicItem.Key == _valueList[i].ToString())
                                    {
                                        _object.ScreenShots = dicItem.Value;
                                    }
                                }
                            }
                            // Attachments are assigned only when an attached-file field is mapped
                            // and at least one attachment entry exists.
                            if (WhetherImportAttachments(_fieldList, _workspace.ImportReturnObject.ErrorReport.CultureInfo) && _attachments.Count > 0)
                            {
                                foreach (var dicItem in _attachments)
                                {
                                    if (dicItem.Key == _valueList[i].ToString())
                                    {
                                        _object.AttachedFiles = dicItem.Value;
                                    }
                                }
                            }

                            // The last non-blank key cell in the row, if several map to the key
                            // field, becomes the return value.
                            importKeyLocalVar = _valueList[i].ToString();
                        }
                        else if (!(item is ImportSpecialFieldNameHolder) && item.Name != "Id" && item.Name != "UmlDiagrams")
                        {
                            // Column i + 1 is 1-based for error reports.
                            nameValuePairList.Add(new KeyValuePair<string, ImportCellValueHolder>(item.Name, new ImportCellValueHolder(i + 1, _rowNumber, _valueList[i], _workSheetName)));
                        }
                    }
                }
            }

            // Properties are set after the loop, so the key is known when rich text is looked up
            // in the archive.
            SetPropertyValues(_object, nameValuePairList, _workspace, importKeyLocalVar);
            return importKeyLocalVar;
        }

        /// <summary>
        /// Checks whether the attached file field is part of the given field list
        /// </summary>
        private static bool WhetherImportAttachments(IList<DisplayNameHolder> _fieldList, CultureInfo _culture)
        {
            foreach (var item in _fieldList)
            {
                var dic = item as ImportSpecialFieldNameHolder;
                if (dic != null)
                {
                    if (dic.Type == ImportSpecialFieldItemType.AttachedFile)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// Resolves a name cell to a project user. The project's users are loaded once per
        /// workspace and cached in UserList. Matching tries full name, then SurnameFirstName, then
        /// email, each ignoring case, and moves on only when the previous step found nobody.
        /// Exactly one match returns that user; several are reported as ambiguous; no match or a
        /// blank name returns null without a report.
        /// </summary>
        private static User GetUserByUserName(string _userName, ImportWorkspace _workspace, int _row, int _col, string _workSheetName, ObjectType objectType, string propertyName, string _importKeyColValue)
        {
            if (string.IsNullOrWhiteSpace(_userName))
            {
                return null;
            }

            ISession session = NHibernateHelper.GetCurrentSession();
            var foundUsersByFullName = new List<User>();
            var userList = _workspace.UserList;
            if (userList == null)
            {
                // Loaded only on the first lookup of a run; later calls reuse the cached list.
                userList = UserDataManager.GetProjectUsers(_workspace.ImportSettings.ProjectId, true);

                var tempList = new List<User>();
                foreach (var user in userList)
                {
                    // Evicting first makes session.Get load the user anew instead of handing back
                    // the same lazy proxy, so the cache holds loaded User objects.
                    if (user is ILazyLoadProxy)
                    {
                        session.Evict(user);
                        tempList.Add(session.Get<User>(user.Id));
                    }
                    else
                    {
                        tempList.Add(user);
                    }
                }

                userList = tempList;
                _workspace.UserList = userList;
            }

            // An empty project user list resolves no name.
            if (userList.Count > 0)
            {
                foundUsersByFullName = userList.Where(user => _userName.Equals(user.FullName, StringComparison.InvariantCultureIgnoreCase)).ToList();
                if (foundUsersByFullName.Count == 0)
                {
                    // The new user format since 2.2.37 is <surname><firstname>
                    // generated via the User property SurnameFirstName
                    // If older exports are used this will not have an effect.
                    foundUsersByFullName = userList.Where(user => _userName.Equals(user.SurnameFirstName, StringComparison.InvariantCultureIgnoreCase)).ToList();
                }

                if (foundUsersByFullName.Count == 0)
                {
                    // try find user by email address
                    foundUsersByFullName = userList.Where(user => _userName.Equals(user.Email, StringComparison.InvariantCultureIgnoreCase)).ToList();
                }

                // An ambiguous name returns null, so callers fall back as they do for no match:
                // UnknownUser for enclosure editors, null elsewhere, omission in user lists.
                if (foundUsersByFullName.Count > 1)
                {
                    _workspace.ImportReturnObject.ErrorReport.AddNewErrorToReport(ImportErrorType.User_IGNORE_FOUND_MORE_THAN_ONE_WITH_SAME_NAME, _row, _col, _workSheetName, _userName, _workspace.ImportSettings.GetFieldNameForProperty(objectType, propertyName), _importKeyColValue);
                }
                else if (foundUsersByFullName.Count == 1)
                {
                    return foundUsersByFullName[0];
                }
            }

            return null;
        }

        /// <summary>
        /// Saves through the manager for the type and returns the instance the manager gives back.
        /// A result with a non-zero Id not yet listed for its type is added to the import return
        /// object's id list and registered in the shared dictionary under its key. Defects, test
        /// cases and scenarios also get a creation history entry here; requirements get theirs in
        /// ImportRequirements.
        /// </summary>
        private aqua.Dto.aquaBaseObject SaveItem(ObjectType _objectType, aquaBaseObject _object, ImportWorkspace workspace, bool _finishEditMode, Dictionary<string, aquaThinBaseObject> _dictPrepareForImportDependencies, string _objectKeyColValue)
        {
            switch (_objectType)
            {
                case ObjectType.Requirement:
                    // Requirement and scenario saves pass true for finishing edit mode instead of
                    // _finishEditMode.
                    _object = _serverRequirementManager.SaveRequirementReacquire((Requirement)_object, true, workspace.OperationRights.UserId, workspace.OperationRights.SessionId, true);

                    // A zero Id, or an Id already listed, leaves the object out of the list and
                    // the dictionary.
                    if (_object.Id != 0 && !workspace.ImportReturnObject.ImportedRequirementIds.Contains(_object.Id))
                    {
                        workspace.ImportReturnObject.ImportedRequirementIds.Add(_object.Id);
                        AddSavedObjectToGivenDict(_object, _objectKeyColValue, _dictPrepareForImportDependencies, workspace.ImportReturnObject);
                    }
                    return _object;

                case ObjectType.Defect:
                    _object = _serverDefectManager.Save((Defect)_object, _finishEditMode, workspace.OperationRights, true);

                    if (_object.Id != 0 && !workspace.ImportReturnObject.ImportedDefectIds.Contains(_object.Id))
                    {
                        // History records the object as created, using the workspace's visible
                        // fields and custom property names for its type.
                        ServerHistoryManager.CreateHistoryEntryForCreatedBaseObject(workspace.OperationRights.UserId, _object, workspace.GetVisibleFields(_object.ObjectType), workspace.GetCustomPropertyToNameMapping(_object.ObjectType));
                        workspace.ImportReturnObject.ImportedDefectIds.Add(_object.Id);
                        AddSavedObjectToGivenDict(_object, _objectKeyColValue, _dictPrepareForImportDependencies, workspace.ImportReturnObject);
                    }
                    return _object;

                case ObjectType.TestCase:
                    _object = _serverTestCaseManager.Save((TestCase)_object, _finishEditMode, workspace.OperationRights, true, true);

                    if (_object.Id != 0 && !workspace.ImportReturnObject.ImportedTestCaseIds.Contains(_object.Id))
                    {
                        ServerHistoryManager.CreateHistoryEntryForCreatedBaseObject(workspace.OperationRights.UserId, _object, workspace.GetVisibleFields(_object.ObjectType), workspace.GetCustomPropertyToNameMapping(_object.ObjectType));
                        workspace.ImportReturnObject.ImportedTestCaseIds.Add(_object.Id);
                        AddSavedObjectToGivenDict(_object, _objectKeyColValue, _dictPrepareForImportDependencies, workspace.ImportReturnObject);
                    }

                    return _object;

                case ObjectType.TestScenario:
                    _object = _serverTestScenarioManager.SaveTestScenario((TestScenario)_object, true, workspace.OperationRights, true, true);

                    if (_object.Id != 0 && !workspace.ImportReturnObject.ImportTestScenarioIds.Contains(_object.Id))
                    {
                        ServerHistoryManager.CreateHistoryEntryForCreatedBaseObject(workspace.OperationRights.UserId, _object, workspace.GetVisibleFields(_object.ObjectType), workspace.GetCustomPropertyToNameMapping(_object.ObjectType));
                        workspace.ImportReturnObject.ImportTestScenarioIds.Add(_object.Id);
                        AddSavedObjectToGivenDict(_object, _objectKeyColValue, _dictPrepareForImportDependencies, workspace.ImportReturnObject);
                    }

                    return _object;


                default:
                    return null;
            }
        }

        /// <summary>
        /// Adds the given SavedObject to the given DictionaryWithKeyColValueAndSavedObject
        /// </summary>
        /// <param name="_object">SavedObject</param>
        /// <param name="_objectKeyColValue">object key column value/import key column value</param>
        /// <param name="_dictPrepareForImportDependencies">Dictionary, where the Key is the ObjectKeyColValue and the Value the SavedObject</param>
        private static void AddSavedObjectToGivenDict(aquaBaseObject _object, string _objectKeyColValue, Dictionary<string, aquaThinBaseObject> _dictPrepareForImportDependencies, ImportReturnObject _importReturnObject)
        {
            if (_objectKeyColValue != null)
            {
                if (!_dictPrepareForImportDependencies.ContainsKey(_objectKeyColValue))
                {
                    _dictPrepareForImportDependencies.Add(_objectKeyColValue, _object);
                }
                else
                {
                    _importReturnObject.ErrorReport.AddNewErrorToReport(ImportErrorType.UserErrorMassage, 0, 0, null, _objectKeyColValue);
                }
            }
        }

        /// <summary>
        /// Creates the dependencies for all objects defined in _dictPrepareForImportDependencies
        /// </summary>
        public void CreateDependenciesForAllObjectType(Dictionary<string, aquaThinBaseObject> _dictPrepareForImportDependencies, ImportWorkspace _workspace)
        {
            // Spans all items, so a relation is stored once per pair across the whole import,
            // whichever side listed it.
            var uniqueRelationSet = new HashSet<Dependency>();
            string[] entries = null;
            foreach (var item in _dictPrepareForImportDependencies)
            {
                // The dependency cell is searched on the requirement sheet, then the defect, test
                // case and scenario sheets. The first lookup that returns entries is used, split
                // on semicolons.
                entries = ImportHelper.GetSpecialFieldEntriesFromWorkSheet(_workspace.ImportSettings.RequirementWorkSheet, _workspace.ImportSettings.ImportFieldsRequirement, item, _workspace.ImportSettings.RequirementImportKey, _workspace.ImportSettings.StartRowNumber, _workspace.ImportReturnObject.ErrorReport.CultureInfo, ImportSpecialFieldItemType.DependencyTo, ';');
                if (entries == null)
                {
                    entries = ImportHelper.GetSpecialFieldEntriesFromWorkSheet(_workspace.ImportSettings.DefectWorkSheet, _workspace.ImportSettings.ImportFieldsDefect, item, _workspace.ImportSettings.DefectImportKey, _workspace.ImportSettings.StartRowNumber, _workspace.ImportReturnObject.ErrorReport.CultureInfo, ImportSpecialFieldItemType.DependencyTo, ';');
                }

                if (entries == null)
                {
                    entries = ImportHelper.GetSpecialFieldEntriesFromWorkSheet(_workspace.ImportSettings.TestCaseWorkSheet, _workspace.ImportSettings.ImportFieldsTestCase, item, _workspace.ImportSettings.TestCaseImportKey, _workspace.ImportSettings.StartRowNumber, _workspace.ImportReturnObject.ErrorReport.CultureInfo, ImportSpecialFieldItemType.DependencyTo, ';');
                }

                if (entries == null)
                {
                    entries = ImportHelper.GetSpecialFieldEntriesFromWorkSheet(_workspace.ImportSettings.TestScenarioWorkSheet, _workspace.ImportSettings.ImportFieldsTestScenario, item, _workspace.ImportSettings.TestScenarioImportKey, _workspace.ImportSettings.StartRowNumber, _workspace.ImportReturnObject.ErrorReport.CultureInfo, ImportSpecialFieldItemType.DependencyTo, ';');
                }

                if (entries != null)
                {
                    // All dependencies of an item share the current session, which is also used
                    // for coverage below.
                    ISession session = _nHibernateHelper.GetCurrentSession();
                    DependencyHelper dependencyHelper;
                    foreach (var dep in entries)
                    {
                        // Entries are resolved by key or by formatted id; unresolved entries and
                        // links to the item itself are ignored without a report.
                        aquaThinBaseObject depValue = GetAquaThinBaseObjectFromImportDict(_dictPrepareForImportDependencies, dep);

                        if (depValue != null && depValue.Id != item.Value.Id)
                        {
                            try
                            {
                                // prepare the dependency
                                var dependency = new Dependency();
                                dependency.ItemA = item.Value;
                                dependency.ItemB = depValue;
                                // The listing object is ItemA and the referenced one is ItemB,
                                // with type IsCausedBy; both are flagged as having a dependency.
                                dependency.DependencyType = DependencyType.IsCausedBy;
                                dependency.ItemA.HasDependency = true;
                                dependency.ItemB.HasDependency = true;

                                // save only if no relation between the same two items has been prepared yet
                                if (!uniqueRelationSet.Any(p => p.ItemA.Id == dependency.ItemA.Id && p.ItemB.Id == dependency.ItemB.Id || p.ItemA.Id == dependency.ItemB.Id && p.ItemB.Id == dependency.ItemA.Id))
                                {
                                    // Example: if R1 lists TC1 and TC1 lists R1, only the one
                                    // processed first is saved, since the check ignores direction.
                                    session.SaveOrUpdate(dependency);
                                    uniqueRelationSet.Add(dependency);
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failing dependency is logged, and the remaining entries still
                                // proceed.
                                _Log.Error("Insert dependendy failed!", ex);
                            }
                        }
                    }

                    // Coverage is computed on the same session after this item's SaveOrUpdate
                    // calls.
                    dependencyHelper = new DependencyHelper(session);
                    foreach (var dep in entries)
                    {
                        aquaThinBaseObject depValue = GetAquaThinBaseObjectFromImportDict(_dictPrepareForImportDependencies, dep);
                        if (depValue != null && depValue.Id != item.Value.Id)
                        {
                            // Only referenced requirements are recalculated, not the listing item
                            // itself.
                            if (depValue is Requirement rqf)
                            {
                                try
                                {
                                    rqf.HasTestCoverage = dependencyHelper.CalculateHasTestCoverage(depValue.Id);
                                }
                                catch (Exception ex)
                                {
                                    // A failed coverage calculation is logged and leaves
                                    // HasTestCoverage as it was.
                                    _Log.Error("Insert requirement coverage failed!", ex);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves a dependency entry: first as a raw import key, then by parsing it as a
        /// formatted id and looking up its id part. The id lookup is accepted only when the stored
        /// object has the parsed type. Returns null when neither works.
        /// </summary>
        private static aquaThinBaseObject GetAquaThinBaseObjectFromImportDict(Dictionary<string, aquaThinBaseObject> _dictPrepareForImportDependencies, string dep)
        {
            aquaThinBaseObject depthBaseObject;
            if (!_dictPrepareForImportDependencies.TryGetValue(dep, out depthBaseObject))
            {
                var objectId = ImportHelper.GetIdStringFromFormattedId(dep, out ObjectType objectTypeOnly);

                // A blank id or a parsed type of NoDevOps is not looked up.
                if (!string.IsNullOrWhiteSpace(objectId) && objectTypeOnly != ObjectType.NoDevOps)
                {
                    _dictPrepareForImportDependencies.TryGetValue(objectId, out aquaThinBaseObject thinBaseObject);
                    if (thinBaseObject != null && thinBaseObject.ObjectType == objectTypeOnly)
                    {
                        depthBaseObject = thinBaseObject;
                    }
                }
            }

            return depthBaseObject;
        }

        /// <summary>
        /// Entries with a null name are skipped; the others are applied in column order.
        /// </summary>
        private static void SetPropertyValues(aquaBaseObject _object, IList<KeyValuePair<string, ImportCellValueHolder>> _values, ImportWorkspace _workspace, string _importKeyColValue)
        {
            foreach (var item in _values)
            {
                if (item.Key != null)
                {
                    SetPropertyValue(_object, item, _workspace, _importKeyColValue);
                }
            }
        }

        /// <summary>
        /// Converts one cell into the property named by the key, choosing the conversion by the
        /// property's type and its PropertyAttribute. Values that fail to parse are reported with
        /// their cell position and the localized field name, and they are not set.
        /// </summary>
        private static void SetPropertyValue(aquaBaseObject _object, KeyValuePair<string, ImportCellValueHolder> _value, ImportWorkspace _workspace, string _importKeyColValue)
        {
            var culture = _workspace.ImportReturnObject.ErrorReport.CultureInfo;
            string propertyName = _value.Key;
            ImportCellValueHolder importCellValue = _value.Value;

            decimal decimalValue;
            DateTime dateTimeValue;
            int intValue;

            // Time spans may carry a localized unit suffix. The suffix is stripped and the unit is
            // stored in the matching unit property, and the remaining number text goes on to the
            // type conversion below. Checks run in the order minute, day, year, week, hour, month,
            // so the first matching suffix wins. Example: '2.5', a space and the localized hour
            // name become '2.5' with unit Hour.
            if (propertyName == "ActualTimeSpan" || propertyName == "EstimatedTimeSpan")
            {
                bool invalidFormat = false;
                TimeUnit unit = TimeUnit.Minute;

                string cellValue = importCellValue.Value.ToString().Trim();
                if (cellValue.EndsWith(TypeStringHelper.GetName(TimeUnit.Minute, culture)))
                {
                    unit = TimeUnit.Minute;
                }
                else if (cellValue.EndsWith(TypeStringHelper.GetName(TimeUnit.Day, culture)))
                {
                    unit = TimeUnit.Day;
                }
                else if (cellValue.EndsWith(TypeStringHelper.GetName(TimeUnit.Year, culture)))
                {
                    unit = TimeUnit.Year;
                }
                else if (cellValue.EndsWith(TypeStringHelper.GetName(TimeUnit.Week, culture)))
                {
                    unit = TimeUnit.Week;
                }
                else if (cellValue.EndsWith(TypeStringHelper.GetName(TimeUnit.Hour, culture)))
                {
                    unit = TimeUnit.Hour;
                }
                else if (cellValue.EndsWith(TypeStringHelper.GetName(TimeUnit.Month, culture)))
                {
                    unit = TimeUnit.Month;
                }
                else
                {
                    // Without a known suffix, the trimmed text is passed on and no unit property
                    // is set.
                    invalidFormat = true;
                }

                if (!invalidFormat)
                {
                    // The suffix length comes from the same localized name that matched, so only
                    // the unit text is cut off.
                    cellValue = cellValue.Substring(0, cellValue.Length - TypeStringHelper.GetName(unit, culture).Length).Trim();

                    if (propertyName == "ActualTimeSpan")
                    {
                        _object.ActualTimeSpanTimeUnit = unit;
                    }
                    else
                    {
                        _object.EstimatedTimeSpanTimeUnit = unit;
                    }
                }

                importCellValue.Value = cellValue;
            }

            Type _type = _object.GetPropertyType(propertyName);

            var propertyInfo = _object.GetType().GetProperty(propertyName);
            PropertyAttribute expAttribute = null;
            // If several PropertyAttribute instances are present, the last one returned is used.
            foreach (var attr in propertyInfo.GetCustomAttributes(true))
            {
                if (attr is PropertyAttribute expAttr)
                {
                    expAttribute = expAttr;
                }
            }

            // Multi-select list: CSV names are matched to field values of the project template,
            // and unknown names are dropped silently. If the set has no values at all, a non-blank
            // cell other than '0' is reported. The ids are stored as one formatted multi-value,
            // which is empty when none matched.
            if (expAttribute != null && expAttribute.PropertyType == AquaElementPropertyType.StringViewMultiList)
            {
                string[] multiValuerVlueName = CsvHelper.ParseFromCsv(importCellValue.Value.ToString());
                List<int> fieldValueIds = new List<int>();

                FieldValueSet fieldValueSet = FieldValueHelper.GetFieldValueSetForObjectTypeAndPropertyName(_workspace.ProjectTemplate, _object.ObjectType, propertyName);
                if (fieldValueSet.FieldValues.Count > 0)
                {
                    foreach (var item in multiValuerVlueName)
                    {
                        FieldValue fv = fieldValueSet.GetValueByName(item.Trim());
                        if (fv != null)
                        {
                            fieldValueIds.Add(fv.Id);
                        }
                    }
                }
                else if (importCellValue.Value.ToString().Trim() != string.Empty && importCellValue.Value.ToString().Trim() != "0")
                {
                    _workspace.ImportReturnObject.ErrorReport.AddNewErrorToReport(ImportErrorType.Property_IGNORED_WRONG_TYPE_WRONG_SPELLING, importCellValue.RowNumber, importCellValue.ColumnNumber, importCellValue.WorkSheetName, importCellValue.Value.ToString(), _workspace.ImportSettings.GetFieldNameForProperty(_object.ObjectType, propertyName), _importKeyColValue);
                }
                string mvValueIds = fieldValueIds.FormatMultiValues();
                _object.SetRawPropertyValue(new KeyValuePair<string, object>(propertyName, mvValueIds), _workspace.ProjectTemplate);
                return;
            }
            else if (expAttribute != null && expAttribute.PropertyType == AquaElementPropertyType.UserMultiList)
            {
                // User lists resolve each CSV name separately; unresolved or ambiguous names are
                // left out of the stored ids.
                string[] multiValuerVlueName = CsvHelper.ParseFromCsv(importCellValue.Value.ToString());
                List<int> fieldValueIds = new List<int>();
                foreach (var item in multiValuerVlueName)
                {
                    var user = GetUserByUserName(item.Trim(), _workspace, importCellValue.RowNumber, importCellValue.ColumnNumber, importCellValue.WorkSheetName, _object.ObjectType, propertyName, _importKeyColValue);
                    if (user != null)
                    {
                        fieldValueIds.Add(user.Id);
                    }
                }
                string mvValueIds = fieldValueIds.FormatMultiValues();
                _object.SetRawPropertyValue(new KeyValuePair<string, object>(propertyName, mvValueIds), _workspace.ProjectTemplate);
                return;
            }
            else if (_type == typeof(string))
            {
                var value = importCellValue.Value.ToString();

                // Description prefers rich text from the archive, stored under the object key and
                // the localized field name, with images moved into the object's screenshots.
                // Otherwise RTF text is kept and other text is sanitized as HTML.
                // PlainTextDescription is filled from the trimmed result.
                if (propertyName == "Description")
                {
                    var richText = ImportExportExtensions.ReadRtfFromZip(_workspace.ArchivesByFormattedId, _object.ObjectType, _importKeyColValue, _workspace.ImportSettings.GetFieldNameForProperty(_object.ObjectType, propertyName));
                    if (richText != null)
                    {
                        value = RtfScreenShotsHelper.ProcessImagesInRichText(richText, _object.ScreenShots, null);
                    }
                    else if (!StringUtils.IsTextRtf(value.Trim()))
                    {
                        value = ServiceLocator.ServiceProvider.GetRequiredService<Utils.TextExtraction.IHtmlParserService>().SanitizeHtml(value);
                    }
                    _object.SetRawPropertyValue(new KeyValuePair<string, object>(propertyName, value), _workspace.ProjectTemplate);
                    _object.SetRawPropertyValue(new KeyValuePair<string, object>("PlainTextDescription", ServiceLocator.ServiceProvider.GetRequiredService<IRtfHelper>().ExtractPlainText(value.Trim())), _workspace.ProjectTemplate);
                }
                else if (propertyName.Trim().StartsWith("CustomText"))
                {
                    var richText = ImportExportExtensions.ReadRtfFromZip(_workspace.ArchivesByFormattedId, _object.ObjectType, _importKeyColValue, _workspace.ImportSettings.GetFieldNameForProperty(_object.ObjectType, propertyName));
                    if (richText != null)
                    {
                        value = RtfScreenShotsHelper.ProcessImagesInRichText(richText, _object.ScreenShots, null);
                    }
                    else if (!StringUtils.IsTextRtf(value.Trim()))
                    {
                        value = ServiceLocator.ServiceProvider.GetRequiredService<Utils.TextExtraction.IHtmlParserService>().SanitizeHtml(value);
                    }
                    _object.SetRawPropertyValue(new KeyValuePair<string, object>(propertyName, value), _workspace.ProjectTemplate);
                    _object.SetRawPropertyValue(new KeyValuePair<string, object>(propertyName.Replace("Text", "PlainText"), ServiceLocator.ServiceProvider.GetRequiredService<IRtfHelper>().ExtractPlainText(value)), _workspace.ProjectTemplate);
                }

                else
                {
                    // Other strings lose control characters and repeated spaces before being
                    // stored.
                    var sValue = SanitizeString(value);
                    _object.SetRawPropertyValue(new KeyValuePair<string, object>(propertyName, sValue), _workspace.ProjectTemplate);
                }
            }
            else if (_type == typeof(decimal))
            {
                // Parsed with the report culture; NumberStyles.Number allows a sign, thousands
                // separators and a decimal point.
                if (decimal.TryParse(importCellValue.Value.ToString(), System.Globalization.NumberStyles.Number, culture.NumberFormat, out decimalValue))
                {
                    _object.SetRawPropertyValue(new KeyValuePair<string, object>(propertyName, decimalValue), _workspace.ProjectTemplate);
                }
                else
                {
                    _workspace.ImportReturnObject.ErrorReport.AddNewErrorToReport(ImportErrorType.Property_IGNORED_WRONG_TYPE, importCellValue.RowNumber, importCellValue.ColumnNumber, importCellValue.WorkSheetName, importCellValue.Value.ToString(), _workspace.ImportSettings.GetFieldNameForProperty(_object.ObjectType, propertyName), _importKeyColValue);
                }
            }
            else if (_type == typeof(DateTime?))
            {
                // Culture-formatted dates are tried first, then spreadsheet serial numbers, as for
                // enclosure dates.
                if (DateTime.TryParse(importCellValue.Value.ToString(), culture.DateTimeFormat, DateTimeStyles.None, out dateTimeValue) == true)
                {
                    _object.SetRawPropertyValue(new KeyValuePair<string, object>(propertyName, dateTimeValue), _workspace.ProjectTemplate);
                }
                else
                {
                    if (Double.TryParse(importCellValue.Value.ToString(), out double dateOADate))
                    {
                        if (FlexCel.Core.FlxDateTime.TryFromOADate(dateOADate, false, out DateTime resultDate))
                        {
                            _object.SetRawPropertyValue(new KeyValuePair<string, object>(propertyName, resultDate), _workspace.ProjectTemplate);
                        }
                        else
                        {
                            _workspace.ImportReturnObject.ErrorReport.AddNewErrorToReport(ImportErrorType.Property_IGNORED_WRONG_TYPE_DATE, importCellValue.RowNumber, importCellValue.ColumnNumber, importCellValue.WorkSheetName, importCellValue.Value.ToString(), _workspace.ImportSettings.GetFieldNameForProperty(_object.ObjectType, propertyName), _importKeyColValue);
                        }
                    }
                    else
                    {
                        _workspace.ImportReturnObject.ErrorReport.AddNewErrorToReport(ImportErrorType.Property_IGNORED_WRONG_TYPE_DATE, importCellValue.RowNumber, importCellValue.ColumnNumber, importCellValue.WorkSheetName, importCellValue.Value.ToString(), _workspace.ImportSettings.GetFieldNameForProperty(_object.ObjectType, propertyName), _importKeyColValue);
                    }
                }
            }
            else if (_type == typeof(int))
            {
                // Select fields store the id of the field value whose name equals the cell text.
                // An unknown name, or a set without values, leaves the property unset without a
                // report.
                if (_object.IsFieldValueSetProperty(propertyName))
                {
                    FieldValueSet fieldValueSet = FieldValueHelper.GetFieldValueSetForObjectTypeAndPropertyName(_workspace.ProjectTemplate, _object.ObjectType, propertyName);
                    if (fieldValueSet.FieldValues.Count > 0)
                    {
                        FieldValue fv = fieldValueSet.GetValueByName(importCellValue.Value.ToString());
                        if (fv != null)
                        {
                            _object.SetRawPropertyValue(new KeyValuePair<string, object>(propertyName, fv.Id), _workspace.ProjectTemplate);
                        }
                    }
                }
                else
                {
                    // NumberStyles.Any also accepts the culture's group separators and currency
                    // symbol; with en-US, '1,000' parses as 1000.
                    if (int.TryParse(importCellValue.Value.ToString(), System.Globalization.NumberStyles.Any, culture.NumberFormat, out intValue))
                    {
                        _object.SetRawPropertyValue(new KeyValuePair<string, object>(propertyName, intValue), _workspace.ProjectTemplate);
                    }
                    else
                    {
                        _workspace.ImportReturnObject.ErrorReport.AddNewErrorToReport(ImportErrorType.Property_IGNORED_WRONG_TYPE, importCellValue.RowNumber, importCellValue.ColumnNumber, importCellValue.WorkSheetName, importCellValue.Value.ToString(), _workspace.ImportSettings.GetFieldNameForProperty(_object.ObjectType, propertyName), _importKeyColValue);
                    }
                }
            }
            else if (_type == typeof(User))
            {
                // Unlike other types, an unmatched or ambiguous name is stored as null, clearing
                // any value set before.
                var userByName = GetUserByUserName(importCellValue.Value.ToString().Trim(), _workspace, importCellValue.RowNumber, importCellValue.ColumnNumber, importCellValue.WorkSheetName, _object.ObjectType, propertyName, _importKeyColValue);

                _object.SetRawPropertyValue(new KeyValuePair<string, object>(propertyName, userByName), _workspace.ProjectTemplate);
            }
            else
            {
                // Properties of any other type are not imported; they are reported instead.
                _workspace.ImportReturnObject.ErrorReport.AddNewErrorToReport(ImportErrorType.Property_IGNORED_UNKNOWN_TYPE, importCellValue.RowNumber, importCellValue.ColumnNumber, importCellValue.WorkSheetName, importCellValue.Value.ToString(), _workspace.ImportSettings.GetFieldNameForProperty(_object.ObjectType, propertyName), _importKeyColValue);
            }
        }
        /// <summary>
        /// Each invalid character becomes a space, then runs of two or more spaces collapse to one
        /// and the ends are trimmed. Example: 'Login\r\n  page ' becomes 'Login page'.
        /// </summary>
        private static string SanitizeString(string value)
        {
            // Removes control characters from string
            // https://codereview.stackexchange.com/questions/241944/remove-control-characters-from-string
            return Regex.Replace(string.Join("", value.Select(c => IsCharValid(c) ? c : ' ')), " {2,}", " ").Trim();
        }

        /// <summary>
        /// Rejects characters of the Control, LineSeparator and ParagraphSeparator Unicode
        /// categories, and the tab; everything else, including ordinary spaces, is kept.
        /// </summary>
        private static bool IsCharValid(char character)
        {
            UnicodeCategory cat = char.GetUnicodeCategory(character);
            if (cat == UnicodeCategory.Control || cat == UnicodeCategory.LineSeparator || cat == UnicodeCategory.ParagraphSeparator)
            {
                return false;
            }

            if (character == (char)0x9) // Horizontal Tab \t
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// One logger shared by all instances, used for missing-key notices and failed dependency
        /// or coverage work.
        /// </summary>
        private static ILog _Log = LogManager.GetLogger(typeof(ServerImportManager));
    }
}
