/*
 * Imports requirements, defects, test cases and test scenarios from worksheet rows described by
 * ImportSettings, and collects problems in the error report of the ImportReturnObject.
 * ImportFromFile runs the four sheet importers in a fixed order. Cells are mapped to properties by
 * their column position in each sheet's selected field list. Special columns of a row become test
 * steps, defect enclosures or test job entries of the object that shares the row's id-column
 * value. Each saved object is recorded in one dictionary keyed by its import-key cell text and
 * shared by all object types; once every sheet is saved, that dictionary drives dependencies, test
 * jobs and the requirement hierarchy.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.Linq;
using System.Reflection;

using log4net;

using aqua.Dto.Import;
using aqua.Dto;
using aqua.Dto.Reports;
using aqua.Utils;
using aqua.BusinessLogic.Reports;
using aqua.Dto.Utils;
using aqua.Dto.Requirements;
using aqua.BusinessLogic.ServerSide.Objects;
using aqua.DataAccess;
using aqua.Dto.TestScenarios;
using aqua.Dto.TestCases;
using aqua.Dto.RightsManagement;
using aqua.Dto.Customization;
using aqua.Dto.Attachments;
using aqua.Dto.Export;
using aqua.Dto.User;
using aqua.Dto.Reporting;
using NHibernate;
using FlexCel.Core;
using aqua.LazyLoadSupport;
using System.IO;

namespace aqua.BusinessLogic.ServerSide
{
    /// <summary>
    /// Static class with no per-import fields: all working state is passed along as parameters from
    /// ImportFromFile, and the logger is its only field.
    /// </summary>
    public class ServerImportManager
    {
        /// <summary>
        /// Returns the same ImportReturnObject it was given, after filling its imported id lists
        /// and error report. Sheets are imported in the order requirements, defects, test cases,
        /// test scenarios. The follow-up steps run only when at least one saved object had a
        /// non-null import key, because they work solely from the key dictionary.
        /// </summary>
        internal static ImportReturnObject ImportFromFile(ImportSettings _settings, UserRightsInProject _operationRights, ImportReturnObject _importReturnObject)
        {
            // Maps import-key cell text to the saved object for all four object types in one
            // dictionary; a key seen twice, even on different sheets, keeps only its first object
            // (see AddSavedObjectToGivenDict).
            Dictionary<string, aquaThinBaseObject> _prepareDepsDic = new Dictionary<string, aquaThinBaseObject>();
            // Test job rows from the scenario sheet, grouped by the trimmed id-column text of
            // their row. CreateTestJobs later looks these groups up by the scenario's import-key
            // text, so a scenario receives jobs only when both texts are equal.
            Dictionary<string, List<TestJobHolder>> _importTestJobDictionary = new Dictionary<string, List<TestJobHolder>>();

            //import and save requirements
            ImportRequirements(_settings, _operationRights, _importReturnObject, _prepareDepsDic);

            //import and save defects
            ImportDefects(_settings, _operationRights, _importReturnObject, _prepareDepsDic);

            //import and save testcases
            ImportTestCase(_settings, _operationRights, _importReturnObject, _prepareDepsDic);

            //import and save test scenario
            ImportTestScenario(_settings, _operationRights, _importReturnObject, _prepareDepsDic, _importTestJobDictionary);

            // Skipped when nothing was recorded, for example when no sheet had a non-blank import
            // key cell or every save returned Id 0.
            if (_prepareDepsDic.Count > 0)
            {
                //create dependencies, test jobs and requirement hierarchy
                CreateDependenciesForAllObjectType(_prepareDepsDic, _settings, _importReturnObject);
                // Runs after every test case has been saved, because it resolves each job's test
                // case reference against the key dictionary.
                CreateTestJobs(_prepareDepsDic, _importTestJobDictionary, _operationRights, _importReturnObject, _settings);
                // Runs last, so every requirement from the sheet is already saved and present in
                // the dictionary when parents are looked up by key.
                CreateHierarchy(_prepareDepsDic, _operationRights, _importReturnObject, _settings);
            }

            return _importReturnObject;
        }

        /// <summary>
        /// Imports the test case sheet in one of two modes. It works row by row or, when test step
        /// columns are found and selected, it groups rows with the same id-column value into one
        /// test case with its steps. Permission is checked once for the whole sheet against the
        /// target project folder.
        /// </summary>
        private static void ImportTestCase(ImportSettings _settings, UserRightsInProject _operationRights, ImportReturnObject _importReturnObject, Dictionary<string, aquaThinBaseObject> _dictPrepareForImportDependencies)
        {
            // The sheet must hold more entries than StartRowNumber, so there is data past the
            // start row; otherwise the only error this method can report is the one for an empty
            // field list below.
            if (_settings.ImportTestCase && _settings.TestCaseWorkSheet != null && !IsEmptyFieldList(_settings.ImportFieldsTestCase) && _settings.TestCaseWorkSheet.WorkSheetValues.Count > _settings.StartRowNumber)
            {
                // Without create rights nothing on this sheet is imported. A single error with no
                // row or column is reported unless IgnoreIncorrectRow suppresses it.
                if (_operationRights.AllowCreateItem(ObjectType.TestCase, _settings.ProjectFolderId) == PermissionCheckResult.Allowed)
                {
                    // Id column index: taken from a selected field named Id if there is one,
                    // otherwise found by its localized header text in the row at StartRowNumber;
                    // null when neither exists.
                    int? idColPosition = GetIdColPosition(_settings.TestCaseWorkSheet.WorkSheetValues[_settings.StartRowNumber], _settings.ImportFieldsTestCase, _importReturnObject.ErrorReport.CultureInfo);
                    // True only when fields of the test step group are among the selected fields;
                    // together with the position map it chooses between the two import modes
                    // below.
                    bool importSpecialfields = WhetherImportSpecialFieldsForGivenObjectType(_settings, _importReturnObject.ErrorReport.CultureInfo, ObjectType.TestCase);
                    // Column-index-to-step-part map, or null when no step column exists.
                    // importSpecialfields decides whether the map comes from the selected fields
                    // or from the header texts.
                    Dictionary<int, ImportSpecialFieldItemType> testStepItemPositions = GetImportSpecialItemPositions(_settings.TestCaseWorkSheet.WorkSheetValues[_settings.StartRowNumber], _settings.ImportFieldsTestCase, _importReturnObject.ErrorReport.CultureInfo, SpecialFieldType.TestStepItem, importSpecialfields);
                    // Passed down only so that each imported row logs a notice when the import key
                    // column is not among the selected fields.
                    bool keyFieldSelected = ImportHelper.CheckWhetherImportKeyColumnExist(true, _settings.ImportFieldsTestCase, _settings.TestCaseWorkSheet, _settings.TestCaseImportKey);

                    // Start index of the loops below. With a header row the loop begins at
                    // StartRowNumber and reads row StartRowNumber + 1, so StartRowNumber 1 reads
                    // data from row 2. Without a header it begins one lower, and row 1 is data.
                    int dataStartPos = _settings.UseFirstLineAsHeader ? _settings.StartRowNumber : _settings.StartRowNumber - 1;

                    // Row-by-row mode. If step columns were detected from the header but not
                    // selected as fields, rows that fill only those columns are still recognised
                    // as step rows and skipped rather than imported.
                    if (testStepItemPositions == null || !importSpecialfields)
                    {
                        //work sheet data starts from 1 but list (ValueList) data starts from 0 
                        int rowNumber = 0;
                        for (int i = dataStartPos; i < _settings.TestCaseWorkSheet.WorkSheetValues.Count; i++)
                        {
                            //i = rownumber of worksheet -1 - ignore first row which have field names
                            rowNumber = i + 1;

                            // A row counts as empty only when every cell's text is exactly empty;
                            // a cell holding spaces makes it non-empty.
                            bool isEmptyRow = CheckWhetherEmptyRow(_settings.TestCaseWorkSheet.WorkSheetValues[rowNumber]);
                            // Always false when the position map is null, so in that case each
                            // non-empty row becomes a test case.
                            bool isWorkSheetSpecialItemRow = CheckWhetherWorkSheetSpecialItemRow(_settings.TestCaseWorkSheet.WorkSheetValues[rowNumber], testStepItemPositions, idColPosition);

                            if (!isEmptyRow && !isWorkSheetSpecialItemRow)
                            {
                                ImportObjectWithoutSpecialItem(_settings, rowNumber, _operationRights, _importReturnObject, ObjectType.TestCase, keyFieldSelected, _dictPrepareForImportDependencies);
                            }
                        }
                    }
                    else if (testStepItemPositions != null && importSpecialfields)
                    {
                        //work sheet data starts from 1 but list (ValueList) data starts from 0 
                        Dictionary<string, List<SpecialImportRowItem>> dataToImport = PrepareForImportObjectWithSpecialItems(_settings.TestCaseWorkSheet, dataStartPos, testStepItemPositions, idColPosition, _importReturnObject.ErrorReport, SpecialFieldType.TestStepItem, _settings.UseFirstLineAsHeader);

                        // The dictionary is empty when the sheet has no id column; an error has
                        // then already been reported, and no test case is created.
                        if (dataToImport.Count > 0)
                        {
                            // One test case is built per distinct id value, including blank ids,
                            // whose rows are all grouped under the empty string.
                            foreach (KeyValuePair<string, List<SpecialImportRowItem>> item in dataToImport)
                            {
                                //create test case with test steps and save
                                ImportTestCaseWithTestStep(_settings, item, _importReturnObject, testStepItemPositions, idColPosition, _operationRights, keyFieldSelected, _dictPrepareForImportDependencies);
                            }
                        }
                    }
                }
                else
                {
                    if (!_settings.IgnoreIncorrectRow)
                    {
                        _importReturnObject.ErrorReport.AddNewErrorToReport(ImportErrorType.UserHasNoRightToImport, 0, 0, null, UtilStrings.ResourceManager.GetString("GlobalTestCase", _importReturnObject.ErrorReport.CultureInfo), null, null);
                    }
                }
            }
            else
            {
                // Only an import request with no mapped column is reported here; an absent
                // worksheet or a sheet too short for StartRowNumber is passed over silently.
                if (_settings.ImportTestCase && IsEmptyFieldList(_settings.ImportFieldsTestCase) && !_settings.IgnoreIncorrectRow)
                {
                    _importReturnObject.ErrorReport.AddNewErrorToReport(ImportErrorType.NoTestCaseSelected, 0, 0, null, null, null, null);
                }
            }
        }

        /// <summary>
        /// Builds one test case from all rows that share an id value, in sheet order. Rows with
        /// only step cells add a step. Any other row sets the test case's ordinary fields through
        /// CreateItem and also contributes a step from its own step cells. When several ordinary
        /// rows share the id, later ones overwrite fields, and the last one's key text is used for
        /// saving.
        /// </summary>
        private static void ImportTestCaseWithTestStep(ImportSettings _settings, KeyValuePair<string, List<SpecialImportRowItem>> _item, ImportReturnObject _importReturnObject, Dictionary<int, ImportSpecialFieldItemType> testStepItemPositions, int? idColPosition, UserRightsInProject _operationRights, bool _keyFieldSelected, Dictionary<string, aquaThinBaseObject> _dictPrepareForImportDependencies)
        {

            // Errors added after this count belong to this test case; HandleErrorListAndSaveItem
            // compares against it to decide whether to save or drop the test case.
            int oldErrorCount = _importReturnObject.ErrorReport.ErrorList.Count;
            string importKeyColValue = null;

            TestCase testCase = new TestCase();
            testCase.ProjectId = _settings.ProjectId;
            testCase.ProjectFolderId = _settings.ProjectFolderId;

            foreach (SpecialImportRowItem item in _item.Value)
            {
                // A row holding only step cells and the id adds a step. Any other row in the group
                // is treated as carrying the test case's own fields.
                bool isSpecilalRow = CheckWhetherWorkSheetSpecialItemRow(item.RowData, testStepItemPositions, idColPosition);

                if (isSpecilalRow)
                {
                    string colValue = ImportHelper.GetImportKeyColValue(_settings.TestCaseImportKey, _settings.ImportFieldsTestCase, item.RowData);
                    // The key cell of a step row is read only to label errors for that step; it
                    // does not change the key the test case is saved under.
                    AddTestStepRowToGivenTestCase(testCase, item.RowData, testStepItemPositions, item.RowNumber, _importReturnObject.ErrorReport, _settings.TestCaseWorkSheet.Name, colValue);
                }
                else
                {
                    // CreateItem runs before the step is added, so the key text it returns is
                    // available to label errors for that step.
                    importKeyColValue = CreateItem(item.RowData, testCase, ObjectType.TestCase, _settings, _importReturnObject.ErrorReport, item.RowNumber);
                    AddTestStepRowToGivenTestCase(testCase, item.RowData, testStepItemPositions, item.RowNumber, _importReturnObject.ErrorReport, _settings.TestCaseWorkSheet.Name, importKeyColValue);
                }
            }

            // Saved once, after all rows of the group are processed, so an error on any single row
            // decides the fate of the whole test case.
            HandleErrorListAndSaveItem(_importReturnObject, _settings, oldErrorCount, ObjectType.TestCase, testCase, _operationRights, _dictPrepareForImportDependencies, importKeyColValue);
        }

        /// <summary>
        /// Reads each mapped step column of one row into a new TestStep and appends it to the test
        /// case, creating the step list on first use. Columns not in the position map are ignored.
        /// A step whose name, type, description and expected result are all empty is discarded.
        /// </summary>
        private static void AddTestStepRowToGivenTestCase(TestCase _tc, List<Object> _list, Dictionary<int, ImportSpecialFieldItemType> _testStepItemPositions, int _row, ImportErrorReport _errorReport, string _workSheetName, string _importKeyColValue)
        {
            TestStep ts = new TestStep();

            foreach (KeyValuePair<int, ImportSpecialFieldItemType> item in _testStepItemPositions)
            {
                switch (item.Value)
                {
                    case ImportSpecialFieldItemType.TestStepName:
                        ts.Name = _list[item.Key].ToString();
                        break;
                    case ImportSpecialFieldItemType.TestSTepType:

                        // Type text is matched against the localized Step and Condition names with
                        // all spaces removed on both sides, so spacing differences do not matter
                        // but letter case does.
                        if ((_list[item.Key]).ToString().Replace(" ", "") == UtilStrings.ResourceManager.GetString("TestStepType_Step", _errorReport.CultureInfo).Replace(" ", ""))
                        {
                            ts.StepType = StepType.Step;

                        }
                        else if ((_list[item.Key]).ToString().Replace(" ", "") == UtilStrings.ResourceManager.GetString("TestStepType_Condition", _errorReport.CultureInfo).Replace(" ", ""))
                        {
                            ts.StepType = StepType.Condition;
                        }
                        else if (_list[item.Key].ToString() != "")
                        {
                            // Non-empty text that matches neither name is reported with the list
                            // index of the cell as its column and leaves StepType at its default;
                            // an empty cell is accepted silently.
                            _errorReport.AddNewErrorToReport(ImportErrorType.IncorrectStringValue, _row, item.Key, _workSheetName, (_list[item.Key]).ToString(), "StepType", _importKeyColValue);
                        }

                        break;

                    case ImportSpecialFieldItemType.TestStepExpetedResult:

                        // Text starting with the RTF header is kept as rich text and decoded for
                        // the plain copy. Any other text is treated as plain and RTF-encoded, so
                        // both fields are filled from the one cell.
                        if (_list[item.Key].ToString().StartsWith("{\\rtf"))
                        {
                            ts.ExpectedResults = _list[item.Key].ToString();
                            ts.ExpectedResultsPlainText = RtfHelper.RtfDecode(_list[item.Key].ToString());
                        }
                        else
                        {
                            ts.ExpectedResults = RtfHelper.RtfEncode(_list[item.Key].ToString(), true);
                            ts.ExpectedResultsPlainText = _list[item.Key].ToString();
                        }

                        break;
                    case ImportSpecialFieldItemType.TestStepDescription:
                        if (_list[item.Key].ToString().StartsWith("{\\rtf"))
                        {
                            ts.Description = _list[item.Key].ToString();
                            ts.DescriptionPlainText = RtfHelper.RtfDecode(_list[item.Key].ToString());
                        }
                        else
                        {
                            ts.Description = RtfHelper.RtfEncode(_list[item.Key].ToString(), true);
                            ts.DescriptionPlainText = _list[item.Key].ToString();
                        }
                        break;
                }
            }

            // The empty-step test compares with the empty string, so a step counts as empty only
            // if each of these text fields was set from an empty cell and its type stayed at the
            // default.
            if (ts.Name == "" && ts.StepType == default(StepType) && ts.DescriptionPlainText == "" && ts.ExpectedResultsPlainText == "")
            {
                return;
            }

            if (_tc.TestSteps == null)
            {
                _tc.TestSteps = new List<TestStep>();
            }

            _tc.TestSteps.Add(ts);
        }

        /// <summary>
        /// Imports each non-empty requirement row as its own requirement. This sheet has no grouped
        /// special-row mode; its hierarchy and dependency cells are read later by key. Rights,
        /// start row and error handling follow the same rules as the test case import.
        /// </summary>
        private static void ImportRequirements(ImportSettings _settings, UserRightsInProject _operationRights, ImportReturnObject _importReturnObject, Dictionary<string, aquaThinBaseObject> _dictPrepareForImportDependencies)
        {
            if (_settings.ImportRequirement && _settings.RequirementWorkSheet != null && !IsEmptyFieldList(_settings.ImportFieldsRequirement) && _settings.RequirementWorkSheet.WorkSheetValues.Count > _settings.StartRowNumber)
            {
                if (_operationRights.AllowCreateItem(ObjectType.Requirement, _settings.ProjectFolderId) == PermissionCheckResult.Allowed)
                {
                    bool keyFieldSelected = ImportHelper.CheckWhetherImportKeyColumnExist(true, _settings.ImportFieldsRequirement, _settings.RequirementWorkSheet, _settings.RequirementImportKey);
                    //work sheet data starts from 1 but list (ValueList) data starts from 0 
                    int rowNumber = 0;

                    int dataStartPos = _settings.UseFirstLineAsHeader ? _settings.StartRowNumber : _settings.StartRowNumber - 1;

                    for (int i = dataStartPos; i < _settings.RequirementWorkSheet.WorkSheetValues.Count; i++)
                    {

                        //i = rownumber of worksheet -1 - ignore first row which have field names
                        rowNumber = i + 1;

                        // Requirement rows are not checked for special-item rows, so every
                        // non-empty row is imported.
                        bool isEmptyRow = CheckWhetherEmptyRow(_settings.RequirementWorkSheet.WorkSheetValues[rowNumber]);

                        //create and save requirement
                        if (!isEmptyRow)
                        {
                            ImportObjectWithoutSpecialItem(_settings, rowNumber, _operationRights, _importReturnObject, ObjectType.Requirement, keyFieldSelected, _dictPrepareForImportDependencies);

                        }

                    }
                }
                else
                {
                    if (!_settings.IgnoreIncorrectRow)
                    {
                        _importReturnObject.ErrorReport.AddNewErrorToReport(ImportErrorType.UserHasNoRightToImport, 0, 0, null, UtilStrings.ResourceManager.GetString("GlobalRequirement", _importReturnObject.ErrorReport.CultureInfo), null, null);
                    }
                }
            }
            else
            {
                if (_settings.ImportRequirement && IsEmptyFieldList(_settings.ImportFieldsRequirement) && !_settings.IgnoreIncorrectRow)
                {
                    _importReturnObject.ErrorReport.AddNewErrorToReport(ImportErrorType.NoRequirementSelected, 0, 0, null, null, null, null);
                }
            }
        }

        /// <summary>
        /// Imports the defect sheet either row by row or, when enclosure columns are found and
        /// selected, grouped by id value. In grouped mode, rows with only enclosure cells add
        /// enclosures to the defect of the same id.
        /// </summary>
        private static void ImportDefects(ImportSettings _settings, UserRightsInProject _operationRights, ImportReturnObject _importReturnObject, Dictionary<string, aquaThinBaseObject> _dictPrepareForImportDependencies)
        {
            if (_settings.ImportDefect && _settings.DefectWorkSheet != null && !IsEmptyFieldList(_settings.ImportFieldsDefect) && _settings.DefectWorkSheet.WorkSheetValues.Count > _settings.StartRowNumber)
            {
                if (_operationRights.AllowCreateItem(ObjectType.Defect, _settings.ProjectFolderId) == PermissionCheckResult.Allowed)
                {

                    int? idColPosition = GetIdColPosition(_settings.DefectWorkSheet.WorkSheetValues[_settings.StartRowNumber], _settings.ImportFieldsDefect, _importReturnObject.ErrorReport.CultureInfo);
                    bool importSpecialfields = WhetherImportSpecialFieldsForGivenObjectType(_settings, _importReturnObject.ErrorReport.CultureInfo, ObjectType.Defect);
                    // Enclosure column map covering editor, text, type and creation date; null
                    // when none of these columns exists.
                    Dictionary<int, ImportSpecialFieldItemType> enclosureItemPositions = GetImportSpecialItemPositions(_settings.DefectWorkSheet.WorkSheetValues[_settings.StartRowNumber], _settings.ImportFieldsDefect, _importReturnObject.ErrorReport.CultureInfo, SpecialFieldType.Enclosure, importSpecialfields);
                    bool keyFieldSelected = ImportHelper.CheckWhetherImportKeyColumnExist(true, _settings.ImportFieldsDefect, _settings.DefectWorkSheet, _settings.DefectImportKey);

                    int dataStartPos = _settings.UseFirstLineAsHeader ? _settings.StartRowNumber : _settings.StartRowNumber - 1;

                    // Grouped mode needs both the map and selected enclosure fields; if only the
                    // header names enclosure columns, the row-by-row branch runs instead.
                    if (enclosureItemPositions == null || !importSpecialfields)
                    {
                        //work sheet data starts from 1 but list (ValueList) data starts from 0 
                        int rowNumber = 0;
                        for (int i = dataStartPos; i < _settings.DefectWorkSheet.WorkSheetValues.Count; i++)
                        {
                            //i = rownumber of worksheet -1 - ignore first row which have field names
                            rowNumber = i + 1;
                            bool isEmptyRow = CheckWhetherEmptyRow(_settings.DefectWorkSheet.WorkSheetValues[rowNumber]);
                            // Rows that fill only enclosure and id columns are skipped in this
                            // mode, even when enclosure fields were not selected.
                            bool isWorkSheetSpecialItemRow = CheckWhetherWorkSheetSpecialItemRow(_settings.DefectWorkSheet.WorkSheetValues[rowNumber], enclosureItemPositions, idColPosition);

                            //create and save defect
                            if (!isEmptyRow && !isWorkSheetSpecialItemRow)
                            {
                                ImportObjectWithoutSpecialItem(_settings, rowNumber, _operationRights, _importReturnObject, ObjectType.Defect, keyFieldSelected, _dictPrepareForImportDependencies);
                            }
                        }
                    }
                    else if (enclosureItemPositions != null && importSpecialfields)
                    {
                        //work sheet data starts from 1 but list (ValueList) data starts from 0 
                        Dictionary<string, List<SpecialImportRowItem>> dataToImport = PrepareForImportObjectWithSpecialItems(_settings.DefectWorkSheet, dataStartPos, enclosureItemPositions, idColPosition, _importReturnObject.ErrorReport, SpecialFieldType.Enclosure, _settings.UseFirstLineAsHeader);

                        if (dataToImport.Count > 0)
                        {
                            foreach (KeyValuePair<string, List<SpecialImportRowItem>> item in dataToImport)
                            {
                                ImportDefectWithEnclosures(_settings, item, _importReturnObject, enclosureItemPositions, idColPosition, _operationRights, keyFieldSelected, _dictPrepareForImportDependencies);
                            }
                        }
                    }




                }
                else
                {
                    if (!_settings.IgnoreIncorrectRow)
                    {
                        _importReturnObject.ErrorReport.AddNewErrorToReport(ImportErrorType.UserHasNoRightToImport, 0, 0, null, UtilStrings.ResourceManager.GetString("GlobalDefect", _importReturnObject.ErrorReport.CultureInfo), null, null);
                    }
                }
            }
            else
            {
                if (_settings.ImportDefect && IsEmptyFieldList(_settings.ImportFieldsDefect) && !_settings.IgnoreIncorrectRow)
                {
                    _importReturnObject.ErrorReport.AddNewErrorToReport(ImportErrorType.NoDefectSelected, 0, 0, null, null, null, null);
                }
            }
        }

        /// <summary>
        /// Builds one defect from every row with the same id value, in the same way as test cases
        /// and their steps. Enclosure-only rows append an enclosure. Other rows set the defect's
        /// fields and then append the enclosure from their own cells. The defect is saved or
        /// dropped once, based on errors raised by any of its rows.
        /// </summary>
        private static void ImportDefectWithEnclosures(ImportSettings _settings, KeyValuePair<string, List<SpecialImportRowItem>> _items, ImportReturnObject _importReturnObject, Dictionary<int, ImportSpecialFieldItemType> enclosureItemPositions, int? idColPosition, UserRightsInProject _operationRights, bool _keyFieldSelected, Dictionary<string, aquaThinBaseObject> _dictPrepareForImportDependencies)
        {

            int oldErrorCount = _importReturnObject.ErrorReport.ErrorList.Count;
            string importKeyColValue = null;

            Defect defectForSaveEnclosure = new Defect();
            defectForSaveEnclosure.ProjectId = _settings.ProjectId;
            defectForSaveEnclosure.ProjectFolderId = _settings.ProjectFolderId;
            


            foreach (SpecialImportRowItem item in _items.Value)
            {
                bool isSpecilalRow = CheckWhetherWorkSheetSpecialItemRow(item.RowData, enclosureItemPositions, idColPosition);

                if (isSpecilalRow)
                {
                    string colValue = ImportHelper.GetImportKeyColValue(_settings.DefectImportKey, _settings.ImportFieldsDefect, item.RowData);

                    AddEnclosureRowToGivenDefect(defectForSaveEnclosure, item.RowData, enclosureItemPositions, item.RowNumber, _importReturnObject.ErrorReport, _settings.DefectWorkSheet.Name, colValue);
                }
                else
                {
                    // Ordinary fields are set first, so the enclosure appended next sees any
                    // Description already on the defect; AddEnclosureRowToGivenDefect reads the
                    // current Description as enclosure XML.
                    importKeyColValue = CreateItem(item.RowData, defectForSaveEnclosure, ObjectType.Defect, _settings, _importReturnObject.ErrorReport, item.RowNumber);

                    AddEnclosureRowToGivenDefect(defectForSaveEnclosure, item.RowData, enclosureItemPositions, item.RowNumber, _importReturnObject.ErrorReport, _settings.DefectWorkSheet.Name, importKeyColValue);
                }
            }

            HandleErrorListAndSaveItem(_importReturnObject, _settings, oldErrorCount, ObjectType.Defect, defectForSaveEnclosure, _operationRights, _dictPrepareForImportDependencies, importKeyColValue);
        }

        /// <summary>
        /// Keeps the defect's enclosures as dataset XML in Description. Each call loads the
        /// existing XML, adds one row built from this sheet row, writes the whole set back and
        /// regenerates PlainTextDescription from it. Repeated calls therefore accumulate enclosures
        /// in row order.
        /// </summary>
        private static void AddEnclosureRowToGivenDefect(Defect defectForSaveEnclosure, List<Object> _list, Dictionary<int, ImportSpecialFieldItemType> enclosureItemPositions, int _row, ImportErrorReport _errorReport, string _workSheetName, string _importKeyColValue)
        {
            dsDefectEnclosures enclosures = new dsDefectEnclosures();
            dsDefectEnclosures.EnclosuresRow enclosureRow = enclosures.Enclosures.NewEnclosuresRow();

            // On the first call Description is null and the dataset starts empty; later calls
            // reload the rows written by earlier calls.
            if (defectForSaveEnclosure.Description != null)
            {
                StringReader descrSource = new StringReader(defectForSaveEnclosure.Description);
                enclosures.ReadXml((System.IO.TextReader)descrSource);
            }

            foreach (KeyValuePair<int, ImportSpecialFieldItemType> item in enclosureItemPositions)
            {
                switch (item.Value)
                {
                    case ImportSpecialFieldItemType.EnclosureType:
                        if (_list[item.Key].ToString() != "")
                        {
                            // Type names are compared with the localized resource strings after
                            // removing spaces. The row stores both the enum's numeric value and
                            // its name.
                            if ((_list[item.Key]).ToString().Replace(" ", "") == UtilStrings.ResourceManager.GetString("EnclosureNote", _errorReport.CultureInfo).Replace(" ", ""))
                            {
                                enclosureRow.EnclosureType = (int)EnclosureType.Note;
                                enclosureRow.Enclosure = EnclosureType.Note.ToString();
                            }
                            else if ((_list[item.Key]).ToString().Replace(" ", "") == UtilStrings.ResourceManager.GetString("EnclosureDescription", _errorReport.CultureInfo).Replace(" ", ""))
                            {
                                enclosureRow.EnclosureType = (int)EnclosureType.Description;
                                enclosureRow.Enclosure = EnclosureType.Description.ToString();
                            }
                            else if ((_list[item.Key]).ToString().Replace(" ", "") == UtilStrings.ResourceManager.GetString("EnclosureReplicationProcedure", _errorReport.CultureInfo).Replace(" ", ""))
                            {
                                enclosureRow.EnclosureType = (int)EnclosureType.ReplicationProcedure;
                                enclosureRow.Enclosure = EnclosureType.ReplicationProcedure.ToString();
                            }
                            else if ((_list[item.Key]).ToString().Replace(" ", "") == UtilStrings.ResourceManager.GetString("EnclosureResolution", _errorReport.CultureInfo).Replace(" ", ""))
                            {
                                enclosureRow.EnclosureType = (int)EnclosureType.Resolution;
                                enclosureRow.Enclosure = EnclosureType.Resolution.ToString();
                            }
                            else
                            {
                                // Unknown type text is reported with a one-based column (map key +
                                // 1) and leaves the type unset, but the row is still added if it
                                // has an editor.
                                _errorReport.AddNewErrorToReport(ImportErrorType.IncorrectEnumType, _row, item.Key + 1, _workSheetName, _list[item.Key].ToString(), "EnclosureType", _importKeyColValue);
                            }

                        }
                        break;
                    case ImportSpecialFieldItemType.EnclosureCreateDate:
                        if (_list[item.Key].ToString() != "")
                        {
                            DateTime dt;

                            // Dates are first parsed as text in the report culture. If that fails,
                            // a numeric cell such as 45000.5 is converted as an OLE Automation
                            // serial date with FlxDateTime.TryFromOADate. That number is parsed
                            // with the current thread culture, because no culture is passed to
                            // double.TryParse.
                            if (DateTime.TryParse(_list[item.Key].ToString(), _errorReport.CultureInfo.DateTimeFormat, DateTimeStyles.None, out dt))
                            {
                                enclosureRow.DateX = dt;
                                // Date stores the same instant as its Ticks.
                                enclosureRow.Date = dt.Ticks;
                            }
                            else
                            {

                                double _oaDate;
                                if (double.TryParse(_list[item.Key].ToString(), out _oaDate))
                                {
                                    DateTime _dt;
                                    if (FlxDateTime.TryFromOADate(_oaDate, false, out _dt))
                                    {
                                        enclosureRow.DateX = _dt;
                                        enclosureRow.Date = _dt.Ticks;
                                    }
                                    else
                                    {
                                        _errorReport.AddNewErrorToReport(ImportErrorType.NoDateTimeValue, _row, item.Key + 1, _workSheetName, _list[item.Key].ToString(), "EnclosureCreateDate", _importKeyColValue);
                                    }
                                }
                                else
                                {
                                    _errorReport.AddNewErrorToReport(ImportErrorType.NoDateTimeValue, _row, item.Key + 1, _workSheetName, _list[item.Key].ToString(), "EnclosureCreateDate", _importKeyColValue);
                                }
                            }
                        }
                        break;
                    case ImportSpecialFieldItemType.EnclosurePlainText:
                        if (_list[item.Key].ToString().StartsWith("{\\rtf"))
                        {
                            enclosureRow.Text = _list[item.Key].ToString();
                            enclosureRow.PlainText = RtfHelper.RtfDecode(enclosureRow.Text);
                        }
                        else
                        {
                            enclosureRow.Text = RtfHelper.RtfEncode(_list[item.Key].ToString(), true);
                            enclosureRow.PlainText = _list[item.Key].ToString();
                        }
                        break;

                    case ImportSpecialFieldItemType.EnclosureEditor:
                        enclosureRow.EditorName = _list[item.Key].ToString();
                        break;
                }
            }

            // The editor name decides whether the row becomes an enclosure. A row with an empty
            // editor cell is dropped here without an error, and Description is not rewritten.
            if (enclosureRow.EditorName == "")
            {
                return;
            }

            // The prepared row is added only now, so a dropped row leaves no trace in the dataset.
            enclosures.Enclosures.Rows.Add(enclosureRow);

            StringWriter sw = new System.IO.StringWriter();

            enclosures.WriteXml(sw);

            defectForSaveEnclosure.Description = sw.ToString();

            // Plain text is rebuilt from the whole dataset, not only from the new row, so it
            // reflects every enclosure added so far.
            defectForSaveEnclosure.PlainTextDescription = RtfHelper.ConvertDataSetWithTextToPlaintext(enclosures);
        }

        /// <summary>
        /// Imports the scenario sheet in two passes over the same rows. First, every non-empty row
        /// that is not a job-only row becomes a test scenario. Then, when test job fields are
        /// selected, all non-empty rows are grouped by id value, and their test case references are
        /// stored for CreateTestJobs. Unlike the other sheets, both passes run instead of one mode
        /// being chosen.
        /// </summary>
        private static void ImportTestScenario(ImportSettings _settings, UserRightsInProject _operationRights, ImportReturnObject _importReturnObject, Dictionary<string, aquaThinBaseObject> _dictPrepareForImportDependencies, Dictionary<string, List<TestJobHolder>> _importTestJobDictionary)
        {
            if (_settings.ImportTestScenario && _settings.TestScenarioWorkSheet != null && !IsEmptyFieldList(_settings.ImportFieldsTestScenario) && _settings.TestScenarioWorkSheet.WorkSheetValues.Count > _settings.StartRowNumber)
            {
                if (_operationRights.AllowCreateItem(ObjectType.TestScenario, _settings.ProjectFolderId) == PermissionCheckResult.Allowed)
                {
                    int? idColPosition = GetIdColPosition(_settings.TestScenarioWorkSheet.WorkSheetValues[_settings.StartRowNumber], _settings.ImportFieldsTestScenario, _importReturnObject.ErrorReport.CultureInfo);
                    bool importSpecialfields = WhetherImportSpecialFieldsForGivenObjectType(_settings, _importReturnObject.ErrorReport.CultureInfo, ObjectType.TestScenario);

                    Dictionary<int, ImportSpecialFieldItemType> testJobItemPositions = GetImportSpecialItemPositions(_settings.TestScenarioWorkSheet.WorkSheetValues[_settings.StartRowNumber], _settings.ImportFieldsTestScenario, _importReturnObject.ErrorReport.CultureInfo, SpecialFieldType.TestJob, importSpecialfields);

                    // Adds a TestCaseTestJobVersion entry next to the first tested-version or
                    // test-case-id column found: one column to the right of tested version, or one
                    // column to the left of test case id. That column then counts as a special
                    // column when rows are classified, but FillImportTestJobsContainer reads no
                    // value from it.
                    if (testJobItemPositions != null && testJobItemPositions.Count > 0)
                    {
                        foreach (var _itemPos in testJobItemPositions)
                        {
                            if (_itemPos.Value == ImportSpecialFieldItemType.TestedVersionTestJob)
                            {
                                testJobItemPositions.Add(_itemPos.Key + 1, ImportSpecialFieldItemType.TestCaseTestJobVersion);
                                // The break directly after Add is required, because continuing a
                                // foreach over a Dictionary after changing it throws
                                // InvalidOperationException.
                                break;
                            }
                            else if (_itemPos.Value == ImportSpecialFieldItemType.TestCaseIdTestJob)
                            {
                                testJobItemPositions.Add(_itemPos.Key - 1, ImportSpecialFieldItemType.TestCaseTestJobVersion);
                                break;
                            }
                        }
                    }

                    bool keyFieldSelected = ImportHelper.CheckWhetherImportKeyColumnExist(true, _settings.ImportFieldsTestScenario, _settings.TestScenarioWorkSheet, _settings.TestScenarioImportKey);

                    int dataStartPos = _settings.UseFirstLineAsHeader ? _settings.StartRowNumber : _settings.StartRowNumber - 1;

                    int dataCreatedRowNumber = 0;

                    //work sheet data starts from 1 but list (ValueList) data starts from 0 
                    for (int i = dataStartPos; i < _settings.TestScenarioWorkSheet.WorkSheetValues.Count; i++)
                    {
                        //i = rownumber of worksheet -1 - ignore first row which have field names
                        dataCreatedRowNumber = i + 1;

                        bool isEmptyRow = CheckWhetherEmptyRow(_settings.TestScenarioWorkSheet.WorkSheetValues[dataCreatedRowNumber]);

                        // With job columns present, a row holding only job cells and the id is
                        // left for the second pass instead of becoming a scenario.
                        bool isWorkSheetSpecialItemRow = CheckWhetherWorkSheetSpecialItemRow(_settings.TestScenarioWorkSheet.WorkSheetValues[dataCreatedRowNumber], testJobItemPositions, idColPosition);


                        //create and save test scenario
                        if (!isEmptyRow && !isWorkSheetSpecialItemRow)
                        {
                            ImportObjectWithoutSpecialItem(_settings, dataCreatedRowNumber, _operationRights, _importReturnObject, ObjectType.TestScenario, keyFieldSelected, _dictPrepareForImportDependencies);
                        }
                    }

                    //work sheet data starts from 1 but list (ValueList) data starts from 0


                    if (testJobItemPositions != null && importSpecialfields)
                    {
                        // The rows were already walked once above; this pass regroups them by id.
                        // Scenario rows are included, so a scenario row with a test case reference
                        // also yields a job.
                        Dictionary<string, List<SpecialImportRowItem>> dataToImport = PrepareForImportObjectWithSpecialItems(_settings.TestScenarioWorkSheet, dataStartPos, testJobItemPositions, idColPosition, _importReturnObject.ErrorReport, SpecialFieldType.TestJob, _settings.UseFirstLineAsHeader);

                        if (dataToImport.Count > 0)
                        {
                            // Groups whose rows all have blank test case references add nothing.
                            FillImportTestJobsContainer(_importTestJobDictionary, dataToImport, testJobItemPositions, idColPosition);
                        }
                    }
                }
                else
                {
                    if (!_settings.IgnoreIncorrectRow)
                    {
                        _importReturnObject.ErrorReport.AddNewErrorToReport(ImportErrorType.UserHasNoRightToImport, 0, 0, null, UtilStrings.ResourceManager.GetString("GlobalTestScenario", _importReturnObject.ErrorReport.CultureInfo), null, null);
                    }
                }
            }
            else
            {
                if (_settings.ImportTestScenario && IsEmptyFieldList(_settings.ImportFieldsTestScenario) && !_settings.IgnoreIncorrectRow)
                {
                    _importReturnObject.ErrorReport.AddNewErrorToReport(ImportErrorType.NoTestScenarioSelected, 0, 0, null, null, null, null);
                }
            }
        }

        /// <summary>
        /// Turns each grouped row into a TestJobHolder holding its tested version, referenced test
        /// case key and source row, and appends it to the list under that row's id value. The
        /// referenced test cases are not resolved here; CreateTestJobs does that once all test
        /// cases are saved.
        /// </summary>
        private static void FillImportTestJobsContainer(Dictionary<string, List<TestJobHolder>> _importTestJobDictionary, Dictionary<string, List<SpecialImportRowItem>> _testJobRowDic, Dictionary<int, ImportSpecialFieldItemType> _testJobItemPositions, int? _idColPosition)
        {
            foreach (KeyValuePair<string, List<SpecialImportRowItem>> item in _testJobRowDic)
            {
                foreach (SpecialImportRowItem item1 in item.Value)
                {
                    TestJobHolder jobHolder = new TestJobHolder();
                    TestJob testJob = new TestJob();


                    foreach (KeyValuePair<int, ImportSpecialFieldItemType> item2 in _testJobItemPositions)
                    {
                        switch (item2.Value)
                        {
                            case ImportSpecialFieldItemType.TestedVersionTestJob:
                                testJob.TestedVersion = item1.RowData[item2.Key].ToString();

                                break;
                            case ImportSpecialFieldItemType.TestCaseIdTestJob:
                                // Trimmed because it is later compared exactly with import-key
                                // text in the saved-object dictionary.
                                jobHolder.TestCaseId = item1.RowData[item2.Key].ToString().Trim();

                                
                                break;
                        }
                    }

                    // Rows whose test case reference is blank or only spaces yield no job, for
                    // example a scenario row that carries no reference.
                    if (jobHolder.TestCaseId.Replace(" ","") == "")
                    {
                        continue;
                    }

                    // Kept so that an unresolved test case can be reported against this sheet row.
                    jobHolder.Row = item1.RowNumber;
                    jobHolder.TestJob = testJob;

                    //add the testJob
                    if (_importTestJobDictionary.ContainsKey(item.Key))
                    {
                        _importTestJobDictionary[item.Key].Add(jobHolder);
                    }
                    else
                    {
                        List<TestJobHolder> jobList = new List<TestJobHolder>();
                        jobList.Add(jobHolder);
                        _importTestJobDictionary.Add(item.Key, jobList);
                    }
                }
            }
        }

        /// <summary>
        /// True when the selected field list of the given object type contains a special field from
        /// that type's group: enclosure fields for defects, test step fields for test cases, test
        /// job fields for scenarios. Requirements and any other type yield false.
        /// </summary>
        private static bool WhetherImportSpecialFieldsForGivenObjectType(ImportSettings _settings, CultureInfo _culture, ObjectType _objectType)
        {
            switch (_objectType)
            {
                case ObjectType.Defect:
                    foreach (var _item in _settings.ImportFieldsDefect)
                    {
                        DisplayNameHolder holder = _item as DisplayNameHolder;

                        ImportSpecialFieldNameHolder _importSpecNameHolder = holder as ImportSpecialFieldNameHolder;

                        if (_importSpecNameHolder != null && (_importSpecNameHolder.Type == ImportSpecialFieldItemType.EnclosureEditor || _importSpecNameHolder.Type == ImportSpecialFieldItemType.EnclosurePlainText || _importSpecNameHolder.Type == ImportSpecialFieldItemType.EnclosureCreateDate || _importSpecNameHolder.Type == ImportSpecialFieldItemType.EnclosureType))
                        {
                            return true;
                        }
                    }
                    break;
                case ObjectType.TestCase:
                    foreach (var _item in _settings.ImportFieldsTestCase)
                    {
                        DisplayNameHolder holder = _item as DisplayNameHolder;

                        ImportSpecialFieldNameHolder _importSpecNameHolder = holder as ImportSpecialFieldNameHolder;

                        if (_importSpecNameHolder != null && (_importSpecNameHolder.Type == ImportSpecialFieldItemType.TestStepDescription || _importSpecNameHolder.Type == ImportSpecialFieldItemType.TestStepExpetedResult || _importSpecNameHolder.Type == ImportSpecialFieldItemType.TestStepName || _importSpecNameHolder.Type == ImportSpecialFieldItemType.TestSTepType))
                        {
                            return true;
                        }
                    }
                    break;
                case ObjectType.TestScenario:
                    foreach (var _item in _settings.ImportFieldsTestScenario)
                    {
						DisplayNameHolder holder = _item as DisplayNameHolder;

						ImportSpecialFieldNameHolder _importSpecNameHolder = holder as ImportSpecialFieldNameHolder;

                        if (_importSpecNameHolder != null && (_importSpecNameHolder.Type == ImportSpecialFieldItemType.TestedVersionTestJob || _importSpecNameHolder.Type == ImportSpecialFieldItemType.TestCaseIdTestJob))
                        {
                            return true;
                        }
                    }
                    break;
            }

            return false;
        }

        /// <summary>
        /// Links imported requirements into a tree from their hierarchy cell, which is read as a
        /// backslash-separated path of import keys whose second-to-last entry names the parent. It
        /// updates HierarchyStatus on both ends of each link, then saves each top node together
        /// with the list of its descendants.
        /// </summary>
        private static void CreateHierarchy(Dictionary<string, aquaThinBaseObject> _savedObjectWithTheirOldIdDict, UserRightsInProject _operationRights, ImportReturnObject _importReturnObject, ImportSettings _settings)
        {
            // Every saved requirement by import key; used afterwards to find top nodes and to
            // build subtree lists.
            Dictionary<string, Requirement> _requirementTreeList = new Dictionary<string, Requirement>();

            List<string> _childPositionHolder = new List<string>();

            foreach (KeyValuePair<string, aquaThinBaseObject> item in _savedObjectWithTheirOldIdDict)
            {
                Requirement req = item.Value as Requirement;

                if (req != null)
                {
                    string[] hierarchy = null;

                    // For example, a requirement with the cell 'R1\R2\R3' gives three entries, and
                    // its parent key is 'R2'. A null result or a single-entry path leaves the
                    // requirement without a parent.
                    hierarchy = ImportHelper.GetSpecialFieldEntriesFromWorkSheet(_settings.RequirementWorkSheet, _settings.ImportFieldsRequirement, item, _settings.RequirementImportKey, _settings.StartRowNumber, _importReturnObject.ErrorReport.CultureInfo, ImportSpecialFieldItemType.RequirementHierarchy, '\\');

                    //get parents
                    if (hierarchy != null && hierarchy.Length > 1)
                    {
                        string _parentOldImportId = hierarchy[hierarchy.Length - 2];

                        // A parent key that was not saved, or that belongs to another object type,
                        // leaves this requirement unlinked without an error.
                        if (_savedObjectWithTheirOldIdDict.ContainsKey(_parentOldImportId))
                        {
                            Requirement _parentRequirement = _savedObjectWithTheirOldIdDict[_parentOldImportId] as Requirement;

                            if (_parentRequirement != null)
                            {
                                req.Parent = _parentRequirement;

                                // Child side of the status change, starting from
                                // StartNodeNeverLoaded: a node that gets a parent becomes
                                // EndNodeNeverLoaded, and a node already marked as a parent
                                // becomes MiddleNodeAlreadyLoaded.
                                switch (req.HierarchyStatus)
                                {
                                    case HierarchyStatus.StartNodeNeverLoaded:
                                        req.HierarchyStatus = HierarchyStatus.EndNodeNeverLoaded;
                                        break;
                                    case HierarchyStatus.MiddleNodeNeverLoaded:
                                        req.HierarchyStatus = HierarchyStatus.MiddleNodeAlreadyLoaded;
                                        break;
                                    default:
                                        break;
                                }

                                // Parent side: a start node becomes MiddleNodeNeverLoaded, and an
                                // end node (already a child) becomes MiddleNodeAlreadyLoaded.
                                // Either processing order gives the same result. For example, R2
                                // with parent R1 and child R3 ends as MiddleNodeAlreadyLoaded, R1
                                // as MiddleNodeNeverLoaded and R3 as EndNodeNeverLoaded.
                                switch (_parentRequirement.HierarchyStatus)
                                {
                                    case HierarchyStatus.StartNodeNeverLoaded:
                                        _parentRequirement.HierarchyStatus = HierarchyStatus.MiddleNodeNeverLoaded;
                                        break;
                                    case HierarchyStatus.EndNodeNeverLoaded:
                                        _parentRequirement.HierarchyStatus = HierarchyStatus.MiddleNodeAlreadyLoaded;
                                        break;
                                    default:
                                        break;
                                }

                                // The holder gains the parent's key once per linked child, so it
                                // records how many children each parent has received so far in
                                // iteration order; GetChildPosition is given that record before
                                // this child is added.
                                req.ChildPosition = ImportHelper.GetChildPosition(_childPositionHolder, _parentOldImportId);
                                _childPositionHolder.Add(_parentOldImportId);
                            }
                        }
                    }

                    // Every requirement is collected, whether linked or not, so the tree walk sees
                    // all of them.
                    _requirementTreeList.Add(item.Key, req);
                }
            }

            foreach (KeyValuePair<string, Requirement> item in _requirementTreeList)
            {
                // At this point MiddleNodeNeverLoaded marks a node with children and no parent of
                // its own, that is, a top node; each such node is saved together with its whole
                // subtree.
                if (item.Value.HierarchyStatus == HierarchyStatus.MiddleNodeNeverLoaded)
                {
                    IList<Requirement> reqTreeList = new List<Requirement>();
                    // A copy is passed because GetFillHierarchyList removes entries from the
                    // dictionary it receives.
                    reqTreeList = GetFillHierarchyList(reqTreeList, ImportHelper.GetCopyDictOfGivenDict(_requirementTreeList), item.Value);

                    int saveresult;
                    IList<int> chilPositionSaveresult;
                    // The results are not checked: saveresult and the child positions are
                    // discarded.
                    ServerRequirementManager.SaveRequirementWithSubrequirements(item.Value, true, reqTreeList, null, false, _operationRights, out saveresult, out chilPositionSaveresult);
                }
            }
        }

        /// <summary>
        /// Returns the given list after appending the descendants of _parentRq found in _rqDict,
        /// depth first, with each child followed by its own subtree. Parentless entries are removed
        /// from the dictionary first, so the caller must pass a copy it no longer needs.
        /// </summary>
        public static IList<Requirement> GetFillHierarchyList(IList<Requirement> _list, Dictionary<string, Requirement> _rqDict, Requirement _parentRq)
        {
            // Dropping parentless requirements leaves only nodes that can appear as someone's
            // child in the walk.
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
        /// Recursive step: adds every remaining requirement whose Parent is _parent, and for each
        /// child that is itself a parent, removes it and descends into it.
        /// </summary>
        private static void FillHierarchyList(Dictionary<string, Requirement> _dict, Requirement _parent, IList<Requirement> _list)
        {
            // Iterates over a snapshot of the keys because the recursive calls remove entries;
            // without ToList the enumeration would throw after a removal.
            foreach (string key in _dict.Keys.ToList())
            {
                // Skips keys that a deeper call removed after the snapshot was taken.
                if (!_dict.ContainsKey(key))
                {
                    continue;
                }

                Requirement req = _dict[key];

                // Only children whose Parent was set to this object in CreateHierarchy match.
                if (req.Parent == _parent)
                {
                    _list.Add(req);

                    // Nodes with status MiddleNodeAlreadyLoaded have both a parent and children,
                    // so only they are descended into. Leaves stay in the dictionary but can match
                    // only their own parent.
                    if (req.HierarchyStatus == HierarchyStatus.MiddleNodeAlreadyLoaded)
                    {
                        _dict.Remove(key);
                        FillHierarchyList(_dict, req, _list);
                    }
                }
            }
        }

        /// <summary>
        /// For each saved scenario with collected job rows, resolves each referenced test case key
        /// against the saved-object dictionary, adds a job for it with the tested version from the
        /// sheet, and saves the scenario again. Errors for each scenario follow the same
        /// IgnoreIncorrectRow rule as for single objects, but the scenario is saved either way.
        /// </summary>
        private static void CreateTestJobs(Dictionary<string, aquaThinBaseObject> _savedObjectDict, Dictionary<string, List<TestJobHolder>> _importTestJobDictionary, UserRightsInProject _operationRights, ImportReturnObject _importReturnObject, ImportSettings _settings)
        {
            foreach (KeyValuePair<string, aquaThinBaseObject> item in _savedObjectDict)
            {
                TestScenario _ts = item.Value as TestScenario;

                // The saved scenario's import key must equal the id text the job rows were grouped
                // under.
                if (_ts != null && _importTestJobDictionary.ContainsKey(item.Key) && _importTestJobDictionary[item.Key].Count > 0)
                {
                    int oldErrorCount = _importReturnObject.ErrorReport.ErrorList.Count;

                    foreach (var _testJobHolder in _importTestJobDictionary[item.Key])
                    {
                        // A reference to a key that exists but belongs to a requirement or defect
                        // adds no job and reports no error; only a key absent from the dictionary
                        // is reported.
                        if (_savedObjectDict.ContainsKey(_testJobHolder.TestCaseId))
                        {
                            TestCase _tc = _savedObjectDict[_testJobHolder.TestCaseId] as TestCase;

                            if (_tc != null)
                            {
                                // A new job is created from the saved test case object; only
                                // TestedVersion is copied from the holder's job.
                                TestJob _testJob = new TestJob(_tc);
                                _testJob.TestedVersion = _testJobHolder.TestJob.TestedVersion;

                                _ts.TestJobs.Add(_testJob);
                            }
                        }
                        else
                        {
                            // The error carries the scenario key in both of the last two arguments
                            // and the unresolved reference text, with column 0.
                            _importReturnObject.ErrorReport.AddNewErrorToReport(ImportErrorType.ProperTestCaseNotImported, _testJobHolder.Row, 0, _settings.TestScenarioWorkSheet.Name, _testJobHolder.TestCaseId, item.Key, item.Key);
                        }
                    }

                    // With IgnoreIncorrectRow, the errors raised for this scenario are removed
                    // again, newest first, and earlier entries are kept; for example, an old count
                    // of 4 and a current count of 6 removes two.
                    if (_importReturnObject.ErrorReport.ErrorList.Count > oldErrorCount)
                    {
                        if (_settings.IgnoreIncorrectRow)
                        {
                            int differentCount = _importReturnObject.ErrorReport.ErrorList.Count - oldErrorCount;

                            for (int i = 0; i < differentCount; i++)
                            {
                                _importReturnObject.ErrorReport.ErrorList.RemoveAt(_importReturnObject.ErrorReport.ErrorList.Count - 1);
                            }
                        }
                    }

                    // Saved even when some references failed, so the scenario keeps the jobs that
                    // did resolve.
                    ServerTestScenarioManager.SaveTestScenario(_ts, true, _operationRights, true);
                }
            }
        }

        /// <summary>
        /// Groups the non-empty rows from _startRow onward by the trimmed text of their id column,
        /// keeping the sheet row numbers and the sheet order within each group. For example, rows 2
        /// and 3 with id 'TC1' and row 4 with 'TC2' give TC1 → [2, 3] and TC2 → [4]. Rows with a
        /// blank id share the key ''. Without an id column it reports an error for the item type
        /// and returns an empty dictionary.
        /// </summary>
        private static Dictionary<string, List<SpecialImportRowItem>> PrepareForImportObjectWithSpecialItems(WorkSheet _workSheet, int _startRow, Dictionary<int, ImportSpecialFieldItemType> specialItemPositions, int? idColPosition, ImportErrorReport _errorReport, SpecialFieldType _specialItemType, bool _fieldNameRowExist)
        {
            //work sheet data starts from 1 but list (ValueList) data starts from 0 
            Dictionary<string, List<SpecialImportRowItem>> dataToImport = new Dictionary<string, List<SpecialImportRowItem>>();

            if (!idColPosition.HasValue)
            {
                switch (_specialItemType)
                {
                    case SpecialFieldType.TestStepItem:
                        _errorReport.AddNewErrorToReport(ImportErrorType.NoIdColumnExist, 0, 0, _workSheet.Name, null, "TestSteps", null);
                        break;
                    case SpecialFieldType.Enclosure:
                        _errorReport.AddNewErrorToReport(ImportErrorType.NoIdEnclosureColExist, 0, 0, _workSheet.Name, null, "Enclosures", null);
                        break;
                    case SpecialFieldType.TestJob:
                        _errorReport.AddNewErrorToReport(ImportErrorType.NoIdTestJobColExist, 0, 0, _workSheet.Name, null, "TestJobs", null);
                        break;
                    default:
                        break;

                }
            }
            else
            {
                //work sheet data starts from 1 but list (ValueList) data starts from 0 
                int dataAddedRowNumber = 0;
                // Same index shift as in the callers: i starts at _startRow, and row i + 1 is
                // read.
                for (int i = _startRow; i < _workSheet.WorkSheetValues.Count; i++)
                {
                    //i = rownumber of worksheet -1 - ignore first row which have field names
                    dataAddedRowNumber = i + 1;

                    bool isEmptyRow = CheckWhetherEmptyRow(_workSheet.WorkSheetValues[dataAddedRowNumber]);

                    if (!isEmptyRow)
                    {
                        List<Object> _itemValList = _workSheet.WorkSheetValues[dataAddedRowNumber];

                        // Trimming makes ' TC1' and 'TC1' one group.
                        string _rq = _itemValList[idColPosition.Value].ToString().Trim();

                        if (dataToImport.Keys.Contains(_rq))
                        {
                            dataToImport[_rq].Add(new SpecialImportRowItem(dataAddedRowNumber, _itemValList));
                        }
                        else
                        {
                            List<SpecialImportRowItem> _newItemValList = new List<SpecialImportRowItem>();
                            _newItemValList.Add(new SpecialImportRowItem(dataAddedRowNumber, _itemValList));

                            dataToImport.Add(_rq, _newItemValList);
                        }
                    }
                }
            }

            return dataToImport;
        }

        /// <summary>
        /// Creates one object of the given type for a single sheet row, sets its project and folder
        /// from the settings, fills it from the row's cells and hands it to
        /// HandleErrorListAndSaveItem. Only the four listed object types are handled.
        /// </summary>
        private static void ImportObjectWithoutSpecialItem(ImportSettings _settings, int _row, UserRightsInProject _operationRights, ImportReturnObject _importReturnObject, ObjectType _objectType, bool _keyFieldSelected, Dictionary<string, aquaThinBaseObject> _dictPrepareForImportDependencies)
        {
            // Snapshot of the error count, so only errors raised by this row decide whether it is
            // saved.
            int oldErrorCount = _importReturnObject.ErrorReport.ErrorList.Count;
            string importKeyColValue = null;
            aquaBaseObject baseObject = null;

            switch (_objectType)
            {
                case ObjectType.Requirement:
                    //Create requirement
                    Requirement rq = new Requirement();
                    rq.ProjectId = _settings.ProjectId;
                    rq.ProjectFolderId = _settings.ProjectFolderId;

                    baseObject = rq;

                    //get property values from cell values
                    importKeyColValue = CreateItem(_settings.RequirementWorkSheet.WorkSheetValues[_row], baseObject, ObjectType.Requirement, _settings, _importReturnObject.ErrorReport, _row);

                    break;
                case ObjectType.Defect:
                    //Create defect
                    Defect df = new Defect();
                    df.ProjectId = _settings.ProjectId;
                    df.ProjectFolderId = _settings.ProjectFolderId;
                    baseObject = df;

                    //get property values from cell values
                    importKeyColValue = CreateItem(_settings.DefectWorkSheet.WorkSheetValues[_row], baseObject, ObjectType.Defect, _settings, _importReturnObject.ErrorReport, _row);

                    break;
                case ObjectType.TestCase:
                    //create testcase
                    TestCase _testCase = new TestCase();
                    _testCase.ProjectId = _settings.ProjectId;
                    _testCase.ProjectFolderId = _settings.ProjectFolderId;

                    baseObject = _testCase;

                    //get property values from cell values
                    importKeyColValue = CreateItem(_settings.TestCaseWorkSheet.WorkSheetValues[_row], baseObject, ObjectType.TestCase, _settings, _importReturnObject.ErrorReport, _row);

                    break;
                case ObjectType.TestScenario:
                    //create test scenario
                    TestScenario _ts = new TestScenario();
                    _ts.ProjectId = _settings.ProjectId;
                    _ts.ProjectFolderId = _settings.ProjectFolderId;

                    baseObject = _ts;

                    //get property values from cell values
                    importKeyColValue = CreateItem(_settings.TestScenarioWorkSheet.WorkSheetValues[_row], baseObject, ObjectType.TestScenario, _settings, _importReturnObject.ErrorReport, _row);

                    break;
                default:
                    break;
            }

            // Without a key column the object is still saved. But CreateItem returns null, so the
            // object never enters the key dictionary and gets no screenshots, attachments,
            // dependencies, jobs or hierarchy.
            if (!_keyFieldSelected)
            {
                _Log.Info(string.Format("Import key field for object type {0} is not selected in import field list, therefore all of this key related properties such as attachments, screen shots, dependencies etc. will not able be imported.", _objectType.ToString()));
            }

            HandleErrorListAndSaveItem(_importReturnObject, _settings, oldErrorCount, _objectType, baseObject, _operationRights, _dictPrepareForImportDependencies, importKeyColValue);

        }

        /// <summary>
        /// Decides for each object from the errors added since _oldErrorCount. With no new errors
        /// the object is saved. With new errors it is saved anyway and the errors stay in the
        /// report, unless IgnoreIncorrectRow is set; then the object is dropped and its new errors
        /// are removed.
        /// </summary>
        private static void HandleErrorListAndSaveItem(ImportReturnObject _importReturnObject, ImportSettings _settings, int _oldErrorCount, ObjectType _objectType, aquaBaseObject _baseObject, UserRightsInProject _operationRights, Dictionary<string, aquaThinBaseObject> _dictPrepareForImportDependencies, string _objectKeyColValue)
        {
            if (_importReturnObject.ErrorReport.ErrorList.Count > _oldErrorCount)
            {
                if (!_settings.IgnoreIncorrectRow)
                {
                    SaveItem(_objectType, _baseObject, _operationRights, true, _importReturnObject, _dictPrepareForImportDependencies, _objectKeyColValue);
                }
                else
                {
                    // Removing from the end works because errors raised for this object were
                    // appended after the snapshot; for example, a count of 3 before and 5 now
                    // removes the last two.
                    int differenceCount = _importReturnObject.ErrorReport.ErrorList.Count - _oldErrorCount;

                    for (int i = 0; i < differenceCount; i++)
                    {
                        _importReturnObject.ErrorReport.ErrorList.RemoveAt(_importReturnObject.ErrorReport.ErrorList.Count - 1);
                    }
                }
            }
            else
            {
                SaveItem(_objectType, _baseObject, _operationRights, true, _importReturnObject, _dictPrepareForImportDependencies, _objectKeyColValue);
            }
        }

        /// <summary>
        /// Returns a map from column index to special item kind for one group (enclosure, test step
        /// or test job), or null when no column of that group is found. When special fields are
        /// selected, indices come from the selected field list; otherwise they come from the
        /// localized texts of the header row.
        /// </summary>
        private static Dictionary<int, ImportSpecialFieldItemType> GetImportSpecialItemPositions(List<Object> _valueList, IList<DisplayNameHolder> _nameHolderList, CultureInfo _culture, SpecialFieldType _type, bool _importSpecSelected)
        {
            Dictionary<int, ImportSpecialFieldItemType> itemPositionList = new Dictionary<int, ImportSpecialFieldItemType>();

            // if this is true we already collect our information from the name holder list
            if (_importSpecSelected && _nameHolderList.Count > 0)
            {
                // The index in the field list equals the cell index in each row, since
                // GetPropertyListAndSetPropertyValue reads _fieldList[j] together with
                // _valueList[j].
                for (int i = 0; i < _nameHolderList.Count; i++)
                {
                    ImportSpecialFieldNameHolder importSpecNameHolder = _nameHolderList[i] as ImportSpecialFieldNameHolder;

                    if (importSpecNameHolder != null)
                    {
                        switch (_type)
                        {
                            case SpecialFieldType.Enclosure:
                                if (importSpecNameHolder.Type == ImportSpecialFieldItemType.EnclosureEditor)
                                {
                                    itemPositionList.Add(i, importSpecNameHolder.Type);
                                }
                                if (importSpecNameHolder.Type == ImportSpecialFieldItemType.EnclosurePlainText)
                                {
                                    itemPositionList.Add(i, importSpecNameHolder.Type);
                                }
                                if (importSpecNameHolder.Type == ImportSpecialFieldItemType.EnclosureType)
                                {
                                    itemPositionList.Add(i, importSpecNameHolder.Type);
                                }
                                if (importSpecNameHolder.Type == ImportSpecialFieldItemType.EnclosureCreateDate)
                                {
                                    itemPositionList.Add(i, importSpecNameHolder.Type);
                                }
                                break;
                            case SpecialFieldType.TestStepItem:
                                if (importSpecNameHolder.Type == ImportSpecialFieldItemType.TestStepDescription)
                                {
                                    itemPositionList.Add(i, importSpecNameHolder.Type);
                                }
                                if (importSpecNameHolder.Type == ImportSpecialFieldItemType.TestStepExpetedResult)
                                {
                                    itemPositionList.Add(i, importSpecNameHolder.Type);
                                }
                                if (importSpecNameHolder.Type == ImportSpecialFieldItemType.TestStepName)
                                {
                                    itemPositionList.Add(i, importSpecNameHolder.Type);
                                }
                                if (importSpecNameHolder.Type == ImportSpecialFieldItemType.TestSTepType)
                                {
                                    itemPositionList.Add(i, importSpecNameHolder.Type);
                                }
                                break;
                            case SpecialFieldType.TestJob:
                                if (importSpecNameHolder.Type == ImportSpecialFieldItemType.TestedVersionTestJob)
                                {
                                    itemPositionList.Add(i, importSpecNameHolder.Type);
                                }
                                if (importSpecNameHolder.Type == ImportSpecialFieldItemType.TestCaseIdTestJob)
                                {
                                    itemPositionList.Add(i, importSpecNameHolder.Type);
                                }
                                break;
                            default:
                                break;

                        }
                    }
                }
            }
            else if (_valueList.Count > 0)
            {
                // collect our information from the list itself
                for (int i = 0; i < _valueList.Count; i++)
                {
                    // Header texts are compared with the localized resource names after removing
                    // all spaces, so spacing in the header does not matter but case and wording
                    // do.
                    switch (_type)
                    {
                        case SpecialFieldType.Enclosure:
                            if ((_valueList[i]).ToString().Replace(" ", "") ==
                                UtilStrings.ResourceManager.GetString("EnclosureType",
                                                                      _culture).Replace(" ", ""))
                            {
                                itemPositionList.Add(i, ImportSpecialFieldItemType.EnclosureType);
                            }
                            if ((_valueList[i]).ToString().Replace(" ", "") ==
                                UtilStrings.ResourceManager.GetString("EnclosureEditor",
                                                                      _culture).Replace(" ", ""))
                            {
                                itemPositionList.Add(i, ImportSpecialFieldItemType.EnclosureEditor);
                            }

                            if ((_valueList[i]).ToString().Replace(" ", "") ==
                                UtilStrings.ResourceManager.GetString("EnclosureCreateDate",
                                                                      _culture).Replace(" ", ""))
                            {
                                itemPositionList.Add(i, ImportSpecialFieldItemType.EnclosureCreateDate);
                            }
                            if ((_valueList[i]).ToString().Replace(" ", "") ==
                                UtilStrings.ResourceManager.GetString("EnclosurePlainText",
                                                                      _culture).Replace(" ", ""))
                            {
                                itemPositionList.Add(i, ImportSpecialFieldItemType.EnclosurePlainText);
                            }
                            break;
                        case SpecialFieldType.TestStepItem:
                            if ((_valueList[i]).ToString().Replace(" ", "") ==
                                UtilStrings.ResourceManager.GetString("StepType",
                                                                      _culture).Replace(" ", ""))
                            {
                                itemPositionList.Add(i, ImportSpecialFieldItemType.TestSTepType);
                            }
                            if ((_valueList[i]).ToString().Replace(" ", "") ==
                                UtilStrings.ResourceManager.GetString("TestStepDescription",
                                                                      _culture).Replace(" ", ""))
                            {
                                itemPositionList.Add(i, ImportSpecialFieldItemType.TestStepDescription);
                            }
                            if ((_valueList[i]).ToString().Replace(" ", "") ==
                                UtilStrings.ResourceManager.GetString("TestStepExpectedResults",
                                                                      _culture).Replace(" ", ""))
                            {
                                itemPositionList.Add(i, ImportSpecialFieldItemType.TestStepExpetedResult);
                            }
                            if ((_valueList[i]).ToString().Replace(" ", "") ==
                                UtilStrings.ResourceManager.GetString("TestStepName",
                                                                      _culture).Replace(" ", ""))
                            {
                                itemPositionList.Add(i, ImportSpecialFieldItemType.TestStepName);
                            }

                            break;
                        case SpecialFieldType.TestJob:
                            if ((_valueList[i]).ToString().Replace(" ", "") ==
                                UtilStrings.ResourceManager.GetString("TestedVersionTestJob",
                                                                      _culture).Replace(" ", ""))
                            {
                                itemPositionList.Add(i, ImportSpecialFieldItemType.TestedVersionTestJob);
                            }
                            if ((_valueList[i]).ToString().Replace(" ", "") ==
                                UtilStrings.ResourceManager.GetString("TestCaseId",
                                                                      _culture).Replace(" ", ""))
                            {
                                itemPositionList.Add(i, ImportSpecialFieldItemType.TestCaseIdTestJob);
                            }
                            break;
                        default:
                            break;

                    }
                }
            }

            // An empty map becomes null because callers test for null to mean that the group is
            // absent.
            if (itemPositionList.Count > 0)
            {
                return itemPositionList;
            }

            return null;
        }

        /// <summary>
        /// True when the row fills at least one special column and no cell outside the special and
        /// id columns. For example, with special columns {3, 4} and id column 0, the row ['TC1',
        /// '', '', 'Login', ''] is a special row, while a value in column 1 makes it an ordinary
        /// row. A null map gives false.
        /// </summary>
        private static bool CheckWhetherWorkSheetSpecialItemRow(List<Object> _workSheetRow, Dictionary<int, ImportSpecialFieldItemType> _specialItemPositionList, int? _idColPosition)
        {
            if (_specialItemPositionList == null)
            {
                return false;
            }

            // defines if a filled cell was found
            bool _foundFilledCell = false;
            // defines if any other than special item cell was found
            bool _foundOtherFilledCell = true;

            for (int i = 0; i < _workSheetRow.Count; i++)
            {
                foreach (var _item in _specialItemPositionList)
                {
                    // Marks that at least one special column holds text; the inner loop only
                    // compares column numbers, so it acts like a ContainsKey test on the map.
                    if (i == _item.Key && _workSheetRow[i].ToString() != "")
                    {
                        _foundFilledCell = true;
                        break;
                    }
                }

                // When _idColPosition is null, i != _idColPosition holds for every i, so no column
                // is exempted as the id column.
                if (i != _idColPosition && !_specialItemPositionList.ContainsKey(i) && _workSheetRow[i].ToString() != "")
                {
                    _foundOtherFilledCell = false;
                    return false;
                }
            }

            if (_foundFilledCell && _foundOtherFilledCell)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True when every cell's text is exactly empty, and also for a row with no cells; cells
        /// holding only whitespace make the row non-empty.
        /// </summary>
        private static bool CheckWhetherEmptyRow(List<Object> _list)
        {
            foreach (var v in _list)
            {
                if (v.ToString() != "")
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Finds the id column, first by a selected field named Id, whose list index is its column.
        /// Otherwise it looks for a header cell equal to the localized Id name with spaces removed.
        /// Returns null when neither is present, which disables grouping of special rows.
        /// </summary>
        private static int? GetIdColPosition(List<Object> _list, IList<DisplayNameHolder> _nameHolderList, CultureInfo _cultureInfo)
        {
            // first, check if the id field position is known because it was exported
			for (int i = 0; i < _nameHolderList.Count; i++)
			{
				DisplayNameHolder holder = _nameHolderList[i];

				if (holder != null && holder.Name == "Id")
				{
					return i;
				}
			}

            // if not, check if there is an id field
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
        /// True when no column has a selected field, that is, when every entry is null or the list
        /// is empty; null entries stand for unmapped columns.
        /// </summary>
        private static bool IsEmptyFieldList(IList<DisplayNameHolder> _list)
        {
            foreach (var _item in _list)
            {
                if (_item != null)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Fills the object from one row using the field list, worksheet name and import key of its
        /// object type. Returns the row's import-key cell text, or null for any other type.
        /// </summary>
        private static string CreateItem(List<Object> _valueList, aquaBaseObject _object, ObjectType _objectType, ImportSettings _settings, ImportErrorReport _errorReport, int _rowNumber)
        {
            switch (_objectType)
            {
                case ObjectType.Requirement:
                    return GetPropertyListAndSetPropertyValue(_settings.ImportFieldsRequirement, _valueList, _object, _rowNumber, _settings.ProjectId, _settings.ProjectFolderId, _errorReport, _settings.RequirementWorkSheet.Name, _settings.RequirementImportKey, _settings.ScreenShotInfos, _settings.Attachments, _settings.UmlDiagrams);
                case ObjectType.Defect:
                    return GetPropertyListAndSetPropertyValue(_settings.ImportFieldsDefect, _valueList, _object, _rowNumber, _settings.ProjectId, _settings.ProjectFolderId, _errorReport, _settings.DefectWorkSheet.Name, _settings.DefectImportKey, _settings.ScreenShotInfos, _settings.Attachments, _settings.UmlDiagrams);
                case ObjectType.TestCase:
                    return GetPropertyListAndSetPropertyValue(_settings.ImportFieldsTestCase, _valueList, _object, _rowNumber, _settings.ProjectId, _settings.ProjectFolderId, _errorReport, _settings.TestCaseWorkSheet.Name, _settings.TestCaseImportKey, _settings.ScreenShotInfos, _settings.Attachments, _settings.UmlDiagrams);
                case ObjectType.TestScenario:
                    return GetPropertyListAndSetPropertyValue(_settings.ImportFieldsTestScenario, _valueList, _object, _rowNumber, _settings.ProjectId, _settings.ProjectFolderId, _errorReport, _settings.TestScenarioWorkSheet.Name, _settings.TestScenarioImportKey, _settings.ScreenShotInfos, _settings.Attachments, _settings.UmlDiagrams);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Walks the row column by column alongside the field list, skipping unmapped columns and
        /// cells that are empty once spaces are removed. The import key column attaches
        /// screenshots, attachments and UML diagrams keyed by its text and is not set as a
        /// property; special fields, Id and UmlDiagrams are also left out. All other cells are
        /// queued with their one-based column and row number and applied by SetPropertyValues.
        /// </summary>
        private static string GetPropertyListAndSetPropertyValue(IList<DisplayNameHolder> _fieldList, List<Object> _valueList, aquaBaseObject _object, int _rowNumber, int _projectId, int _projectFolderId, ImportErrorReport _errorReport, string _workSheetName, string _importKey, Dictionary<string, IList<ScreenShotInfo>> _ssInfoDict, Dictionary<string, IList<HostedFileInfo>> _attachments, Dictionary<string, string> _umlDiagrams)
        {
            //create a aqua element value list
            List<KeyValuePair<string, ImportCellValueHolder>> _valueDict = new List<KeyValuePair<string, ImportCellValueHolder>>();

            // One resolver per row, bound to the target project and folder; SetPropertyValue uses
            // it for multi-value parsing, the project template and raw property setting.
            IReportItemResolver _resolver = new ServerImportItemResolver(_projectId, _projectFolderId, null);


            string _keyCellValue = null;
            for (int j = 0; j < _fieldList.Count; j++)
            {
                DisplayNameHolder _holder = _fieldList[j];

                if (_holder != null) //there is a property selected
                {
                    // Spaces are removed only for this test, so a cell of spaces is skipped, while
                    // the unmodified text is what gets imported.
                    if (_valueList[j].ToString().Replace(" ", "") != "")
                    {
                        object _cellValue = _valueList[j];

                        if (_holder.Name == "Owner" || _holder.Name == "AssignedTo")
                        {
                            // The key text only labels a user lookup error for this row.
                            string colValue = ImportHelper.GetImportKeyColValue(_importKey, _fieldList, _valueList);

                            // The column passed for errors is one-based (j + 1).
                            User _user = GetUserByUserName(_valueList[j].ToString(), _projectId, _errorReport, _rowNumber, j + 1, _workSheetName, _holder.Name, colValue);
                            if (_user != null)
                            {
                                // The value is replaced by the User object, or by null if no single
                                // match exists. Later mapping then sets that value or null on the
                                // property.
                                _cellValue = _user; //set correct property value
                            }
                            else
                            {

                                _cellValue = null;
                            }
                        }

                        // The field name, not the column index, is compared with the configured
                        // key name; the key cell's text is then used untrimmed to look up files.
                        if (_holder.Name == _importKey) //set screen shot into requirement object
                        {
                            //check screenshot (only if there are screen shots origion
                            if (_ssInfoDict.Count > 0)
                            {
                                foreach (var _ssItem in _ssInfoDict)
                                {
                                    // Dictionary keys are unique, so at most one entry matches
                                    // even though the loop does not stop.
                                    if (_ssItem.Key == _valueList[j].ToString())//it does have screenshot
                                    {
                                        _object.ScreenShots = _ssItem.Value;
                                    }
                                }
                            }

                            //check attachments
                            if (WhetherImportAttachments(_fieldList, _errorReport.CultureInfo))
                            {
                                // Attachments are taken only when an Attachments special field is
                                // selected on this sheet; screenshots and UML diagrams need no
                                // such field.
                                if (_attachments.Count > 0)
                                {
                                    foreach (var _attachment in _attachments)
                                    {
                                        if (_attachment.Key == _valueList[j].ToString()) //it does have attachment
                                        {
                                            _object.AttachedFiles = _attachment.Value;
                                        }
                                    }
                                }
                            }

                            //check uml diagram
                            if (_umlDiagrams.Count > 0)
                            {
                                // UML diagrams are applied only to requirements; for other types a
                                // matching entry is found and ignored.
                                Requirement _rq = _object as Requirement;

                                foreach (var _diagram in _umlDiagrams)
                                {
                                    if (_diagram.Key == _valueList[j].ToString()) //it does have uml diagram
                                    {
                                        if (_rq != null)
                                        {
                                            _rq.UmlDiagrams = _diagram.Value;
                                        }

                                        break;
                                    }
                                }
                            }

                            // Recorded only when the key cell is non-blank, so a blank key cell
                            // keeps the object out of the key dictionary after saving.
                            _keyCellValue = _valueList[j].ToString();
                        }
                        else if (!(_holder is ImportSpecialFieldNameHolder) && _holder.Name != "Id" && _holder.Name != "UmlDiagrams") //add ordinary value row
                        {
                            // The column is stored one-based (j + 1) next to the sheet row number
                            // for error messages.
                            _valueDict.Add(new KeyValuePair<string, ImportCellValueHolder>(_holder.Name, new ImportCellValueHolder(j + 1, _rowNumber, _cellValue, _workSheetName)));
                        }
                    }
                }
            }

            //set property values
            SetPropertyValues(_object, _valueDict, _resolver, _errorReport, _keyCellValue);

            return _keyCellValue;
        }

        /// <summary>
        /// True when any selected field is a special field of type Attachments.
        /// </summary>
        private static bool WhetherImportAttachments(IList<DisplayNameHolder> _fieldList, CultureInfo _culture)
        {
            foreach (var _item in _fieldList)
            {
                ImportSpecialFieldNameHolder holder = _item as ImportSpecialFieldNameHolder;

                if (holder != null && holder.Type == ImportSpecialFieldItemType.Attachments)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Finds the one project member whose FullName equals the cell text exactly. It returns
        /// null with no error when nobody matches, and null plus a MoreThenOneUserWithName error
        /// when several do, so the caller then sets null or skips the name. The project user list
        /// is loaded again on every call.
        /// </summary>
        private static User GetUserByUserName(string _userName, int _projectId, ImportErrorReport _errorReport, int _row, int _col, string _workSheetName, string propertyName, string _importKeyColValue)
        {
            // Current NHibernate session, used to evict lazy-load proxies and to load full User
            // entities.
            ISession s = NHibernateHelper.GetCurrentSession();

            List<User> _foundUserList = new List<User>();

            //Not nice but improved performance. For right userlist getting we have to get the props of the project to get the right proj member users.
            IList<User> _projectUsers = UserDataManager.GetProjectUsers(_projectId, true);

            //The orig. user cache must be evicted not to interfere with the new users.
            List<User> _evictedProjectUsers = new List<User>();
            foreach (User _projectUser in _projectUsers)
            {
                // Proxy users are evicted from the session and fetched again with Get, so the list
                // holds loaded User objects instead of the proxies returned by the project query.
                if (_projectUser is ILazyLoadProxy) //check for ilazy loadproxy. otherwise session won't allow us..
                {
                    s.Evict(_projectUser);
                    _evictedProjectUsers.Add(s.Get<User>(_projectUser.Id));
                }
                else
                {
                    _evictedProjectUsers.Add(_projectUser);
                }
            }

            _projectUsers = _evictedProjectUsers;

            if (_projectUsers.Count > 0)
            {
                foreach (User _user in _projectUsers)
                {
                    // The comparison is exact and case-sensitive. Leading or trailing spaces in
                    // the cell prevent a match unless the caller trimmed them: multi-user values
                    // are trimmed, while Owner and AssignedTo values are not.
                    if (_user.FullName == _userName)
                    {
                        _foundUserList.Add(_user);
                    }
                }

                // With several matches, the error is reported and null is returned, so no user is
                // picked.
                if (_foundUserList.Count > 1)
                {
                    _errorReport.AddNewErrorToReport(ImportErrorType.MoreThenOneUserWithName, _row, _col, _workSheetName,
                                                     _userName, propertyName, _importKeyColValue);
                }
                else if (_foundUserList.Count == 1)
                {
                    return _foundUserList[0];
                }
            }

            return null;
        }

        /// <summary>
        /// Saves the object through the manager for its type. If the returned object has a non-zero
        /// Id not yet listed, it records that Id in the return object and the object under its key
        /// text. The returned object replaces the local one, so the dictionary holds what the
        /// manager returned.
        /// </summary>
        private static void SaveItem(ObjectType _objectType, aquaBaseObject _object, UserRightsInProject _operationRights, bool _finishEditMode, ImportReturnObject _importReturnObject, Dictionary<string, aquaThinBaseObject> _dictPrepareForImportDependencies, string _objectKeyColValue)
        {
            switch (_objectType)
            {
                case ObjectType.Requirement:
                    // Requirements are saved through a call that takes the user and session ids;
                    // the other types take the rights object.
                    _object = ServerRequirementManager.SaveRequirementReacquire((Requirement)_object, true, _operationRights.UserId, _operationRights.SessionId);

                    // An Id of 0 is treated as not saved, so such an object is neither counted nor
                    // added to the dictionary.
                    if (_object.Id != 0 && !_importReturnObject.ImportedRequirementIds.Contains(_object.Id))
                    {
                        _importReturnObject.ImportedRequirementIds.Add(_object.Id);
                        AddSavedObjectToGivenDict(_object, _objectKeyColValue, _dictPrepareForImportDependencies);
                    }

                    break;
                case ObjectType.Defect:
                    _object = ServerDefectManager.Save((Defect)_object, _finishEditMode, _operationRights);

                    if (_object.Id != 0 && !_importReturnObject.ImportedDefectIds.Contains(_object.Id))
                    {
                        _importReturnObject.ImportedDefectIds.Add(_object.Id);
                        AddSavedObjectToGivenDict(_object, _objectKeyColValue, _dictPrepareForImportDependencies);
                    }

                    break;
                case ObjectType.TestCase:
                    _object = ServerTestCaseManager.Save((TestCase)_object, _finishEditMode, _operationRights, true);

                    if (_object.Id != 0 && !_importReturnObject.ImportedTestCaseIds.Contains(_object.Id))
                    {
                        _importReturnObject.ImportedTestCaseIds.Add(_object.Id);
                        AddSavedObjectToGivenDict(_object, _objectKeyColValue, _dictPrepareForImportDependencies);
                    }

                    break;
                case ObjectType.TestScenario:
                    _object = ServerTestScenarioManager.SaveTestScenario((TestScenario)_object, true, _operationRights, true);

                    if (_object.Id != 0 && !_importReturnObject.ImportTestScenarioIds.Contains(_object.Id))
                    {
                        _importReturnObject.ImportTestScenarioIds.Add(_object.Id);
                        AddSavedObjectToGivenDict(_object, _objectKeyColValue, _dictPrepareForImportDependencies);
                    }

                    break;
                default:
                    break;
            }


        }

        /// <summary>
        /// Stores objects under their import-key text. A null key is skipped, and an existing key
        /// keeps its first object. For example, a requirement with key '7' followed by a test case
        /// with key '7' leaves only the requirement, so the test case cannot be a dependency target
        /// or a test job.
        /// </summary>
        private static void AddSavedObjectToGivenDict(aquaBaseObject _object, string _objectKeyColValue, Dictionary<string, aquaThinBaseObject> _dictPrepareForImportDependencies)
        {
            if (_objectKeyColValue != null && !_dictPrepareForImportDependencies.ContainsKey(_objectKeyColValue))
            {
                _dictPrepareForImportDependencies.Add(_objectKeyColValue, _object);
            }
        }

        /// <summary>
        /// For each saved object, reads its dependency cell, a ';'-separated list of import keys,
        /// from the first sheet that yields one, in the order requirement, defect, test case, test
        /// scenario. Each listed key that names a saved object produces a Duplication dependency,
        /// stored only if none exists between the two ids in either direction. For example, key
        /// 'R1' with cell 'R2;TC5' links R1 to R2 and to TC5 when both were saved.
        /// </summary>
        private static void CreateDependenciesForAllObjectType(Dictionary<string, aquaThinBaseObject> _dictPrepareForImportDependencies, ImportSettings _settings, ImportReturnObject _importReturnObject)
        {
            string[] arrDependencies = null;
            foreach (var _item in _dictPrepareForImportDependencies)
            {
                // The sheet lookups run in this order for every object whatever its type, and the
                // first non-null result wins.
                arrDependencies = ImportHelper.GetSpecialFieldEntriesFromWorkSheet(_settings.RequirementWorkSheet, _settings.ImportFieldsRequirement, _item, _settings.RequirementImportKey, _settings.StartRowNumber, _importReturnObject.ErrorReport.CultureInfo, ImportSpecialFieldItemType.Dependendy, ';');

                if (arrDependencies == null)
                {
                    arrDependencies = ImportHelper.GetSpecialFieldEntriesFromWorkSheet(_settings.DefectWorkSheet, _settings.ImportFieldsDefect, _item, _settings.DefectImportKey, _settings.StartRowNumber, _importReturnObject.ErrorReport.CultureInfo, ImportSpecialFieldItemType.Dependendy, ';');
                }

                if (arrDependencies == null)
                {
                    arrDependencies = ImportHelper.GetSpecialFieldEntriesFromWorkSheet(_settings.TestCaseWorkSheet, _settings.ImportFieldsTestCase, _item, _settings.TestCaseImportKey, _settings.StartRowNumber, _importReturnObject.ErrorReport.CultureInfo, ImportSpecialFieldItemType.Dependendy, ';');
                }

                if (arrDependencies == null)
                {
                    arrDependencies = ImportHelper.GetSpecialFieldEntriesFromWorkSheet(_settings.TestScenarioWorkSheet, _settings.ImportFieldsTestScenario, _item, _settings.TestScenarioImportKey, _settings.StartRowNumber, _importReturnObject.ErrorReport.CultureInfo, ImportSpecialFieldItemType.Dependendy, ';');
                }

                // An object whose dependency cell yields nothing on any sheet gets no
                // dependencies.
                if (arrDependencies != null)
                {
                    foreach (var _depValue in arrDependencies)
                    {
                        // Listed keys that match no saved object are ignored without an error.
                        foreach (string _key in _dictPrepareForImportDependencies.Keys)
                        {
                            if (_depValue == _key)
                            {
                                try
                                {
                                    Dependency _dep = new Dependency();
                                    _dep.ItemA = _item.Value;
                                    _dep.ItemB = _dictPrepareForImportDependencies[_key];
                                    // Dependencies created here are always of type Duplication,
                                    // and both items are flagged as having a dependency before the
                                    // existence check.
                                    _dep.DependencyType = DependencyType.Duplication;
                                    _dep.ItemA.HasDependency = true;
                                    _dep.ItemB.HasDependency = true;
                                    // The bidirectional check stops a reverse listing, such as R2
                                    // listing R1 after R1 listed R2, from creating a second
                                    // dependency.
                                    if (DependencyDataManager.GetDependenciesByItemsBidirectional(_dep.ItemA.Id,_dep.ItemB.Id).Count == 0) 
                                    {
                                        ServerDependencyManager.SaveDependencyWithoutHasDependency(_dep);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failing dependency is logged and skipped, so the remaining
                                    // dependencies are still processed and the import continues.
                                    _Log.Error("Insert dependendy failed!", ex);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the queued name and value pairs in column order; entries with a null name are
        /// skipped.
        /// </summary>
        private static void SetPropertyValues(aquaBaseObject _object, IList<KeyValuePair<String, ImportCellValueHolder>> _values, IReportItemResolver _resolver, ImportErrorReport _errorReport, string _importKeyColValue)
        {
            foreach (var _item in _values)
            {
                if (_item.Key != null)
                {
                    SetPropertyValue(_object, _item, _errorReport, _resolver, _importKeyColValue);
                }
            }
        }

        /// <summary>
        /// Converts one cell to the property's type and sets it through
        /// BaseObjectRawPropertyHelper. The conversion is chosen first by the property's
        /// PropertyAttribute (multi field values, multi users), then by its type: string, decimal,
        /// nullable DateTime, int or User; any other type is reported as unhandled. Parse failures
        /// add an error with the cell's row, column and worksheet and leave the property unchanged.
        /// </summary>
        private static void SetPropertyValue(aquaBaseObject _object, KeyValuePair<String, ImportCellValueHolder> _value, ImportErrorReport _errorReport, IReportItemResolver _resolver, string _importKeyColValue)
        {
            CultureInfo _currentCulture = _errorReport.CultureInfo;

            string _propertyName = _value.Key;

            ImportCellValueHolder _holder = _value.Value;

            //import timespan form name
            if (_propertyName == "ActualTimeSpan" || _propertyName == "EstimatedTimeSpan")
            {
                // For time spans, the localized unit names for days, minutes, months and weeks are
                // removed and the rest is trimmed; if the localized day name were 'days', '3 days'
                // would become '3', which the type-based conversion below then parses.
                string _cellValTemp = _holder.Value.ToString();

                _cellValTemp = _cellValTemp.Replace(TypeStringHelper.GetName(TimeUnit.Days, _currentCulture), "");
                _cellValTemp = _cellValTemp.Replace(TypeStringHelper.GetName(TimeUnit.Minutes, _currentCulture), "");
                _cellValTemp = _cellValTemp.Replace(TypeStringHelper.GetName(TimeUnit.Months, _currentCulture), "");
                _cellValTemp = _cellValTemp.Replace(TypeStringHelper.GetName(TimeUnit.Weeks, _currentCulture), "");

                _cellValTemp = _cellValTemp.Trim();

                _holder.Value = _cellValTemp;
            }

            // The type is found through the helper, while the attribute below is read by
            // reflection from the object's runtime type.
            Type _theType = BaseObjectRawPropertyHelper.GetPropertyType(_object, _propertyName);

            //get prop attribute
            PropertyInfo pi = _object.GetType().GetProperty(_propertyName);
            PropertyAttribute _attPropertyValidation = null;
            Attribute[] attributes = (Attribute[])pi.GetCustomAttributes(true);

            // If several PropertyAttributes were present, the last one in the returned array would
            // be used.
            for (int i = 0; i < attributes.Length; i++)
            {
                Attribute attr = attributes[i];
                PropertyAttribute aa = attr as PropertyAttribute;

                if (aa != null)
                {
                    _attPropertyValidation = aa;
                }
            }

            // For multi field values, each name is matched against the project template's field
            // value set for this object type and property, and the matching ids are joined with
            // ';'. For example, names 'High' and 'Low' with ids 4 and 9 give '4;9'. Unknown names
            // are dropped without an error.
            if (_attPropertyValidation != null && _attPropertyValidation.PropertyType == AquaElementPropertyType.MultiFieldValueSet)
            {
                string cellValueFieldValues = _holder.Value.ToString();

                string[] values = _resolver.ParseMultiValues(cellValueFieldValues);
                string setStringValues = "";

				FieldValueSet set = FieldValueHelper.GetFieldValueSetForObjectTypeAndPropertyName(_resolver.GetProjectTemplate(), _object.ObjectType, _propertyName);

				// An empty value set is reported only for a cell that is neither blank nor '0'.
				if (set.FieldValues.Count > 0)
				{
					foreach (string val in values)
					{
						// Names are trimmed before lookup.
						FieldValue fv = set.GetValueByName(val.Trim());

						if (fv != null)
						{
							if (setStringValues.Length > 0)
								setStringValues += ";";

							setStringValues += fv.Id;
						}
					}
				}
				else if (_holder.Value.ToString().Trim() != string.Empty && _holder.Value.ToString().Trim() != "0")
				{
					_errorReport.AddNewErrorToReport(ImportErrorType.NoPreDefValuesFound, _holder.RowNumber, _holder.ColumnNumber, _holder.WorkSheetName, _holder.Value.ToString(), _propertyName, _importKeyColValue);
				}

                // When nothing matched, null is written, so the property is cleared rather than
                // set to an empty string.
                if (setStringValues == "")
                {
                    setStringValues = null;
                }

                BaseObjectRawPropertyHelper.SetRawPropertyValue(_object, new KeyValuePair<String, Object>(_propertyName, (Object)setStringValues), _resolver);

                return;
            }
            else if (_attPropertyValidation != null && _attPropertyValidation.PropertyType == AquaElementPropertyType.MultiUserSet)
            {
                // For multi users, each name is trimmed and resolved with GetUserByUserName, and
                // the user ids are joined with ';' in the same way. Unknown names are skipped;
                // ambiguous ones are reported by the lookup.
                string cellValueFieldValues = _holder.Value.ToString();

                string[] values = _resolver.ParseMultiValues(cellValueFieldValues);
                string setStringValues = "";

                foreach (string val in values)
                {
                    User user = GetUserByUserName(val.Trim(), _object.ProjectId, _errorReport, _holder.RowNumber, _holder.ColumnNumber, _holder.WorkSheetName, _propertyName, _importKeyColValue);

                    if (user != null)
                    {
                        if (setStringValues.Length > 0)
                            setStringValues += ";";

                        setStringValues += user.Id;
                    }
                }

                if (setStringValues == "")
                {
                    setStringValues = null;
                }

                BaseObjectRawPropertyHelper.SetRawPropertyValue(_object, new KeyValuePair<String, Object>(_propertyName, (Object)setStringValues), _resolver);

                return;

            }
            else if (_theType == typeof(string))
            {
                // Description and CustomText properties come in pairs with a plain text twin;
                // other strings are set as given.
                string _singleValue = _holder.Value.ToString();

                //carefully made - for HTML 
                if (_propertyName == "Description")
                {

                    // A value is taken as RTF only if, after trimming, it starts with the RTF
                    // header and ends with '}'; it is then stored untrimmed and decoded for the
                    // plain text twin. Otherwise the text is the plain version and is RTF-encoded
                    // for the rich property.
                    if (_singleValue.Trim().StartsWith("{\\rtf") && _singleValue.Trim().EndsWith("}"))
                    {
                        BaseObjectRawPropertyHelper.SetRawPropertyValue(_object, new KeyValuePair<String, Object>(_propertyName, (Object)_singleValue), _resolver);
                        BaseObjectRawPropertyHelper.SetRawPropertyValue(_object, new KeyValuePair<String, Object>("PlainTextDescription", (Object)RtfHelper.RtfDecode(_singleValue.Trim())), _resolver);
                    }
                    else
                    {
                        BaseObjectRawPropertyHelper.SetRawPropertyValue(_object, new KeyValuePair<String, Object>("PlainTextDescription", (Object)_singleValue), _resolver);
                        BaseObjectRawPropertyHelper.SetRawPropertyValue(_object, new KeyValuePair<String, Object>(_propertyName, (Object)RtfHelper.RtfEncode(_singleValue, true)), _resolver);
                    }
                }
                else if (_propertyName.Trim().StartsWith("CustomText"))
                {
                    // The plain twin's name replaces 'Text' with 'PlainText', so CustomText3
                    // becomes CustomPlainText3.
                    if (_singleValue.Trim().StartsWith("{\\rtf") && _singleValue.Trim().EndsWith("}"))
                    {
                        BaseObjectRawPropertyHelper.SetRawPropertyValue(_object, new KeyValuePair<String, Object>(_propertyName, (Object)_singleValue), _resolver);
                        BaseObjectRawPropertyHelper.SetRawPropertyValue(_object, new KeyValuePair<String, Object>(_propertyName.Replace("Text", "PlainText"), (Object)RtfHelper.RtfDecode(_singleValue.Trim())), _resolver);
                    }
                    else
                    {
                        BaseObjectRawPropertyHelper.SetRawPropertyValue(_object, new KeyValuePair<String, Object>(_propertyName.Replace("Text", "PlainText"), (Object)_singleValue), _resolver);
                        BaseObjectRawPropertyHelper.SetRawPropertyValue(_object, new KeyValuePair<String, Object>(_propertyName, (Object)RtfHelper.RtfEncode(_singleValue, true)), _resolver);
                    }
                }
                else
                {
                    BaseObjectRawPropertyHelper.SetRawPropertyValue(_object, new KeyValuePair<String, Object>(_propertyName, (Object)_singleValue), _resolver);
                }
            }
            else if (_theType == typeof(decimal))
            {
                decimal _val;
                // Parsed with NumberStyles.Number in the report culture, so with a culture that
                // uses ',' as decimal separator, '1.234,5' reads as 1234.5.
                if (decimal.TryParse(_holder.Value.ToString(), NumberStyles.Number, _currentCulture.NumberFormat, out _val))
                {
                    BaseObjectRawPropertyHelper.SetRawPropertyValue(_object, new KeyValuePair<String, Object>(_propertyName, (Object)_val), _resolver);
                }
                else
                {
                    _errorReport.AddNewErrorToReport(ImportErrorType.NoDecimalValue, _holder.RowNumber, _holder.ColumnNumber, _holder.WorkSheetName, _holder.Value.ToString(), _propertyName, _importKeyColValue);
                }
            }
            else if (_theType == typeof(DateTime?))
            {
                DateTime _val;
                // Tried first as date text in the report culture, then as an OLE Automation serial
                // number such as 45000.5; that number is parsed with the current thread culture,
                // because no culture is passed.
                if (DateTime.TryParse(_holder.Value.ToString(), _currentCulture.DateTimeFormat, DateTimeStyles.None, out _val))
                {
                    BaseObjectRawPropertyHelper.SetRawPropertyValue(_object, new KeyValuePair<String, Object>(_propertyName, (Object)_val), _resolver);
                }
                else
                {
                    double _oaDate;
                    if (double.TryParse(_holder.Value.ToString(), out _oaDate))
                    {
                        if (FlxDateTime.TryFromOADate(_oaDate, false, out _val))
                        {
                            BaseObjectRawPropertyHelper.SetRawPropertyValue(_object, new KeyValuePair<String, Object>(_propertyName, (Object)_val), _resolver);
                        }
                        else
                        {
                            _errorReport.AddNewErrorToReport(ImportErrorType.NoDateTimeValue, _holder.RowNumber, _holder.ColumnNumber, _holder.WorkSheetName, _holder.Value.ToString(), _propertyName, _importKeyColValue);

                        }
                    }
                    else
                    {
                        _errorReport.AddNewErrorToReport(ImportErrorType.NoDateTimeValue, _holder.RowNumber, _holder.ColumnNumber, _holder.WorkSheetName, _holder.Value.ToString(), _propertyName, _importKeyColValue);

                    }
                }
            }
            else if (_theType == typeof(int))
            {
                // Int properties backed by a field value set take the cell as a value name. An
                // unknown name or an empty set leaves the property unchanged without an error, and
                // the numeric path below is not tried.
                if (BaseObjectRawPropertyHelper.IsFieldValueSetProperty(_object, _propertyName))
                {
                    FieldValueSet set = FieldValueHelper.GetFieldValueSetForObjectTypeAndPropertyName(_resolver.GetProjectTemplate(), _object.ObjectType, _propertyName);

                    if (set.FieldValues.Count > 0)
                    {
                        FieldValue value = set.GetValueByName(_holder.Value.ToString());

                        if (value != null)
                        {
                            BaseObjectRawPropertyHelper.SetRawPropertyValue(_object, new KeyValuePair<String, Object>(_propertyName, (Object)value.Id), _resolver);
                        }
                    }

                    return;
                }

                int _val;
                // Other ints use NumberStyles.Any in the report culture, so signs and group
                // separators are accepted; a failure is reported with the NoDecimalValue error
                // type.
                if (int.TryParse(_holder.Value.ToString(), NumberStyles.Any, _currentCulture.NumberFormat, out _val))
                {
                    BaseObjectRawPropertyHelper.SetRawPropertyValue(_object, new KeyValuePair<String, Object>(_propertyName, (Object)_val), _resolver);
                }
                else
                {
                    _errorReport.AddNewErrorToReport(ImportErrorType.NoDecimalValue, _holder.RowNumber, _holder.ColumnNumber, _holder.WorkSheetName, _holder.Value.ToString(), _propertyName, _importKeyColValue);
                }
            }
            else if (_theType == typeof(User)) //special case - user - can be multiselect...
            {
                // The value is passed on as it is: for Owner and AssignedTo it was already
                // replaced by a User or null in GetPropertyListAndSetPropertyValue.
                BaseObjectRawPropertyHelper.SetRawPropertyValue(_object, new KeyValuePair<String, Object>(_propertyName, (Object)_holder.Value), _resolver);
            }
            else
            {
                // Any other property type is reported once per cell and not set.
                _errorReport.AddNewErrorToReport(ImportErrorType.UnhandlebleTypologyException, _holder.RowNumber, _holder.ColumnNumber, _holder.WorkSheetName, _holder.Value.ToString(), _propertyName, _importKeyColValue);

            }
        }
        /// <summary>
        /// The logger.
        /// </summary>
        private static ILog _Log = LogManager.GetLogger(typeof(ServerImportManager));


    }
}
