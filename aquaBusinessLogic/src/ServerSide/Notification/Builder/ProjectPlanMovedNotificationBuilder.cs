/*
 * Builds the notification for a project plan moved between folders, filling before and after path
 * tags in addition to the base project plan tags.
 */
using System.Text;
using aqua.Dto.ProjectPlan;
using aqua.Dto.Notification;
using aqua.Interfaces;
using aqua.Dto;
using aqua.Fields;
using System.Globalization;

namespace aqua.BusinessLogic.ServerSide.Notification.Builder
{
    internal class ProjectPlanMovedNotificationBuilder : AbstractProjectPlanNotificationBuilder
  {
    private string _OldFolderPath;
    private string _NewFolderPath;

    /// <summary>
    /// The new folder path is passed to the base as the plan's path, so the base path tag shows
    /// where the plan is now. The old path appears only through the path_before tag.
    /// </summary>
    public ProjectPlanMovedNotificationBuilder(NotificationTemplate _notificationTemplate, aqua.Dto.ProjectPlan.ProjectPlan _projectPlan, string _editor, string _oldFolderPath, string _newFolderPath)
      : base(_notificationTemplate, _projectPlan, _newFolderPath, _editor)
    {
      _OldFolderPath = _oldFolderPath;
      _NewFolderPath = _newFolderPath;

    }

    protected override void ProcessTags(StringBuilder _subject, StringBuilder _body, CultureInfo _culture)
    {
      base.ProcessTags(_subject, _body, _culture);

      // Base tags are processed first. Subject tags are then matched in raw form, and body tags in
      // their HTML-escaped form, with the values going through ReplaceTextEncodeHTML.
      ReplaceTextAsIs(_subject, "<path_before>", _OldFolderPath);
      ReplaceTextEncodeHTML(_body, "&lt;path_before&gt;", _OldFolderPath);
      ReplaceTextAsIs(_subject, "<path_after>", _NewFolderPath);
      ReplaceTextEncodeHTML(_body, "&lt;path_after&gt;", _NewFolderPath);
    }
  }
}
