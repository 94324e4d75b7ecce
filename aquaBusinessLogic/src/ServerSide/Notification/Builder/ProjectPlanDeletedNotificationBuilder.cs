/*
 * Defines the notification for a deleted plan as a thin subclass that passes its inputs to the
 * plan builder base and adds nothing of its own.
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
  /// <summary>
  /// Notification for a deleted plan. Only the base class tags are filled.
  /// </summary>
  internal class ProjectPlanDeletedNotificationBuilder : AbstractProjectPlanNotificationBuilder
  {
    /// <summary>
    /// Keeps no state of its own and hands the path and editor to the base unchanged.
    /// </summary>
    public ProjectPlanDeletedNotificationBuilder(NotificationTemplate _notificationTemplate, aqua.Dto.ProjectPlan.ProjectPlan _projectPlan, string _path, string _editor)
      : base(_notificationTemplate, _projectPlan, _path, _editor)
    {

    }

    protected override void ProcessTags(StringBuilder _subject, StringBuilder _body, CultureInfo _culture)
    {
      // Without this call, none of the base class tags would be replaced.
      base.ProcessTags(_subject, _body, _culture);
    }
  }
}
