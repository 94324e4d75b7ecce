/*
 * Builds the notification for a status change of a project plan itself, adding old and new status
 * tags to those of the project plan base builder.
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
  internal class ProjectPlanStatusChangedNotificationBuilder : AbstractProjectPlanNotificationBuilder
  {
    private string _OldStatus;
    private string _NewStatus;

    public ProjectPlanStatusChangedNotificationBuilder(NotificationTemplate _notificationTemplate, aqua.Dto.ProjectPlan.ProjectPlan _projectPlan, string _path, string _editor, string _oldStatus, string _newStatus)
      : base(_notificationTemplate, _projectPlan, _path, _editor)
    {
      _OldStatus = _oldStatus;
      _NewStatus = _newStatus;
    }

    protected override void ProcessTags(StringBuilder _subject, StringBuilder _body, CultureInfo _culture)
    {
      base.ProcessTags(_subject, _body, _culture);

      // Each tag is replaced twice. It is matched in raw form in the subject, and in HTML-escaped
      // form in the body, where the value goes through ReplaceTextEncodeHTML.
      ReplaceTextAsIs(_subject, "<status_before>", _OldStatus);
      ReplaceTextEncodeHTML(_body, "&lt;status_before&gt;", _OldStatus);
      ReplaceTextAsIs(_subject, "<status_after>", _NewStatus);
      ReplaceTextEncodeHTML(_body, "&lt;status_after&gt;", _NewStatus);
    }
  }
}
