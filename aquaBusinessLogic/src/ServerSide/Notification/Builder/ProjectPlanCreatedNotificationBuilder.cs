/*
 * Builds the notification for a newly created project plan; it adds no tags of its own, so the
 * subject and body hold only what the project plan base builder fills in.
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
  internal class ProjectPlanCreatedNotificationBuilder : AbstractProjectPlanNotificationBuilder
  {
    public ProjectPlanCreatedNotificationBuilder(NotificationTemplate _notificationTemplate, aqua.Dto.ProjectPlan.ProjectPlan _projectPlan, string _path, string _editor)
      : base(_notificationTemplate, _projectPlan, _path, _editor)
    {

    }

    /// <summary>
    /// Adds nothing beyond the base tag processing.
    /// </summary>
    protected override void ProcessTags(StringBuilder _subject, StringBuilder _body, CultureInfo _culture)
    {
      base.ProcessTags(_subject, _body, _culture);
    }
  }
} //end of namespace aqua.BusinessLogic.ServerSide.Notification.Builder
