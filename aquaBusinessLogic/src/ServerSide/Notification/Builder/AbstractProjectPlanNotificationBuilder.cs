/*
 * Adds the tags shared by project plan notifications: id, type, last change time, editor, name,
 * path, a link and the description. Values go into the subject as plain text and into the body
 * HTML-encoded, except the link and the description, which are inserted as ready-made HTML.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.Net;
using System.Text;

using aqua.Dto;
using aqua.Dto.Notification;
using aqua.Dto.ProjectPlan;
using aqua.Utils;

using log4net;

namespace aqua.BusinessLogic.ServerSide.Notification.Builder
{
  abstract class AbstractProjectPlanNotificationBuilder : AbstractNotificationBuilder
  {
    private static readonly ILog _Log = LogManager.GetLogger(typeof (AbstractProjectPlanNotificationBuilder));


    protected ProjectPlan _ProjectPlan;
    protected string _Path;
    protected string _Editor;

    private static string _Link;

    static AbstractProjectPlanNotificationBuilder()
    {
      if (ConfigurationManager.AppSettings["ServerIdentity"] != null)
      {
        string server_identity = ConfigurationManager.AppSettings["ServerIdentity"];
        /* %ID% is replaced by the actual id as a whole.
         */
        _Link = @"<a href=""aqua://" + server_identity + "/%ID%\">%NAME%</a>";
      }
      else
      {
        _Link = @"<a href=""aqua://%ID%"">%NAME%</a>";
      }
    }

    public AbstractProjectPlanNotificationBuilder(NotificationTemplate _notificationTemplate, ProjectPlan _projectPlan, string _path, string _editor)
      : base(_notificationTemplate)
    {
      _ProjectPlan = _projectPlan;
      _Path = _path;
      _Editor = _editor;
    }

    protected override void ProcessTags(StringBuilder _subject, StringBuilder _body, CultureInfo _culture)
    {
      base.ProcessTags(_subject, _body, _culture);

      ReplaceTextAsIs(_subject, "<item_id>", _ProjectPlan.FormattedId);
      ReplaceTextEncodeHTML(_body, "&lt;item_id&gt;", _ProjectPlan.FormattedId);

      ReplaceTextAsIs(_subject, "<item_type>", TypeStringHelper.GetName(ObjectType.ProjectPlan, _culture));
      ReplaceTextEncodeHTML(_body, "&lt;item_type&gt;", TypeStringHelper.GetName(ObjectType.ProjectPlan, _culture));

      ReplaceTextAsIs(_subject, "<item_time>", _ProjectPlan.LastModified.ToString(_culture));
      ReplaceTextEncodeHTML(_body, "&lt;item_time&gt;", _ProjectPlan.LastModified.ToString(_culture));

      ReplaceTextAsIs(_subject, "<item_editor>", _Editor);
      ReplaceTextEncodeHTML(_body, "&lt;item_editor&gt;", _Editor);

      string _itemName = _ProjectPlan.Name;
      // Only the subject is shortened. With MaxNameLength 10 and a 15 character name, 7 characters
      // plus "..." give 10 characters, and a limit below 3 leaves just "...". The body and the
      // link keep the full name.
      if (_NotificationTemplate != null && _NotificationTemplate.MaxNameLength > 0 && _itemName.Length > _NotificationTemplate.MaxNameLength)
      {
        ReplaceTextAsIs(_subject, "<item_name>", _itemName.Substring(0, Math.Max(_NotificationTemplate.MaxNameLength - 3, 0)) + "...");
        ReplaceTextEncodeHTML(_body, "&lt;item_name&gt;", _itemName);
      }
      else
      {
        ReplaceTextAsIs(_subject, "<item_name>", _itemName);
        ReplaceTextEncodeHTML(_body, "&lt;item_name&gt;", _itemName);
      }

      ReplaceTextAsIs(_subject, "<path>", _Path);
      ReplaceTextEncodeHTML(_body, "&lt;path&gt;", _Path);

      ReplaceTextAsIs(_body, "&lt;link&gt;", CreateLink(_ProjectPlan.FormattedId, _itemName));

      ReplaceTextAsIs(_body, "&lt;description&gt;", CreateDescriptionHTML());
    }

    private string CreateLink(string _objectId, string _objectName)
    {
      // Id and name are HTML-encoded before insertion, so a name "A&B" appears as A&amp;B in the
      // markup.
      return _Link.Replace("%ID%", WebUtility.HtmlEncode(_objectId)).Replace("%NAME%", WebUtility.HtmlEncode(_objectName));
    }

    private string CreateDescriptionHTML()
    {
      // A failing RTF conversion is logged with the plan id and gives an empty description, so the
      // rest of the notification is still built.
      try
      {
        return (ConvertRtf2Html(_ProjectPlan.Description));
      }
      catch (Exception e)
      {
        _Log.Error("Error occurred when trying to extract html description of project plan " + _ProjectPlan.Id, e);
      }
      return "";
    }
  }
}
