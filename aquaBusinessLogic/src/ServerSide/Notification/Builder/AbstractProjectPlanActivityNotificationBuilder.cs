/*
 * Extends the project plan tags with the tags of one plan activity: its task name and its stage
 * gate role.
 */
using System.Globalization;
using System.Text;
using aqua.Dto.Notification;
using aqua.Dto.ProjectPlan;
using aqua.Utils;

namespace aqua.BusinessLogic.ServerSide.Notification.Builder
{
  abstract class AbstractProjectPlanActivityNotificationBuilder : AbstractProjectPlanNotificationBuilder
  {
    private ProjectPlanActivity _ProjectPlanActivity;

    public AbstractProjectPlanActivityNotificationBuilder(NotificationTemplate _notificationTemplate, ProjectPlan _projectPlan, string _path, string _editor, ProjectPlanActivity _projectPlanActivity)
      : base(_notificationTemplate, _projectPlan, _path, _editor)
    {
      _ProjectPlanActivity = _projectPlanActivity;
    }

    protected override void ProcessTags(StringBuilder _subject, StringBuilder _body, CultureInfo _culture)
    {
      // Plan and common tags are replaced first. The role text is localized with the template
      // culture, and in the body both the name and the role are HTML-encoded.
      base.ProcessTags(_subject, _body, _culture);

      ReplaceTextAsIs(_subject, "<task_name>", _ProjectPlanActivity.Name);
      ReplaceTextEncodeHTML(_body, "&lt;task_name&gt;", _ProjectPlanActivity.Name);

      ReplaceTextAsIs(_subject, "<task_role>", TypeStringHelper.GetName(_ProjectPlanActivity.StageGateRole, _culture));
      ReplaceTextEncodeHTML(_body, "&lt;task_role&gt;", TypeStringHelper.GetName(_ProjectPlanActivity.StageGateRole, _culture));

    }
  }
}
