/*
 * Fills a notification template's subject and body by plain text replacement of placeholder tags
 * and returns both as a pair. The constructor copies the template's Subject and Body into two
 * StringBuilders. GetSubjectAndBody then runs the virtual ProcessTags chain on them, where each
 * subclass calls the base first and then replaces its own tags. Subject tags are matched as raw
 * <name>, while body tags are matched in their HTML-escaped form &lt;name&gt;.
 */
using System;
using System.Globalization;
using System.Net;
using System.Text;
using aqua.BusinessLogic.ServerSide.Util;
using aqua.Dto;
using aqua.Dto.Notification;
using aqua.Dto.ProjectPlan;
using aqua.Utils;

namespace aqua.BusinessLogic.ServerSide.Notification.Builder
{
  abstract class AbstractNotificationBuilder
  {
    protected NotificationTemplate _NotificationTemplate;

    protected CultureInfo _Culture;

    private StringBuilder _BodyBuilder;
    private StringBuilder _SubjectBuilder;

    private const string HTML_IMAGE_START = @"<img src=""";
    private const string HTML_IMAGE_END = @""" >";
    private const string HTML_IMAGELEFT_END = @""" ALIGN=LEFT>";
    private const string HTML_IMAGERIGHT_END = @""" ALIGN=RIGHT>";
    private const string HTML_IMAGETOP_END = @""" ALIGN=TOP>";
    private const string HTML_IMAGEBOTTOM_END = @""" ALIGN=BOTTOM>";

    protected AbstractNotificationBuilder(NotificationTemplate _notificationTemplate)
    {
      _NotificationTemplate = _notificationTemplate;
      _Culture = CultureInfoHelper.GetCulture(_NotificationTemplate.CultureName, "en-GB");

      _SubjectBuilder = new StringBuilder(_notificationTemplate.Subject);
      _BodyBuilder = new StringBuilder(_notificationTemplate.Body);
    }

    /// <summary>
    /// Edits the two builders in place, so a second call works on text whose tags are already
    /// replaced.
    /// </summary>
    public Tuple<string, string> GetSubjectAndBody()
    {
      ProcessTags(_SubjectBuilder, _BodyBuilder, _Culture);
      return Tuple.Create(_SubjectBuilder.ToString(), _BodyBuilder.ToString());
    }

    protected virtual void ProcessTags(StringBuilder _subject, StringBuilder _body, CultureInfo _culture)
    {
      ProcessCommonTags(_subject, _body, _culture);
      ProcessImageTags(_body);
    }

    private void ProcessCommonTags(StringBuilder _subject, StringBuilder _body, CultureInfo _culture)
    {
      // Uses the current server time, formatted by the template culture, so the subject and body
      // get the same string.
      string timeAsString = DateTime.Now.ToString(_culture);
      _subject.Replace("<operation_time>", timeAsString);
      _body.Replace("&lt;operation_time&gt;", timeAsString);
    }

    /// <summary>
    /// Replace all image like replacement tags with correspoding html tags
    /// </summary>
    private void ProcessImageTags(StringBuilder _body)
    {
      // The opening tag has one form and the closing tag picks the alignment, e.g.
      // "&lt;img&gt;x.png&lt;/imgleft&gt;" becomes <img src="x.png" ALIGN=LEFT>.
      _body.Replace("&lt;img&gt;", HTML_IMAGE_START);
      _body.Replace("&lt;/img&gt;", HTML_IMAGE_END);
      _body.Replace("&lt;/imgleft&gt;", HTML_IMAGELEFT_END);
      _body.Replace("&lt;/imgright&gt;", HTML_IMAGERIGHT_END);
      _body.Replace("&lt;/imgtop&gt;", HTML_IMAGETOP_END);
      _body.Replace("&lt;/imgbottom&gt;", HTML_IMAGEBOTTOM_END);
    }

    protected void ReplaceTextAsIs(StringBuilder _buffer, string _toReplace, string _replacement)
    {
      _buffer.Replace(_toReplace, _replacement);
    }

    /// <summary>
    /// Body values are HTML-encoded, so a value such as "A&lt;B" is inserted as "A&amp;lt;B" and
    /// cannot add markup.
    /// </summary>
    protected void ReplaceTextEncodeHTML(StringBuilder _buffer, string _toReplace, string _replacement)
    {
      _buffer.Replace(_toReplace, WebUtility.HtmlEncode(_replacement));
    }

    protected string ConvertRtf2Html(string _str)
    {
      // A null RTF text gives an empty string without calling the converter.
      if (_str == null)
      {
        return "";
      }
      return (RtfHelper.ConvertRtfToHtmlForNotification(_str));
    }
  }
}
