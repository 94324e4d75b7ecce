using System.Collections.Generic;
using System.Drawing;
using aqua.Dto.Agile;
using aqua.Dto.Attachments;
using aqua.Dto.Customization;

namespace aqua.Dto.Reports
{
    /// <summary>
    /// Turns the ids and enum values of report items into display texts (names of field values, folders,
    /// users, statuses) for a project and culture. The server sets one on a report before its items are read.
    /// </summary>
    public interface IReportItemResolver
    {
        string GetFolderName(int _projectId, int _folderId);
        string GetFolderPath(int _projectId, int _folderId);
        string GetRelativeFolderPath(int _projectId, int _folderId, int _baseProjectId, int _baseFolderId);
        string GetValueName(int _valueId);
        string GetTestStepTypeName(StepType _stepType);
        string GetTestJobExecutionStatusName(TestJobExecutionStatus _status);
        string GetTestStepExecutionStatusName(TestStepExecutionStatus _status);
        string GetEnclosureTypeName(EnclosureType _type);
        string GetTimeUnitName(TimeUnit _unit);
        string GetRequirementCoverageName(RequirementCoverage _coverage);
        string GetTestCaseExecutionStatusName(TestCaseRunStatus? _executionStatus);
        string GetTestScenarioExecutionStatusName(TestScenarioRunStatus? _executionStatus);
        string GetHierarchyStatusName(HierarchyStatus _status);
        ProjectTemplate GetProjectTemplate();
        string GetUserName(User _u);
        string GetSprintName(Sprint _s);
        string HandlePictures(string _text, IList<ScreenShotInfo> _screenShots, bool _useRealPictures);
        Image GetScreenshotByHashcode(string _hashcode);
        string GetUserNameById(int _userId);
        string GetDependencyType(DependencyType _type, bool _reverse);
        string FormatMultiValues(IList<int> _params);
        IList<int> ParseMultiValues(string _param);
        string GetFieldPropertyNameByBaseObjectPropertyName(ObjectType _type, string _propertyName);
        string GetTitleByByBaseObjectPropertyName(ObjectType _objectType, string _boPropertyName);
    }
}
