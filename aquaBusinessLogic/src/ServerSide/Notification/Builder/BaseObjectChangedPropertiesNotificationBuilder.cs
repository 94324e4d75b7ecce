/*
 * Builds the notification for changed properties of a base object. It fills the body tag
 * &lt;details&gt; with HTML that ChangedPropertiesNotificationHelper makes from the history
 * entry's changed elements.
 */
using System.Globalization;
using System.Text;
using aqua.Dto;
using aqua.Dto.Customization;
using aqua.Dto.History;
using aqua.Dto.Notification;
using aqua.Fields;

namespace aqua.BusinessLogic.ServerSide.Notification.Builder
{
  class BaseObjectChangedPropertiesNotificationBuilder : AbstractBaseObjectNotificationBuilder
  {
    private HistoryEntry _HistoryEntry;
    private ProjectTemplate _ProjectTemplate;

    private ReferenceFieldSet _RFS;

    public BaseObjectChangedPropertiesNotificationBuilder(NotificationTemplate _notificationTemplate, aquaThinBaseObject _baseObject, string _path, string _editor,
      HistoryEntry _historyEntry, ProjectTemplate _projectTemplate)
      : base(_notificationTemplate, _baseObject, _path, _editor)
    {
      _ProjectTemplate = _projectTemplate;
      // The ReferenceFieldSet is built once from the project template and is passed to the helper
      // together with that template.
      _RFS = new ReferenceFieldSet(_ProjectTemplate);
      _HistoryEntry = _historyEntry;
    }

    protected override void ProcessTags(StringBuilder _subject, StringBuilder _body, CultureInfo _culture)
    {
      base.ProcessTags(_subject, _body, _culture);

      string _text = ChangedPropertiesNotificationHelper.GetHtmlDetailsOfChangedElements(_HistoryEntry.ChangedElements, _ProjectTemplate, _RFS, _BaseObject.ObjectType, _Culture);

      // Inserted without encoding, since the helper's result is used as HTML.
      ReplaceTextAsIs(_body, "&lt;details&gt;", _text);
    }
  }
}
