/*
 * Builds the notification for changed project plan properties by rendering the history entry's
 * changed elements as an HTML list and putting that list into the body's details tag.
 */
using System.Text;
using aqua.Dto.ProjectPlan;
using aqua.Dto.Notification;
using aqua.Interfaces;
using aqua.Dto;
using aqua.Fields;

using aqua.Dto.History.Elements;
using aqua.Dto.History;
using aqua.Utils;
using System.Globalization;

namespace aqua.BusinessLogic.ServerSide.Notification.Builder
{
    internal class ProjectPlanChangedPropertiesNotificationBuilder : AbstractProjectPlanNotificationBuilder
  {

    private HistoryEntry _HistoryEntry;

    public ProjectPlanChangedPropertiesNotificationBuilder(NotificationTemplate _notificationTemplate, aqua.Dto.ProjectPlan.ProjectPlan _projectPlan, string _path, string _editor, HistoryEntry _historyEntry)
      : base(_notificationTemplate, _projectPlan, _path, _editor)
    {
      _HistoryEntry = _historyEntry;
    }

    protected override void ProcessTags(StringBuilder _subject, StringBuilder _body, CultureInfo _culture)
    {
      base.ProcessTags(_subject, _body, _culture);

      // Null is passed for both the project template and the reference field set. The finished
      // HTML replaces the escaped details tag as it is, because the helper has already encoded the
      // values inside it. The subject gets no details.
      string __detailsString = ChangedPropertiesNotificationHelper.GetHtmlDetailsOfChangedElements(_HistoryEntry.ChangedElements, null, null, ObjectType.ProjectPlan, _Culture);
      ReplaceTextAsIs(_body, "&lt;details&gt;", __detailsString);

    }
  }
}
