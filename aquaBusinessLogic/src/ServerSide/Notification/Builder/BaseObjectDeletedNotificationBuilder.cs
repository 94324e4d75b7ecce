/*
 * Builds the notification for a deleted base object; it adds no tags of its own, so only the
 * inherited base object tags and the common tags are replaced.
 */
using System.Globalization;
using System.Text;

using aqua.Dto;
using aqua.Dto.Notification;

namespace aqua.BusinessLogic.ServerSide.Notification.Builder
{
  class BaseObjectDeletedNotificationBuilder : AbstractBaseObjectNotificationBuilder
  {
    public BaseObjectDeletedNotificationBuilder(NotificationTemplate _notificationTemplate, aquaThinBaseObject _baseObject, string _path, string _editor)
      : base(_notificationTemplate, _baseObject, _path, _editor)
    {
    }

    protected override void ProcessTags(StringBuilder _subject, StringBuilder _body, CultureInfo _culture)
    {
      base.ProcessTags(_subject, _body, _culture);
    }
  }
}
