/*
 * Builds the notification for a status change of a base object, adding the old and new status
 * texts to the inherited tags.
 */
using System.Globalization;
using System.Text;

using aqua.Dto;
using aqua.Dto.Notification;

namespace aqua.BusinessLogic.ServerSide.Notification.Builder
{
  class BaseObjectStatusChangedNotificationBuilder : AbstractBaseObjectNotificationBuilder
  {
    private string _OldStatus;
    private string _NewStatus;

    public BaseObjectStatusChangedNotificationBuilder(NotificationTemplate _notificationTemplate, aquaThinBaseObject _baseObject, string _path, string _editor, 
      string _oldStatus, string _newStatus)
      : base(_notificationTemplate, _baseObject, _path, _editor)
    {
      _OldStatus = _oldStatus;
      _NewStatus = _newStatus;
    }

    protected override void ProcessTags(StringBuilder _subject, StringBuilder _body, CultureInfo _culture)
    {
      base.ProcessTags(_subject, _body, _culture);

      // The status strings are inserted as given, plain in the subject and HTML-encoded in the
      // body, after the base tags have been replaced.
      ReplaceTextAsIs(_subject, "<status_before>", _OldStatus);
      ReplaceTextEncodeHTML(_body, "&lt;status_before&gt;", _OldStatus);

      ReplaceTextAsIs(_subject, "<status_after>", _NewStatus);
      ReplaceTextEncodeHTML(_body, "&lt;status_after&gt;", _NewStatus);
    }
  }
}
