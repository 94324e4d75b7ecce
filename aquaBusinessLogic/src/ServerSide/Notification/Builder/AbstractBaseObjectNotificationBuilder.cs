/*
 * Fills the tags of a notification template with the values of one changed object: its id, type,
 * modification time, editor, name, folder path, a link to the item and its description. The
 * subject gets plain values, and the name there is shortened to the template's maximum length. The
 * body is matched on HTML-escaped tags such as "&lt;item_id&gt;", so it holds HTML. In the body,
 * values are inserted either HTML-encoded or as prepared HTML. A link template is built once per
 * type from configuration and filled per object. The description is rebuilt from stored RTF, and
 * for a Defect from its XML list of enclosures.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using aqua.BusinessLogic.ServerSide.Notification.Builder;
using aqua.Dto;
using aqua.Dto.Notification;
using aqua.Utils;
using aqua.DataAccess;
using System.Web;
using FlexCel.Core;
using log4net;
using System.Security.Policy;

namespace aqua.BusinessLogic.ServerSide.Notification.Builder
{
    /// <summary>
    /// Builds a notification for the object, it assumes that we know all it is needed for building the notification 
    /// This class should be abstract, but because the mechanism of how the notification is built should change (very likely), there should not be any implicit code in this class
    /// </summary>
    internal class AbstractBaseObjectNotificationBuilder : AbstractNotificationBuilder
    {
        private static readonly ILog _Log = LogManager.GetLogger(typeof(AbstractBaseObjectNotificationBuilder));
        /// <summary>
        /// Link template with %ID% and %NAME% placeholders, built once by the static constructor
        /// and filled for each object by CreateLink.
        /// </summary>
        private static string _Link;

        /// <summary>
        /// Source of every item tag; its LastModifiedDateTime must have a value, because
        /// ProcessTags reads .Value and an empty Nullable throws InvalidOperationException.
        /// </summary>
        protected aquaThinBaseObject _BaseObject;
        protected string _Path;
        protected string _Editor;

        static AbstractBaseObjectNotificationBuilder()
        {
            // The protocol string is looked up under the "en" culture, so the link does not change
            // with the thread's UI culture.
            string aquaProtocol = UtilStrings.ResourceManager.GetString("aquaProtocol", System.Globalization.CultureInfo.GetCultureInfo("en"));

            if (ConfigurationManager.AppSettings["ServerIdentity"] != null)
            {
                var host = ConfigurationManager.AppSettings["ServerIdentity"];
                _Link = "<a href=\"" + aquaProtocol + "://" + host + "/%ID%\">%NAME%</a>";
            }
            else
            {
                // Without a configured host, the item id follows the protocol directly.
                _Link = "<a href=\"" + aquaProtocol + "://%ID%\">%NAME%</a>";
            }
        }

        public AbstractBaseObjectNotificationBuilder(NotificationTemplate _notificationTemplate, aquaThinBaseObject _baseObject, string _path, string _editor)
            : base(_notificationTemplate)
        {
            _BaseObject = _baseObject;
            _Path = _path;
            _Editor = _editor;
        }

        protected override void ProcessTags(StringBuilder _subject, StringBuilder _body, CultureInfo _culture)
        {
            // The base tags are replaced first, and the item tags below are applied to the text
            // that results.
            base.ProcessTags(_subject, _body, _culture);

            ////////////////////////// SUBJECT
            ReplaceTextAsIs(_subject, "<item_id>", _BaseObject.FormatId());
            ReplaceTextAsIs(_subject, "<item_type>", TypeStringHelper.GetName(_BaseObject.ObjectType, _culture));
            ReplaceTextAsIs(_subject, "<item_time>", _BaseObject.LastModifiedDateTime.Value.ToString(_culture));
            ReplaceTextAsIs(_subject, "<item_editor>", _Editor);

            // A null name is treated as empty, so the length check, the substring and the encoding
            // below always get a string.
            string objectName = _BaseObject.Name != null ? _BaseObject.Name : "";
            // Only the subject is truncated, and only when the template sets a positive
            // MaxNameLength that the name exceeds; a zero or negative limit leaves the name whole.
            if (_NotificationTemplate != null && _NotificationTemplate.MaxNameLength > 0 && objectName.Length > _NotificationTemplate.MaxNameLength)
            {
                // With MaxNameLength 10 and a 15-character name, this keeps 7 characters plus
                // "...", which is 10 in total; with a limit of 2, Math.Max turns the -1 into 0 and
                // the subject shows only "...".
                ReplaceTextAsIs(_subject, "<item_name>", objectName.Substring(0, Math.Max(_NotificationTemplate.MaxNameLength - 3, 0)) + "...");
                // The body always receives the full name, even when the subject is truncated.
                ReplaceTextEncodeHTML(_body, "&lt;item_name&gt;", objectName);
            }
            else
            {
                ReplaceTextAsIs(_subject, "<item_name>", objectName);
                ReplaceTextEncodeHTML(_body, "&lt;item_name&gt;", objectName);
            }

            ReplaceTextAsIs(_subject, "<path>", _Path);

            ////////////////////////// BODY
            ReplaceTextEncodeHTML(_body, "&lt;item_id&gt;", _BaseObject.FormatId());
            ReplaceTextEncodeHTML(_body, "&lt;item_type&gt;", TypeStringHelper.GetName(_BaseObject.ObjectType, _culture));
            ReplaceTextEncodeHTML(_body, "&lt;item_time&gt;", _BaseObject.LastModifiedDateTime.Value.ToString(_culture));
            ReplaceTextEncodeHTML(_body, "&lt;item_editor&gt;", _Editor);
            
            ReplaceTextEncodeHTML(_body, "&lt;path&gt;", _Path);

            // The name is HTML-encoded here because the finished anchor is inserted into the body
            // without further encoding.
            ReplaceTextAsIs(_body, "&lt;link&gt;", CreateLink(_BaseObject.FormatId(), HttpUtility.HtmlEncode(objectName)));
            // The description is inserted as-is, because CreateDescriptionHTML already returns
            // HTML.
            ReplaceTextAsIs(_body, "&lt;description&gt;", CreateDescriptionHTML(_culture));
        }

        /// <summary>
        /// Plain string replacement, so an id or name that itself contains "%NAME%" would be
        /// substituted again by the second Replace.
        /// </summary>
        private string CreateLink(string _objectId, string _objectName)
        {
            return _Link.Replace("%ID%", _objectId).Replace("%NAME%", _objectName);
        }

        /// <summary>
        /// This methods extracts the value from Description field and ussually returns it as HTML.
        /// If Defect extracts the encoded enclosures and concatenates them with Type of enclosures separated by ":" character
        /// </summary>
        /// <example>TECHNICAL_DESCRIPTION: SpecificEnclosure</example>
        /// <returns>The extracted description</returns>
        private string CreateDescriptionHTML(CultureInfo _culture)
        {
            // Stays empty for objects that are not aquaBaseObject and for a Defect without a
            // description, and the empty string is then returned.
            string html = "";

            try
            {
                aquaBaseObject baseObj = _BaseObject as aquaBaseObject;
                if (baseObj != null)
                {
                    if (baseObj is Defect)
                    {
                        Defect defect = baseObj as Defect;

                        if (defect.Description != null)
                        {
                            using (StringReader sr = new StringReader(defect.Description))
                            {
                                using (dsDefectEnclosures ds = new dsDefectEnclosures())
                                {
                                    // A Defect's Description holds XML that the enclosure dataset
                                    // reads; each enclosure row adds a bold type heading followed
                                    // by its RTF text converted to HTML.
                                    ds.ReadXml(sr);
                                    foreach (var row in ds.Enclosures.Rows)
                                    {
                                        html += FormatEnclosureType((EnclosureType)((dsDefectEnclosures.EnclosuresRow)row).EnclosureType, _culture);
                                        html += ConvertRtf2Html(((dsDefectEnclosures.EnclosuresRow)row).Text);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Other objects have their description converted only when it is RTF; any
                        // other text is returned exactly as stored.
                        html = StringUtils.IsTextRtf(baseObj.Description) ? ConvertRtf2Html(baseObj.Description) : baseObj.Description;
                    }
                    return html;
                } 
            }
            catch (Exception e)
            {
                // Any exception is logged with the item id and swallowed, and the html built so
                // far is returned, so a Defect can show the enclosures read before the failure.
                _Log.Error("Error occurred when trying to extract html description of item " + _BaseObject.Id.ToString(), e);
            }

            return html;
        }

        private string FormatEnclosureType(EnclosureType enclosureType, CultureInfo _culture)
        {
            // Produces, for example, "<b>TypeName</b>: <br>", so each enclosure's text starts on a
            // new line under its heading.
            return "<b>" + TypeStringHelper.GetName(enclosureType, _culture) + "</b>: <br>";
        }
    }
}
