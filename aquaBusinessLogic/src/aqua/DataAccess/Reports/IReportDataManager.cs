using System.Collections.Generic;
using aqua.Dto.Reports;
using aqua.Dto.Reports.Store;

namespace aqua.DataAccess.Reports
{
    /// <summary>
    /// Fetches the data of reports (per item type, for the folder of the options or for given items) and the
    /// stored report definitions. Implemented by <see cref="ReportDataManager"/>.
    /// </summary>
    public interface IReportDataManager
    {
        RequirementReport GetReport(ReportOptions _options, RequirementReportOptions _requirementReportOptions, int _userId);
        DefectReport GetReport(ReportOptions _options, DefectReportOptions _defectReportOptions, int _userId);
        TestCaseReport GetReport(ReportOptions _options, TestCaseReportOptions _testCaseReportOptions, int _userId);
        TestScenarioReport GetReport(ReportOptions _options, TestScenarioReportOptions _testScenarioReportOptions, int _userId);

        /// <summary>
        /// A null object list means the report covers the folder of the options instead of given items.
        /// </summary>
        RequirementReport GetReport(ReportOptions _options, RequirementReportOptions _requirementReportOptions, IList<int> _onlyTheseObjects, int _userId);
        DefectReport GetReport(ReportOptions _options, DefectReportOptions _defectReportOptions, IList<int> _onlyTheseObjects, int _userId);
        TestCaseReport GetReport(ReportOptions _options, TestCaseReportOptions _testCaseReportOptions, IList<int> _onlyTheseObjects, int _userId);
        TestScenarioReport GetReport(ReportOptions _options, TestScenarioReportOptions _testScenarioReportOptions, IList<int> _onlyTheseObjects, int _userId);

        IList<ReportDefinitionInfo> GetProjectReportDefinitions(int _projectId, int _currentUserId);
        IList<ReportDefinitionInfo> GetAllProjectReportDefinitions(int _projectId);
        ReportDefinition GetReportDefinition(int _id);
        ReportDefinitionInfo GetReportDefinitionInfo(int _id);
        IList<string> GetReportDefinitionNames(int _targetProjectId);
    }
}
