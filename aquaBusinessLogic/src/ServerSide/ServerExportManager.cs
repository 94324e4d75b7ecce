using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;

using FlexCel.Core;
using FlexCel.XlsAdapter;

using log4net;

using aqua.BusinessLogic.ServerSide.Util;
using aqua.BusinessLogic.Reports;
using aqua.DataAccess;
using aqua.DataAccess.Reports;
using aqua.Dto;
using aqua.Dto.Attachments;
using aqua.Dto.Customization;
using aqua.Dto.Export;
using aqua.Dto.Reports;
using aqua.Dto.RightsManagement;
using aqua.Dto.Utils;
using aqua.Utils;

namespace aqua.BusinessLogic.ServerSide
{
    /// <summary>
    /// Writes the selected objects of one project into a four-sheet workbook with a fixed order: 1
    /// requirements, 2 defects, 3 test cases, 4 test scenarios. Sheet numbers are used as literals
    /// throughout, so that order must not change.
    /// </summary>
    public class ServerExportManager : IServerExportManager
    {
        //  Get the logger for logging purposes
        private static readonly ILog _Log = LogManager.GetLogger(typeof(ServerExportManager));

        private readonly IAttachmentDataManager _attachmentDataManager;
        private readonly IReportDataManager _reportDataManager;

        /// <summary>
        /// Both managers are used per item: attachments for the Attachment field, reports to fetch
        /// each object type.
        /// </summary>
        public ServerExportManager(IAttachmentDataManager attachmentDataManager, IReportDataManager reportDataManager)
        {
            _attachmentDataManager = attachmentDataManager;
            _reportDataManager = reportDataManager;
        }

        public List<ExportFile> ExportToFile(ExportOptions _options, UserRightsInCustomer _operationRights)
        {
            List<string> _fileNameList = new List<string>();
            IList<HostedFileInfo> _rqHostedFileInfoList = new List<HostedFileInfo>();
            IList<HostedFileInfo> _defectHostedFileInfoList = new List<HostedFileInfo>();
            IList<HostedFileInfo> _tcHostedFileInfoList = new List<HostedFileInfo>();
            IList<HostedFileInfo> _tsHostedFileInfoList = new List<HostedFileInfo>();

            // The user record is needed only for the header's user name.
            User _user = UserDataManager.GetUserInfo(_operationRights.UserId, false);
            bool _notAllObjectTypeExported = false;

            //-----------------START-----------------------
            /*
             * Create and initializes a new Excel file with 4 seets.   
             * Seets are named with the singular name of the object types.
             * 
             * */
            XlsFile _xlsFile = new XlsFile(true);
            //Initialize the sheets.
            InitializesXlsFile(_xlsFile, _options);
            //-----------------------END-------------------

            ReportOptions _reportOptions = new ReportOptions();
            // One ReportOptions instance is shared by all four sheets. Each branch sets only its
            // own sub-options on it.
            _reportOptions.ProjectId = _options.ProjectId;
            _reportOptions.FolderId = _options.FolderId;
            _reportOptions.Recursive = _options.Recursive;

            IDictionary<int, IList<aquaThinBaseObject>> _dependencyMapping = null;


            // The mapping is built only when some exported type lists the DependentRequirements
            // field. The DependentRequirements case reads _dependencyMapping directly, so this
            // condition must cover every field list the export loops read.
            if ((_options.ExportDefect && _options.DefectExportFields != null && _options.DefectExportFields.Any(a => a is ExportSpecialField && ((ExportSpecialField)a).Type == SpecialFieldType.DependentRequirements)) ||
                (_options.ExportRequirement && _options.RequirementExportFields != null && _options.RequirementExportFields.Any(a => a is ExportSpecialField && ((ExportSpecialField)a).Type == SpecialFieldType.DependentRequirements)) ||
                (_options.ExportTestCase && _options.TestCaseExportFields != null && _options.TestCaseExportFields.Any(a => a is ExportSpecialField && ((ExportSpecialField)a).Type == SpecialFieldType.DependentRequirements)) ||
                (_options.ExportTestScenario && _options.TestScenarioExportFields != null && _options.TestScenarioExportFields.Any(a => a is ExportSpecialField && ((ExportSpecialField)a).Type == SpecialFieldType.DependentRequirements)))
            {
                // Built once from all selected ids, so one lookup table serves every sheet.
                DependencyMapping _dependencyMapper = new DependencyMapping(_options.ObjectIds);
                _dependencyMapping = _dependencyMapper.GetMapping();
            }

            //--------------- Requirements---------------------
            /*
             * Checks if is in options the requirement has to be exported. If so verifies the given rights.
             * And retreives the requirement items from DB with the GetReport() method, and until there are requirement
             * items in the report's item list goes though on them and every value of the exportable fields value 
             * wrote in the excel file.
             * 
             * */
            if (_options.ExportRequirement && _options.RequirementExportFields != null && _options.RequirementExportFields.Count > 0)
            {
                if (_operationRights.AllowViewContentAnySubfolder(_reportOptions.ProjectId, _reportOptions.FolderId, ObjectType.Requirement) ==
                    PermissionCheckResult.Allowed)
                {
                    // FlexCel rows and columns are 1-based, and each sheet starts writing at its
                    // top-left cell.
                    int _row = 1;
                    int _col = 1;
                    // Sheet numbers here must match the order set in InitializesXlsFile.
                    _xlsFile.ActiveSheet = 1;

                    RequirementReportOptions _requirementOptions = new RequirementReportOptions();
                    _requirementOptions.IncludeDescription = true;
                    _reportOptions.RequirementOptions = _requirementOptions;
                    RequirementReport _requirementReport = _reportDataManager.GetReport(_reportOptions, _requirementOptions, _options.ObjectIds, _operationRights.UserId);
                    // The resolver is attached before any field of the report is read.
                    _requirementReport.Resolver = new ServerExportItemResolver(_reportOptions.ProjectId, _options.CultureName);
                    
                    if (_options.IncludeHeader)
                    {
                        WriteExportFileHeader(_xlsFile, _row, _col, _options, _user);
                        _row = _row + 3;
                        _col = 1;
                    }

                    if (_options.IncludeFieldName)
                    {
                        WriteExportFileDisplayName(_xlsFile, _row, _col, _options.RequirementExportFields, null, _options);
                        _row++;
                        _col = 1;
                    }

                    // Items from another project, and items in folders the user may not view, are
                    // skipped without notice. A sheet can therefore hold fewer rows than ObjectIds
                    // has entries.
                    foreach (RequirementReportItem _reqItem in _requirementReport.Requirements)
                    {
                        //Check if the requirement object exists in the project that's specified in the report object.
                        if (_reqItem.Requirement.ProjectId == _options.ProjectId)
                        {
                            aquaThinBaseObject thinObject = _reqItem.Requirement;
                            if (_operationRights.AllowViewContent(thinObject.ProjectId, thinObject.ProjectFolderId,
                                thinObject.ObjectType) == PermissionCheckResult.Allowed)
                            {
                                // The return value is not used here. Requirement rows never hold a
                                // multi-row block, because the sub-item cases only expand for test
                                // cases, defects and test scenarios. Each requirement therefore
                                // takes exactly one row.
                                WriteEveryExportableFieldInXlsFile(_xlsFile,
                                    _options.RequirementExportFields,
                                    _reqItem,
                                    typeof(RequirementReportItem),
                                    _row,
                                    _col,
                                    _options,
                                    _reqItem.Id,
                                    _fileNameList,
                                    _rqHostedFileInfoList,
                                    _dependencyMapping);
                                    
                                _row++;
                                _col = 1;
                            }
                        }
                    }
                }
                else
                {
                    // The sheet stays visible but empty, because visibility follows only the
                    // Export flags. The denial is reported to the caller only through this flag.
                    _notAllObjectTypeExported = true;
                }
            }
            //----------------Defects-------------------
            /*
             * This piece of code does the same routine as exporting the requirements does.
             * */
            if (_options.ExportDefect && _options.DefectExportFields != null && _options.DefectExportFields.Count > 0)
            {
                if (_operationRights.AllowViewContentAnySubfolder(_reportOptions.ProjectId, _reportOptions.FolderId, ObjectType.Defect) ==
                    PermissionCheckResult.Allowed)
                {
                    int _row = 1;
                    int _col = 1;
                    _xlsFile.ActiveSheet = 2;
                    DefectReportOptions _defectOptions = new DefectReportOptions();
                    _defectOptions.IncludeDescription = true;
                    _reportOptions.DefectOptions = _defectOptions;
                    DefectReport _defectReport = _reportDataManager.GetReport(_reportOptions, _defectOptions, _options.ObjectIds, _operationRights.UserId);
                    _defectReport.Resolver = new ServerExportItemResolver(_reportOptions.ProjectId, _options.CultureName);
                    if (_options.IncludeHeader)
                    {
                        WriteExportFileHeader(_xlsFile, _row, _col, _options, _user);
                        _row = _row + 3;
                        _col = 1;
                    }

                    if (_options.IncludeFieldName)
                    {
                        WriteExportFileDisplayName(_xlsFile, _row, _col, _options.DefectExportFields, _options.EnclosureProperties, _options);
                        _row++;
                    }

                    // The column is reset even when the returned column from the title row is
                    // discarded.
                    _col = 1;

                    foreach (DefectReportItem _deItem in _defectReport.Defects)
                    {
                        //Check if the defect object exists in the project that's specified in the report object.
                        if (_deItem.Defect.ProjectId == _options.ProjectId)
                        {
                            aquaThinBaseObject thinObject = _deItem.Defect;
                            if (_operationRights.AllowViewContent(thinObject.ProjectId, thinObject.ProjectFolderId,
                                thinObject.ObjectType) == PermissionCheckResult.Allowed)
                            {
                                _row = WriteEveryExportableFieldInXlsFile(_xlsFile,
                                    _options.DefectExportFields,
                                    _deItem,
                                    typeof(DefectReportItem),
                                    _row,
                                    _col, _options,
                                    _deItem.Id,
                                    _fileNameList,
                                    _defectHostedFileInfoList,
                                    _dependencyMapping);
                                // The returned row is the one after the last sub-item row, so a
                                // multi-row item is followed by one empty row. Example: a defect
                                // at row 5 with two enclosures fills rows 5 and 6 and returns 7.
                                // This increment then puts the next defect at row 8.
                                _row++;
                                _col = 1;
                            }
                        }
                    }
                }
                else
                {
                    _notAllObjectTypeExported = true;
                }
            }
            //---------------TestCase--------------------------
            /*This piece of code does the same routine as exporting the requirements does.
             * 
             * In case of TestStep object is a list in testcase object and this list can not be seen
             * in the XlsFile formatted in normal way. So TestStep objects have to occupy more cells.
             * This satuation is handled in "WriteEveryExportableFieldInXlsFile" function.
             * The example of this case is the next:
             * At coordinateof the 1-1 cell a TestCase object with properties: Id, Description. And the 
             * TestCase object has 1 TestStep property with the properties: Id, Description, ExpectedResults
             * the data will be written so the Id and Description will be written in the cell: (0,0),
             * and (0,1) and the Id property's textbut for TestStep will go to the (0,1) but this is occupied with the 
             * TestCase objec'ts Description property, so TestStep's Id will be in the (0,2) cell next to this will be shown 
             * the TestSteps ExpectedResult property's text.
            */
            if (_options.ExportTestCase && _options.TestCaseExportFields != null && _options.TestCaseExportFields.Count > 0)
            {
                if (_operationRights.AllowViewContentAnySubfolder(_reportOptions.ProjectId, _reportOptions.FolderId, ObjectType.TestCase) ==
                    PermissionCheckResult.Allowed)
                {
                    int _row = 1;
                    int _col = 1;
                    _xlsFile.ActiveSheet = 3;
                    TestCaseReportOptions _testCaseOptions = new TestCaseReportOptions();
                    // Steps are requested so the report items can carry the rows the TestSteps
                    // field writes. Without steps, that field writes nothing for the item.
                    _testCaseOptions.IncludeTestSteps = true;
                    _testCaseOptions.IncludeDescription = true;
                    _reportOptions.TestCaseOptions = _testCaseOptions;
                    TestCaseReport _testCaseReport = _reportDataManager.GetReport(_reportOptions, _testCaseOptions, _options.ObjectIds, _operationRights.UserId);
                    _testCaseReport.Resolver = new ServerExportItemResolver(_reportOptions.ProjectId, _options.CultureName);
                    if (_options.IncludeHeader)
                    {
                        WriteExportFileHeader(_xlsFile, _row, _col, _options, _user);
                        _row = _row + 3;
                        _col = 1;
                    }

                    if (_options.IncludeFieldName)
                    {
                        // The assignment is overwritten just below. Each data row restarts at
                        // column 1.
                        _col = WriteExportFileDisplayName(_xlsFile, _row, _col, _options.TestCaseExportFields, _options.TestStepProperties, _options);
                        _row++;
                    }

                    _col = 1;

                    foreach (TestCaseReportItem _deItem in _testCaseReport.TestCases)
                    {
                        //Check if the testcase object exists in the project that's specified in the report object.
                        if (_deItem.TestCase.ProjectId == _options.ProjectId)
                        {
                            aquaThinBaseObject thinObject = _deItem.TestCase;
                            if (_operationRights.AllowViewContent(thinObject.ProjectId, thinObject.ProjectFolderId,
                                    thinObject.ObjectType) == PermissionCheckResult.Allowed)
                            {
                                _row = WriteEveryExportableFieldInXlsFile(_xlsFile,
                                    _options.TestCaseExportFields,
                                    _deItem,
                                    typeof(TestCaseReportItem),
                                    _row,
                                    _col,
                                    _options,
                                    _deItem.Id,
                                    _fileNameList,
                                    _tcHostedFileInfoList,
                                    _dependencyMapping);
                                _row++;
                                _col = 1;
                            }
                        }
                    }
                }
                else
                {
                    _notAllObjectTypeExported = true;
                }
            }
            //------------------TestScenario-----------------
            /*This piece of code does the same routine as exporting the requirements does.
             * 
            */
            if (_options.ExportTestScenario && _options.TestScenarioExportFields != null && _options.TestScenarioExportFields.Count > 0)
            {
                if (_operationRights.AllowViewContentAnySubfolder(_reportOptions.ProjectId, _reportOptions.FolderId, ObjectType.TestScenario) ==
                                    PermissionCheckResult.Allowed)
                {
                    int _row = 1;
                    int _col = 1;

                    _xlsFile.ActiveSheet = 4;
                    TestScenarioReportOptions _testScenarioOptions = new TestScenarioReportOptions();
                    // Test jobs are requested for the TestJobs field. Descriptions are not
                    // requested for scenarios.
                    _testScenarioOptions.IncludeTestJobs = true;
                    _reportOptions.TestScenarioOptions = _testScenarioOptions;
                    TestScenarioReport _testScenarioReport = _reportDataManager.GetReport(_reportOptions, _testScenarioOptions, _options.ObjectIds, _operationRights.UserId);
                    _testScenarioReport.Resolver = new ServerExportItemResolver(_reportOptions.ProjectId, _options.CultureName);
                    if (_options.IncludeHeader)
                    {
                        WriteExportFileHeader(_xlsFile, _row, _col, _options, _user);
                        _row = _row + 3;
                        _col = 1;
                    }

                    if (_options.IncludeFieldName)
                    {
                        _col = WriteExportFileDisplayName(_xlsFile, _row, _col, _options.TestScenarioExportFields, _options.TestJobsProperties, _options);
                        _row++;
                    }
                    _col = 1;

                    foreach (TestScenarioReportItem _deItem in _testScenarioReport.TestScenarios)
                    {
                        //Check if the test scenario object exists in the project that's specified in the report object.
                        if (_deItem.TestScenario.ProjectId == _options.ProjectId)
                        {
                            aquaThinBaseObject thinObject = _deItem.TestScenario;
                            if (_operationRights.AllowViewContent(thinObject.ProjectId, thinObject.ProjectFolderId,
                                    thinObject.ObjectType) == PermissionCheckResult.Allowed)
                            {
                                _row = WriteEveryExportableFieldInXlsFile(_xlsFile,
                                    _options.TestScenarioExportFields,
                                    _deItem,
                                    typeof(TestScenarioReportItem),
                                    _row,
                                    _col,
                                    _options,
                                    _deItem.Id,
                                    _fileNameList,
                                    _tsHostedFileInfoList,
                                    _dependencyMapping);
                                _row++;
                                _col = 1;
                            }
                        }
                    }
                }
                else
                {
                    _notAllObjectTypeExported = true;
                }
            }

            List<ExportFile> _exportFileList = new List<ExportFile>();
            // Must run after all four sheets are filled. It reads DataLostDuringExport, which the
            // cell writers set on _options while writing.
            FillExportFileList(_xlsFile, _exportFileList, _options.DefaultExportFileFormat, _options, _rqHostedFileInfoList, _defectHostedFileInfoList, _tcHostedFileInfoList, _tsHostedFileInfoList, _notAllObjectTypeExported);
            return _exportFileList;
        }


        /// <summary>
        /// Each header entry takes one column, with its label on _row and its value on the row
        /// below. _row is restored after each entry, so all labels share one row.
        /// </summary>
        private static void WriteExportFileHeader(XlsFile _xlsFile, int _row, int _col, ExportOptions _options, User _user)
        {
            //Get the culture info from the given key
            CultureInfo _currentCulture = CultureInfoHelper.GetCulture(_options.CultureName);

            
            /*
             * Where should we display some export file information.
            */
            if (_options.IncludeHeader)
            {
                //The creation date will be displayed on the top of the column that we stand on and a row below.
                if (_options.ShowDate)
                {
                    _xlsFile.SetCellValue(_row, _col, UtilStrings.ResourceManager.GetString("Date", _currentCulture));
                    _row++;
                    // DateTime.ToString() uses the thread's culture at this point. _currentCulture
                    // only selects the label text.
                    _xlsFile.SetCellValue(_row, _col, DateTime.Now.ToString());
                    _col++;
                    _row--;
                }

                //The project name will be displayed on the top of the column that we stand on and a row below.
                if (_options.ShowProjectName)
                {
                    string _projectName = ProjectDataManager.GetProjectNameById(_options.ProjectId);
                    _xlsFile.SetCellValue(_row, _col, UtilStrings.ResourceManager.GetString("ProjectName", _currentCulture));
                    _row++;
                    _xlsFile.SetCellValue(_row, _col, _projectName);
                    _col++;
                    _row--;
                }

                //The name of user who exports the default will be displayed on the top of the column that we stand on and a row below.
                if (_options.ShowUserName)
                {
                    _xlsFile.SetCellValue(_row, _col, UtilStrings.ResourceManager.GetString("ExportBy", _currentCulture));
                    _row++;
                    _xlsFile.SetCellValue(_row, _col, _user.FullName);
                    _col++;
                    _row--;
                }

                //The export setting name will be displayed on the top of the column that we stand on and a row below.
                if (_options.ShowExportSetting)
                {
                    _xlsFile.SetCellValue(_row, _col, UtilStrings.ResourceManager.GetString("ExportSettingName", _currentCulture));
                    _row++;
                    _xlsFile.SetCellValue(_row, _col, _options.Name);
                    _col++;
                    _row--;
                }

                //The nuber of exported items will be displayed on the top of the column that we stand on and a row below.
                if (_options.ShowNumberOfExportedItems)
                {
                    _xlsFile.SetCellValue(_row, _col, UtilStrings.ResourceManager.GetString("NumberOfExportedItems", _currentCulture));
                    _row++;
                    // This counts the selected ids, including items later skipped by the project
                    // or rights checks.
                    _xlsFile.SetCellValue(_row, _col, _options.ObjectIds.Count);
                    _col++;
                    _row--;
                }

                //The culture name will be displayed on the top of the column that we stand on and a row below.
                if (_options.ShowCultureName && _options.CultureName != null)
                {
                    _xlsFile.SetCellValue(_row, _col, UtilStrings.ResourceManager.GetString("CultureName", _currentCulture));
                    _row++;
                    _xlsFile.SetCellValue(_row, _col, _options.CultureName);
                    _col++;
                    _row--;
                }

                //The free text will be displayed a row below the column that we stand on.
                if (_options.ShowFreeText && _options.FreeText != null)
                {
                   
                    // Free text has no label. It is written only in the value row, in the next
                    // free column.
                    _row++;
                    
                    _xlsFile.SetCellValue(_row, _col, _options.FreeText);
                    _col++;
                    _row--;

                }
               
            }
        }


        /// <summary>
        /// Builds the result: one workbook for Xls, or one CSV per selected type, each with the
        /// attachments of its sheet.
        /// </summary>
        private static void FillExportFileList(XlsFile xlsFile, List<ExportFile> exportFileList, ExportImportFileFormat _fFormat, ExportOptions _options, IList<HostedFileInfo> _rqHostedFileInfoList, IList<HostedFileInfo> _defectHostedFileInfoList, IList<HostedFileInfo> _tcHostedFileInfoList, IList<HostedFileInfo> _tsHostedFileInfoList, bool _notAllObjectTypeExported)
        {

            // Returns an empty list when no type was selected for export, so nothing is saved.
            if (CheckAllSheetVisible(xlsFile) == TXlsSheetVisible.Hidden)
            {
                return;
            }
            switch (_fFormat)
            {
                case ExportImportFileFormat.Xls:
                    /*  A FlexCel file is more or less a memory file, but outside a 
                         * TFlexCelImgExport (or another image exporter) we don't have a easy way
                         * of accessing the data in it. So we need to save to a stream and read the file as an
                         * array of bytes to save it to the client db.
                         *
                         * Create a new memory stream and save the file in it as a xls file.
                         * The date will be written in an ExportFile object with a byte
                         * array.
                         */

                    MemoryStream _xlsMemStream = new MemoryStream();
                    // Saved in the binary Xls format. Its per-cell character limit is what
                    // WriteRtfOrPlainTextInExcel guards against.
                    xlsFile.Save(_xlsMemStream, TFileFormats.Xls);

                    //Seek method sets the current position to the given argument
                    _xlsMemStream.Seek(0, SeekOrigin.Begin);

                    ExportFile _xlsFile = new ExportFile();
                    _xlsFile.FileData = _xlsMemStream.ToArray();
                    _xlsFile.FileFormat = ExportImportFileFormat.Xls;
                    // The Xls result carries the attachments of all four sheets in one list. The
                    // CSV files each carry only their own list.
                    _xlsFile.Attachments = PrepareForSaveAttachmentsInExportFile(_rqHostedFileInfoList, _defectHostedFileInfoList, _tcHostedFileInfoList, _tsHostedFileInfoList);
                    _xlsFile.NotAllObjectTypeExported = _notAllObjectTypeExported;
                    _xlsFile.ExcelCellSizeLimitCausesDataLost = _options.DataLostDuringExport;

                    exportFileList.Add(_xlsFile);

                    break;
                case ExportImportFileFormat.Csv:
                    /*  
                     * The Csv export is time costing . During the tests if we had selected all his properties
                     * and the data was in all data table, the export took nearly 3 minutes. Because of this 
                     * we add only the required files, with the checkAllSheetVisible method.
                    */
                    if (_options.ExportRequirement)
                    {
                        ExportFile _rqCsvFile = CreateCsvFileData(xlsFile, 1, ObjectType.Requirement);
                        _rqCsvFile.Attachments = _rqHostedFileInfoList;
                        _rqCsvFile.NotAllObjectTypeExported = _notAllObjectTypeExported;
                        exportFileList.Add(_rqCsvFile);
                    }
                    if (_options.ExportDefect)
                    {
                        ExportFile _defectCsvFile = CreateCsvFileData(xlsFile, 2, ObjectType.Defect);
                        _defectCsvFile.Attachments = _defectHostedFileInfoList;
                        _defectCsvFile.NotAllObjectTypeExported = _notAllObjectTypeExported;
                        exportFileList.Add(_defectCsvFile);

                    }
                    if (_options.ExportTestCase)
                    {
                        ExportFile _tcCsvFile = CreateCsvFileData(xlsFile, 3, ObjectType.TestCase);
                        _tcCsvFile.Attachments = _tcHostedFileInfoList;
                        _tcCsvFile.NotAllObjectTypeExported = _notAllObjectTypeExported;
                        exportFileList.Add(_tcCsvFile);

                    }
                    if (_options.ExportTestScenario)
                    {
                        ExportFile _tsCsvFile = CreateCsvFileData(xlsFile, 4, ObjectType.TestScenario);
                        _tsCsvFile.Attachments = _tsHostedFileInfoList;
                        _tsCsvFile.NotAllObjectTypeExported = _notAllObjectTypeExported;
                        exportFileList.Add(_tsCsvFile);

                    }

                    break;
                default:
                    break;

            }

        }

        /// <summary>
        /// Prepare to save attachments in the Export File table. We need to put files in one list
        /// item, because the primary key for this table is the *projectId* and the *exportFileType*.
        /// To make a distinction between attachments (because they have the same file name in different folders)
        /// the worksheet name will be put in front of the attachment name.
        /// </summary>
        /// <param name="_rqHostedFileInfoList"></param>
        /// <param name="_defectHostedFileInfoList"></param>
        /// <param name="_tcHostedFileInfoList"></param>
        /// <param name="_tsHostedFileInfoList"></param>
        /// <returns></returns>
        private static IList<HostedFileInfo> PrepareForSaveAttachmentsInExportFile(IList<HostedFileInfo> _rqHostedFileInfoList, IList<HostedFileInfo> _defectHostedFileInfoList, IList<HostedFileInfo> _tcHostedFileInfoList, IList<HostedFileInfo> _tsHostedFileInfoList)
        {
            // Order is requirements, defects, test cases, test scenarios, and duplicates are kept.
            List<HostedFileInfo> _retValue = new List<HostedFileInfo>();
            FillHostedFileInfoList(_retValue, _rqHostedFileInfoList);
            FillHostedFileInfoList(_retValue, _defectHostedFileInfoList);
            FillHostedFileInfoList(_retValue, _tcHostedFileInfoList);
            FillHostedFileInfoList(_retValue, _tsHostedFileInfoList);
            return _retValue;
        }

        /// <summary>
        /// Appends every entry of _fromList to _targetList in order. _fromList must not be null.
        /// </summary>
        private static void FillHostedFileInfoList(IList<HostedFileInfo> _targetList, IList<HostedFileInfo> _fromList)
        {
            if (_fromList.Count > 0)
            {
                foreach (HostedFileInfo _attach in _fromList)
                {
                    _targetList.Add(_attach);
                }
            }
        }

        /// <summary>
        /// Returns Visible as soon as any of the four sheets is visible. The active sheet is left
        /// at the last one checked, so callers must set ActiveSheet before writing.
        /// </summary>
        private static TXlsSheetVisible CheckAllSheetVisible(XlsFile xlsFile)
        {
            xlsFile.ActiveSheet = 1;
            if (xlsFile.SheetVisible == TXlsSheetVisible.Visible)
            {
                return xlsFile.SheetVisible;
            }
            xlsFile.ActiveSheet = 2;
            if (xlsFile.SheetVisible == TXlsSheetVisible.Visible)
            {
                return xlsFile.SheetVisible;
            }
            xlsFile.ActiveSheet = 3;
            if (xlsFile.SheetVisible == TXlsSheetVisible.Visible)
            {
                return xlsFile.SheetVisible;
            }
            xlsFile.ActiveSheet = 4;
            if (xlsFile.SheetVisible == TXlsSheetVisible.Visible)
            {
                return xlsFile.SheetVisible;
            }
            return TXlsSheetVisible.Hidden;
        }

        /// <summary>
        /// Sheet names are localized with the export culture. Visibility here is the only input to
        /// CheckAllSheetVisible and to which CSV files are produced.
        /// </summary>
        private static void InitializesXlsFile(XlsFile _xlsFile, ExportOptions _options)
        {
            //Get the culture info from the given key
            CultureInfo _currentCulture = CultureInfoHelper.GetCulture(_options.CultureName);

            //A new file will be created in the xls file wich is going to be exported with 4 sheets.
            _xlsFile.NewFile(4);
            //Active sheet is the first sheet.
            _xlsFile.ActiveSheet = 1;
            //The sheet name is the name of the objects that we make the export of like (requirement, defect...)
            _xlsFile.SheetName = ImportExportExtensions.GetWorksheetName(ObjectType.Requirement, _currentCulture);
            _xlsFile.ActiveSheet = 2;
            _xlsFile.SheetName = ImportExportExtensions.GetWorksheetName(ObjectType.Defect, _currentCulture);
            _xlsFile.ActiveSheet = 3;
            _xlsFile.SheetName = ImportExportExtensions.GetWorksheetName(ObjectType.TestCase, _currentCulture);
            _xlsFile.ActiveSheet = 4;
            _xlsFile.SheetName = ImportExportExtensions.GetWorksheetName(ObjectType.TestScenario, _currentCulture);

            /*
            * Here decides it whether it needs to export a worksheet for the current sheet or not.
            * It depends on the given options object's requirement fields. If the exportRequirement
            * is false no worksheet's going to be exported.
            * */
            SetObjectSheetVisible(1, _options.ExportRequirement, _xlsFile);
            SetObjectSheetVisible(2, _options.ExportDefect, _xlsFile);
            SetObjectSheetVisible(3, _options.ExportTestCase, _xlsFile);
            SetObjectSheetVisible(4, _options.ExportTestScenario, _xlsFile);
        }

        /// <summary>
        /// Leaves _activeSheetNr as the active sheet.
        /// </summary>
        private static void SetObjectSheetVisible(int _activeSheetNr, bool _show, XlsFile _xlsFile)
        {
            _xlsFile.ActiveSheet = _activeSheetNr;
            if (_show)
            {
                _xlsFile.SheetVisible = TXlsSheetVisible.Visible;
            }
            else
            {
                _xlsFile.SheetVisible = TXlsSheetVisible.Hidden;
            }
        }

        //Create a csv file data from a given worksheet and the save method parameters
        private static ExportFile CreateCsvFileData(XlsFile _xlsFile, int _activeSheetNr, ObjectType _objectType)
        {
            /*
            * A FlexCel file is more or less a memory file, but outside a 
            * TFlexCelImgExport (or another image exporter) we don't have a easy way
            * of accessing the data in it. So we need to save to a stream and read the file as an
            * array of bytes to save it to the client db.
            *
            * Create a new memory stream and save the active sheet in it as a csv file.
            * The date will be written in an ExportFile object with a byte
            * array.
            */

            MemoryStream _csvMemStream = new MemoryStream();
            // Text format saves only the active sheet, so it must be selected before Save.
            _xlsFile.ActiveSheet = _activeSheetNr;
            // Comma-separated and encoded with Encoding.Unicode, which is UTF-16 little-endian.
            _xlsFile.Save(_csvMemStream, TFileFormats.Text, ',', Encoding.Unicode);

            // ToArray copies the whole stream content whatever the current position.
            return new ExportFile { FileData = _csvMemStream.ToArray(), FileFormat = ExportImportFileFormat.Csv, ObjectType = _objectType };
        }



        /// <summary>
        /// Write the display names of the export fields. First writes the exportable fields and after the special ones.
        /// </summary>
        /// <param name="_xlsFile"></param>
        /// <param name="_row"></param>
        /// <param name="_col"></param>
        /// <param name="_exportList"></param>
        /// <param name="_specialFieldProperties"></param>
        /// <param name="_options"></param>
        private static int WriteExportFileDisplayName(XlsFile _xlsFile, int _row, int _col, IList<ExportField> _exportList, List<DisplayNameHolder> _specialFieldProperties, ExportOptions _options)
        {
            //Retruns a CultureInfo that isn't readonly. 
            CultureInfo _currentCulture = CultureInfoHelper.GetCulture(_options.CultureName);
            // Returns the column after the last title. Each sub-item field expands to one column
            // per entry of _specialFieldProperties. Example: fields Id, Name, TestSteps with three
            // step properties fill columns 1, 2 and 3-5, and 6 is returned.
            foreach (ExportField _field in _exportList)
            {
                // All three sub-item kinds take their titles from the single list the caller
                // passes for the sheet. A sub-item field therefore only matches its own sheet's
                // list.
                if (_field is ExportSpecialField && ((ExportSpecialField)_field).Type == SpecialFieldType.TestSteps)
                {
                    foreach (DisplayNameHolder _proper in _specialFieldProperties)
                    {
                        _xlsFile.SetCellValue(_row, _col, _proper.DisplayName);
                        _col++;
                    }
                    // continue skips the increment at the bottom, since the inner loop has already
                    // moved past the block.
                    continue;
                }
 
                if (_field is ExportSpecialField && ((ExportSpecialField)_field).Type == SpecialFieldType.Enclosures)
                {
                    foreach (DisplayNameHolder _proper in _specialFieldProperties)
                    {
                        _xlsFile.SetCellValue(_row, _col, _proper.DisplayName);
                        _col++;
                    }
                    continue;
                }

                if (_field is ExportSpecialField && ((ExportSpecialField)_field).Type == SpecialFieldType.TestJobs)
                {
                    foreach (DisplayNameHolder _proper in _specialFieldProperties)
                    {
                        _xlsFile.SetCellValue(_row, _col, _proper.DisplayName);
                        _col++;
                    }
                    continue;
                }

                else
                    _xlsFile.SetCellValue(_row, _col, _field.DisplayName);

                _col++;
            }
            return _col;
        }


        /// <summary>
        /// Writes one report item starting at (_row, _col), following the order of
        /// _exportFieldList, and returns the last row used. A sub-item block adds one row per
        /// sub-item.
        /// </summary>
        private int WriteEveryExportableFieldInXlsFile(XlsFile _xlsFile, IList<ExportField> _exportFieldList, ReportItem _reportItem, Type _itemType, int _row, int _col, ExportOptions _options, int _objectId, List<string> _attachmentList, IList<HostedFileInfo> _hostedFileInfoList, IDictionary<int, IList<aquaThinBaseObject>> _dependencyMapping)
        {
            // 0 means no sub-item block was written. It is replaced by _row at the end.
            int lastRow = 0;
            int _indexer = 0;
            // The caller's culture is saved so it can be restored after the item is written.
            CultureInfo _currentCulture = Thread.CurrentThread.CurrentCulture;

            
            try
            {
                // Values are turned into text with ToString(), so numbers and dates follow the
                // export culture while this item is written.
                Thread.CurrentThread.CurrentCulture = CultureInfoHelper.GetCulture(_options.CultureName);
            }
            catch (Exception _e)
            {
                if (_e is ArgumentException)
                {
                    throw new Exception("The given culture name is invalid.");
                }
                if (_e is ArgumentNullException)
                {
                    throw new Exception("The given culture name is null");
                }
                // Any other failure is only logged, and the item is written under the previous
                // culture.
                _Log.Error(_e.Message);
            }
 
            //_exportHolder is the current object that is exported in this rateration.
            //_itemType is the type of the current object.

            foreach (ExportField _field in _exportFieldList)
            {
                //Checks the type of the export field object.
                ExportPropField _propField = _field as ExportPropField;
                ExportSpecialField _specialField = _field as ExportSpecialField;
                if (_propField != null && _propField.Name != null)
                {

                    // The lookup is case-sensitive and limited to public properties of the report
                    // item type.
                    PropertyInfo _prop = _itemType.GetProperty(_propField.Name);
                    if (_prop != null)
                    {
                        //Invokes the properties get method invokation.
                        object _invokObject = _prop.GetGetMethod().Invoke(_reportItem, null);

                        //Checks whether the invoked object is not null.
                        if (_invokObject != null)
                        {
                            // Description may hold RTF, so it goes through the RTF or plain-text
                            // choice instead of ToString().
                            if (_propField.Name == "Description")
                            {
                                WriteRtfOrPlainTextInExcel(_options, _xlsFile, _prop, _itemType, _row, _col, _invokObject, _reportItem);
                            }
                            else
                                _xlsFile.SetCellValue(_row, _col, ConvertToExcelFormat(_invokObject.ToString()));
                        }
                    }
                    else
                    {
                        // The column is still consumed by the increment below, so later fields
                        // keep their title positions.
                        _Log.Error("Property with the name" + _propField.Name + "can not be found in report item.");
                    }
                }
                else if (_specialField != null)
                {
                    switch (_specialField.Type)
                    {
                        //Checks if the object that is given for export is an Attachment object. If so get it from the database.
                        case SpecialFieldType.Attachment:
                            // Attachments are fetched per item by its object id. Names in the cell
                            // are separated by ";", with no trailing separator.
                            IList<HostedFileInfo> _hostedFileInfoListHelper = _attachmentDataManager.GetHostedFileInfoByBaseObjectId(_objectId);
                            if (_hostedFileInfoListHelper != null && _hostedFileInfoListHelper.Count > 0)
                            {
                                StringBuilder _stringBuilder = new StringBuilder();
                                int _cnt = 0;

                                foreach (HostedFileInfo _hostFile in _hostedFileInfoListHelper)
                                {
                                    if (_attachmentList.Count > 0)
                                    {
                                        // _attachmentList is shared by every item and every sheet
                                        // of this export. A name already taken gets a numbered
                                        // suffix, and the chosen name is recorded in that list.
                                        _hostFile.FileName = CheckAndAddItem(_attachmentList, _hostFile.FileName, 1);
                                        _stringBuilder.Append(_hostFile.FileName);
                                        if (_cnt != _hostedFileInfoListHelper.Count - 1)
                                        {
                                            _stringBuilder.Append(";");
                                        }

                                    }
                                    else
                                    {
                                        _attachmentList.Add(_hostFile.FileName);
                                        _stringBuilder.Append(_hostFile.FileName);
                                        if (_cnt != _hostedFileInfoListHelper.Count - 1)
                                        {
                                            _stringBuilder.Append(";");
                                        }
                                    }
                                    _cnt++;
                                    // The prefix is applied after the cell text is built. The
                                    // sheet therefore lists the plain names, while the hosted file
                                    // entries carry the prefix. Example: object 42 with "a.txt"
                                    // becomes "attachment_42.a.txt". This changes the
                                    // HostedFileInfo objects returned by the data manager.
                                    _hostFile.FileName = "attachment_" + _objectId.ToString() + "." + _hostFile.FileName;
                                    _hostedFileInfoList.Add(_hostFile);
                                }
                                _xlsFile.SetCellValue(_row, _col, _stringBuilder.ToString());
                            }

                            break;

                        //Checks if the object that is given for export is a TraceUs and/or Traced From object. If so get it from the database.
                        case SpecialFieldType.DependentRequirements:

                            // Objects without an entry in the mapping leave the cell empty.
                            if (_dependencyMapping.Keys.Contains(_objectId))
                            {
                                IList<aquaThinBaseObject> _dependentsObject = _dependencyMapping[_objectId];

                                if (_dependentsObject != null && _dependentsObject.Count > 0)
                                {
                                    String _dependentsString = null;
                                    int _helpIndexer = 0;
                                    foreach (aquaThinBaseObject _dependentObjectsString in _dependentsObject)
                                    {

                                        if (_helpIndexer != _dependentsObject.Count - 1)
                                        {
                                            // Formatted ids are joined with ";" and no trailing
                                            // separator, for example "first;second".
                                            _dependentsString += _dependentObjectsString.FormattedId.ToString() + ";";
                                        }
                                        else
                                            _dependentsString += _dependentObjectsString.FormattedId.ToString();

                                        _helpIndexer++;
                                    }

                                    _xlsFile.SetCellValue(_row, _col, _dependentsString);
                                }
                            }

                            break;
                        //Gets the objects testcase
                        case SpecialFieldType.TestSteps:


                            // On any other report item type this cast yields null, and no step
                            // block is written.
                            TestCaseReportItem _testCaseObject = _reportItem as TestCaseReportItem;
                            //Sets the boolean to false.
                            bool _idExported = false;
                            //Sets the interger values to 0.
                            int _idPosition = 0;
                            int _testStepsPosition = 0;
                            int _def = 0;

                            if (_testCaseObject != null && _testCaseObject.TestSteps != null && _testCaseObject.TestSteps.Count > 0)
                            {
                                List<int> _rowAndColValue = new List<int>();

                                //Loops throug the testcase fields and check if any field is equal with TestStep field. If so sets the boolean value to true.
                                for (int _fieldHelperHelper = 0; _fieldHelperHelper < _exportFieldList.Count; _fieldHelperHelper++)
                                {
                                    ExportPropField _phelper = _exportFieldList[_fieldHelperHelper] as ExportPropField;
                                    ExportSpecialField _sphelper = _exportFieldList[_fieldHelperHelper] as ExportSpecialField;
                                    // Positions are 1-based. They remain 0 when the Id or
                                    // TestSteps field is absent, and the id is not repeated when
                                    // Id is absent.
                                    if (_phelper != null && _phelper.Name == "Id")
                                    {

                                        _idExported = true;
                                        _idPosition = _fieldHelperHelper + 1;
                                    }

                                    if (_sphelper != null && _sphelper.Type == SpecialFieldType.TestSteps)
                                    {
                                        _testStepsPosition = _fieldHelperHelper + 1;

                                    }
                                }
                                // _def is the Id field's 1-based position minus the sub-item
                                // field's. Example: fields Id, Name, TestSteps give 1 - 3 = -2.
                                // The step block starts in column 3, so the id is repeated in
                                // column 3 + (-2) = 1 on every step row.
                                _def = _idPosition - _testStepsPosition;


                                //If the currnet index plus 1 equals the size of current export list, then the row's going to be incremented.
                                if (_indexer == _exportFieldList.Count - 1)
                                {
                                    // Only when the block is the last field does _row move past
                                    // it. In both branches lastRow records the returned row for
                                    // the caller.
                                    _rowAndColValue = WriteTestStepsInExportFile(_options, _testCaseObject.TestSteps, _row, _col, _xlsFile, _idExported, _def, _objectId);
                                    if (_rowAndColValue != null)
                                    {
                                        _row = _rowAndColValue[0];
                                    }
                                }
                                //And stays behind, so the row's going to be 0
                                else
                                {
                                    _rowAndColValue = WriteTestStepsInExportFile(_options, _testCaseObject.TestSteps, _row, _col, _xlsFile, _idExported, _def, _objectId);

                                }

                                if (_rowAndColValue != null)
                                {
                                    // The returned column is that of the last step property. The
                                    // loop's _col++ then moves past the block, matching the title
                                    // row.
                                    _col = _rowAndColValue[1];
                                    lastRow = _rowAndColValue[0];
                                }
                            }
                            else _col = _col + 3;

                            break;
                        //Checks if the actual export item has a folder name container. If so get it.
                        case SpecialFieldType.FolderName:

                            // The folder path is written only for requirements. Other types leave
                            // the cell empty.
                            if (_reportItem is RequirementReportItem)
                            {
                                String _requirPath = ServerRequirementManager.ComputeRequirementPath(_objectId);
                                _xlsFile.SetCellValue(_row, _col, _requirPath);

                            }
                            break;
                        case SpecialFieldType.Enclosures:
                            DefectReportItem _defecteReportItem = _reportItem as DefectReportItem;
                            //Sets the boolean to false.
                            bool _idExport = false;
                            //Sets the interger values to 0.
                            int _idPos = 0;
                            int _enclosProp = 0;
                            int _defDef = 0;

                            if (_defecteReportItem != null && _defecteReportItem.Enclosures != null && _defecteReportItem.Enclosures.Count > 0)
                            {
                                //Loops throug the defect fields and check if any field is equal with Enclosures field.
                                for (int _fieldHelperHelper = 0; _fieldHelperHelper < _exportFieldList.Count; _fieldHelperHelper++)
                                {
                                    ExportPropField _phelper = _exportFieldList[_fieldHelperHelper] as ExportPropField;
                                    ExportSpecialField _sphelper = _exportFieldList[_fieldHelperHelper] as ExportSpecialField;
                                    if (_phelper != null && _phelper.Name == "Id")
                                    {

                                        _idExport = true;
                                        _idPos = _fieldHelperHelper + 1;
                                    }

                                    if (_sphelper != null && _sphelper.Type == SpecialFieldType.Enclosures)
                                    {
                                        _enclosProp = _fieldHelperHelper + 1; ;

                                    }
                                }
                                // Same position arithmetic as for test steps, with the Enclosures
                                // field in place of TestSteps.
                                _defDef = _idPos - _enclosProp;
                                List<int> _listHelper = new List<int>();


                                //If the currnet index plus 1 equals the size of current export list, then the row's going to be incremented.

                                if (_indexer == _exportFieldList.Count - 1)
                                {
                                    // Enclosure rows start on the defect's own row. Fields after
                                    // this one stay on that first row.
                                    _listHelper = WriteEnclosureToXlsFile(_options, _row, _col, _defecteReportItem.Enclosures, _xlsFile, _idExport, _defDef, _objectId);
                                    if (_listHelper != null)
                                    {
                                        _row = _listHelper[0];
                                    }
                                }

                                //And stays behind, so the row's going to be 0
                                else
                                {
                                    _listHelper = WriteEnclosureToXlsFile(_options, _row, _col, _defecteReportItem.Enclosures, _xlsFile, _idExport, _defDef, _objectId);

                                }
                                if (_listHelper != null)
                                {
                                    _col = _listHelper[1];
                                    lastRow = _listHelper[0];
                                }
                            }
                            else _col = _col + 3;
                            break;

                        case SpecialFieldType.TestJobs:
                            TestScenarioReportItem _testScenarioReportItem = _reportItem as TestScenarioReportItem;
                            //Sets the boolean to false.
                            bool _idExp = false;
                            int _idPosition_ = 0;
                            int _tstScn = 0;
                            int _defDe = 0;
                            if (_testScenarioReportItem != null && _testScenarioReportItem.TestJobs != null && _testScenarioReportItem.TestJobs.Count > 0)
                            {
                                //Loops throug the test scenario fields and check if any field is equal with TestJobs field.
                                for (int _fieldHelperHelper = 0; _fieldHelperHelper < _exportFieldList.Count; _fieldHelperHelper++)
                                {
                                    ExportPropField _phelper = _exportFieldList[_fieldHelperHelper] as ExportPropField;
                                    ExportSpecialField _sphelper = _exportFieldList[_fieldHelperHelper] as ExportSpecialField;
                                    if (_phelper != null && _phelper.Name == "Id")
                                    {

                                        _idExp = true;
                                        _idPosition_ = _fieldHelperHelper + 1;
                                    }

                                    if (_sphelper != null && _sphelper.Type == SpecialFieldType.TestJobs)
                                    {
                                        _tstScn = _fieldHelperHelper + 1;

                                    }
                                }
                                // Same position arithmetic as for test steps, with the TestJobs
                                // field in place of TestSteps.
                                _defDe = _idPosition_ - _tstScn;
                                List<int> _listHelper2 = new List<int>();
                                //If the currnet index plus 1 equals the size of current export list, then the row's going to be incremented.
                                if (_indexer == _exportFieldList.Count - 1)
                                {
                                    // Jobs are written in ascending Index order.
                                    _listHelper2 = WriteTestJobToXlsFile(_options, _row, _col, _testScenarioReportItem.TestJobs.OrderBy(a => a.Index).ToList(), _xlsFile, _idExp, _defDe, _objectId);
                                    if (_listHelper2 != null)
                                    {
                                        _row = _listHelper2[0];
                                    }
                                }
                                //And stays behind, so the row's going to be 0
                                else
                                {
                                    _listHelper2 = WriteTestJobToXlsFile(_options, _row, _col, _testScenarioReportItem.TestJobs.OrderBy(a => a.Index).ToList(), _xlsFile, _idExp, _defDe, _objectId);

                                }
                                if (_listHelper2 != null)
                                {
                                    _col = _listHelper2[1];
                                    lastRow = _listHelper2[0];
                                }
                            }
                            else _col = _col + 2;
                            break;
                        default:
                            break;
                    }
                }

                _col++;
                _indexer++;
            }
            // With no sub-item block, the item occupied only the current row.
            if (lastRow == 0)
            {
                lastRow = _row;
            }
            // Restored so the thread's culture is unchanged between items.
            Thread.CurrentThread.CurrentCulture = _currentCulture;
            return lastRow;
        }

        /// <summary>
        /// This function exports the Plain text or Rtf string in a xlsx format.
        /// </summary>
        /// <param name="_options"></param>
        /// <param name="_xlsFile"></param>
        /// <param name="_propInfo"></param>
        /// <param name="_itemType"></param>
        /// <param name="_row"></param>
        /// <param name="_col"></param>
        /// <param name="_invokObject"></param>
        /// <param name="_reportItem"></param>
        private static void WriteRtfOrPlainTextInExcel(ExportOptions _options, XlsFile _xlsFile, PropertyInfo _propInfo, Type _itemType, int _row, int _col, object _invokObject, object _reportItem)
        {
            // Without RTF export, the plain-text twin named by PropertyAttribute.PlainTextProperty
            // is written instead.
            if (!_options.ExportRTFData)
            {
                String _plainTextRef = "";

                // The first PropertyAttribute found decides.
                foreach (object _propInfoColl in _propInfo.GetCustomAttributes(true))
                {
                    PropertyAttribute _description = _propInfoColl as PropertyAttribute;
                    if (_description != null)
                    {
                        _plainTextRef = _description.PlainTextProperty;
                        break;
                    }
                }
                PropertyInfo _p = _itemType.GetProperty(_plainTextRef);
                // Nothing is written when no plain-text property is named or found, or when its
                // value is null.
                if (_p != null)
                {
                    object _plainText = _p.GetGetMethod().Invoke(_reportItem, null);
                    if (_plainText != null)
                    {
                        // 32767 characters is Excel's limit for one cell. For Xls output, longer
                        // text is not written at all, not truncated. The cell stays empty and the
                        // flag is set instead. CSV output has no such limit.
                        if (_options.DefaultExportFileFormat == ExportImportFileFormat.Xls && _plainText.ToString().Length > 32767)
                        {
                            // This sets a flag on the caller's options object, so it accumulates
                            // across all sheets. It is copied into the Xls result only after every
                            // sheet has been written.
                            _options.DataLostDuringExport = true;
                        }
                        else
                            _xlsFile.SetCellValue(_row, _col, ConvertToExcelFormat(_plainText.ToString()));
                        return;
                    }

                }
            }
            else
            {
                // RTF text is written as is, including "\r", without ConvertToExcelFormat.
                if (_options.DefaultExportFileFormat == ExportImportFileFormat.Xls && _invokObject.ToString().Length > 32767)
                {
                    _options.DataLostDuringExport = true;
                }
                else
                    _xlsFile.SetCellValue(_row, _col, _invokObject.ToString());
                return;
            }
       

        }

        /// <summary>
        /// Removes "\r", so CRLF line breaks become the "\n" breaks used inside a cell. Returns
        /// null for null.
        /// </summary>
        private static string ConvertToExcelFormat(string _t)
        {

            if (_t != null)
            {
                return _t.Replace("\r", "");
            }

            return null;
        }

        /// <summary>
        /// Writes one row per enclosure from _row down, one column per entry of
        /// EnclosureProperties. Returns [row after the last enclosure, column of its last
        /// property], or null for an empty list.
        /// </summary>
        private static List<int> WriteEnclosureToXlsFile(ExportOptions _options, int _row, int _col, List<EnclosureReportItem> _enclosureList, XlsFile _xlsFile, bool _exportedId, int _def, int _objectId, string _linkTo = null)
        {
            if (_enclosureList != null && _enclosureList.Count > 0)
            {
                int _colHelper = _col;
                foreach (EnclosureReportItem _item in _enclosureList)
                {
                    // Repeats the owning item's id on every enclosure row: to the left of the
                    // block when _def is negative, to the right when it is positive.
                    if (_exportedId)
                    {
                        if (_def > 0)
                        {
                            _xlsFile.SetCellValue(_row, _col + _def + 3, _objectId);
                        }
                        else if (_def < 0)
                        {
                            _xlsFile.SetCellValue(_row, _col + _def, _objectId);
                        }

                    }
                    foreach (DisplayNameHolder _itemProperty in _options.EnclosureProperties)
                    {

                        PropertyInfo _currenPropertyInfo = typeof(EnclosureReportItem).GetProperty(_itemProperty.Name);

                        if (_currenPropertyInfo != null)
                        {
                            //Invokes the properties get method invokation.
                            object _invokObject = _currenPropertyInfo.GetGetMethod().Invoke(_item, null);

                            //Checks whether the invoked object is not null.
                            if (_invokObject != null)
                            {
                                if (_itemProperty.Name == "Text")
                                {
                                    WriteRtfOrPlainTextInExcel(_options, _xlsFile, _currenPropertyInfo, typeof(EnclosureReportItem), _row, _col, _invokObject, _item);
                                    if (_linkTo != null)
                                    {
                                        // A hyperlink is added only when _linkTo is given.
                                        THyperLink _link = new THyperLink(THyperLinkType.LocalFile, _linkTo, _linkTo, null, null);
                                        _xlsFile.AddHyperLink(new TXlsCellRange(_row, _col, _row, _col), _link);
                                    }

                                }

                                else
                                    _xlsFile.SetCellValue(_row, _col, ConvertToExcelFormat(_invokObject.ToString()));
                            }
                        }
                        // Advances after every property but the last, so the final column is the
                        // block's last column. This compares references, not names.
                        if (_itemProperty != _options.EnclosureProperties[_options.EnclosureProperties.Count - 1])
                        {
                            _col++;
                        }
                    }
                    // The column is reset before each further enclosure. After the last one it
                    // stays at the block's end for the caller.
                    if (_item != _enclosureList[_enclosureList.Count - 1])
                        _col = _colHelper;
                    _row++;
                }
                List<int> _listHelper = new List<int>();
                _listHelper.Add(_row);
                _listHelper.Add(_col);
                return _listHelper;
            }
            return null;
        }

        /// <summary>
        /// Appends "(i)" until the name is not yet in the list, then records and returns it. The
        /// suffix goes after the extension. Example: with "a.txt" and "a.txt(1)" already listed,
        /// "a.txt" becomes "a.txt(1)", then "(1)" is replaced to give "a.txt(2)", which is added.
        /// </summary>
        private static string CheckAndAddItem(List<string> _list, string _item, int i)
        {

            if (_list.Contains(_item))
            {
                if (i == 1)
                {
                    _item += "(" + i + ")";
                }
                else if (i > 1)
                {
                    int all = i - 1;
                    // Locates the previous suffix so it can be replaced rather than stacked. A
                    // match at index 0 is not replaced.
                    all = _item.IndexOf("(" + all.ToString() + ")");
                    if (all > 0)
                    {
                        _item = _item.Remove(all);
                        _item += "(" + i + ")";
                    }

                }
                i++;
                return CheckAndAddItem(_list, _item, i);
            }
            else
            {
                _list.Add(_item);
                return _item;
            }
        }

        /// <summary>
        /// Writes one row per step from _row down, one column per entry of TestStepProperties.
        /// Returns [row after the last step, column of its last property], or null for an empty
        /// list.
        /// </summary>
        private static List<int> WriteTestStepsInExportFile(ExportOptions _options, List<TestStepReportItem> _testSteps, int _row, int _col, XlsFile _xlsFile, bool _exportedId, int _def, int _objectId, string _linkTo = null)
        {
            if (_testSteps != null && _testSteps.Count > 0)
            {
                int _colHelper = _col;
                foreach (TestStepReportItem _item in _testSteps)
                {
                    // Repeats the test case id on every step row, at a column derived from _def.
                    if (_exportedId)
                    {
                        if (_def > 0)
                        {
                            _xlsFile.SetCellValue(_row, _col + _def + 3, _objectId);
                        }
                        else if (_def < 0)
                        {
                            _xlsFile.SetCellValue(_row, _col + _def, _objectId);
                        }

                    }
                    foreach (DisplayNameHolder _itemProperty in _options.TestStepProperties)
                    {

                        PropertyInfo _currenPropertyInfo = typeof(TestStepReportItem).GetProperty(_itemProperty.Name);

                        if (_currenPropertyInfo != null)
                        {
                            //Invokes the properties get method invokation.
                            object _invokObject = _currenPropertyInfo.GetGetMethod().Invoke(_item, null);

                            //Checks whether the invoked object is not null.
                            if (_invokObject != null)
                            {
                                // Both step texts may hold RTF and use the same choice as
                                // Description.
                                if (_itemProperty.Name == "Description" || _itemProperty.Name == "ExpectedResults")
                                {
                                    WriteRtfOrPlainTextInExcel(_options, _xlsFile, _currenPropertyInfo, typeof(TestStepReportItem), _row, _col, _invokObject, _item);
                                    if (_linkTo != null)
                                    {
                                        THyperLink _link = new THyperLink(THyperLinkType.LocalFile, _linkTo, _linkTo, null, null);
                                        _xlsFile.AddHyperLink(new TXlsCellRange(_row, _col, _row, _col), _link);
                                    }

                                }

                                else
                                    _xlsFile.SetCellValue(_row, _col, ConvertToExcelFormat(_invokObject.ToString()));
                            }
                        }
                        if (_itemProperty != _options.TestStepProperties[_options.TestStepProperties.Count - 1])
                        {
                            _col++;
                        }
                    }
                    _row++;
                    if (_item != _testSteps[_testSteps.Count - 1])
                        _col = _colHelper;
                }
                List<int> _listHelper = new List<int>();
                _listHelper.Add(_row);
                _listHelper.Add(_col);
                return _listHelper;
            }
            return null;
        }

        /// <summary>
        /// Writes one row per test job, one column per entry of TestJobsProperties. Returns [row
        /// after the last job, column of its last property], or null for an empty list.
        /// </summary>
        private static List<int> WriteTestJobToXlsFile(ExportOptions _options, int _row, int _col, List<TestJobReportItem> _testJobs, XlsFile _xlsFile, bool _exportedId, int _def, int _objectId)
        {
            if (_testJobs != null && _testJobs.Count > 0)
            {
                int _colHelper = _col;
                foreach (TestJobReportItem _item in _testJobs)
                {
                    // Repeats the scenario id on every job row, at a column derived from _def.
                    if (_exportedId)
                    {
                        if (_def > 0)
                        {
                            _xlsFile.SetCellValue(_row, _col + _def + 2, _objectId);
                        }
                        else if (_def < 0)
                        {
                            _xlsFile.SetCellValue(_row, _col + _def, _objectId);
                        }

                    }
                    foreach (DisplayNameHolder _itemProperty in _options.TestJobsProperties)
                    {
                        PropertyInfo _currenPropertyInfo = typeof(TestJobReportItem).GetProperty(_itemProperty.Name);

                        if (_currenPropertyInfo != null)
                        {
                            object _invokObject = _currenPropertyInfo.GetGetMethod().Invoke(_item, null);
                            if (_invokObject != null)
                            {
                                // Job values are written as plain text, with no RTF handling and
                                // no length check.
                                _xlsFile.SetCellValue(_row, _col, ConvertToExcelFormat(_invokObject.ToString()));
                            }
                        }
                        if (_itemProperty != _options.TestJobsProperties[_options.TestJobsProperties.Count - 1])
                        {
                            _col++;
                        }
                    }
                    _row++;
                    if (_item != _testJobs[_testJobs.Count - 1])
                        _col = _colHelper;
                }
                List<int> _listHelper = new List<int>();
                _listHelper.Add(_row);
                _listHelper.Add(_col);
                return _listHelper;
            }
            return null;
        }

    }
}
