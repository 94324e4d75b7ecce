/*
 * Builds the one email notification that reports failed synchronization entries to a single
 * recipient. The subject names the sync module type and configuration, and lists local-remote id
 * pairs when there are at most five entries. The body is an HTML table with a header row, a data
 * row and a log message row for each entry. Every value taken from the configuration or an entry
 * is HTML-encoded before it is inserted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using aqua.Dto;
using aqua.Dto.Notification;
using aqua.Dto.Sync;
using aqua.Utils;
using UtilStrings = aqua.Utils.UtilStrings;

namespace aqua.BusinessLogic.ServerSide.Notification
{
    public class SyncErrorNotificationHelper
    {
        public static IList<Dto.Notification.Notification> CreateSyncErrorNotifications(SyncModuleConfiguration _syncModuleConfiguration, IList<SyncHistoryEntry> _syncHistoryEntries, User _recipient)
        {
            Dto.Notification.Notification notification = new Dto.Notification.Notification();
            // Valid from the moment of creation, in the server's local time.
            notification.ValidFrom = DateTime.Now;
            notification.Recipient = _recipient;

            notification.Subject = CreateEmailSubject(_syncModuleConfiguration, _syncHistoryEntries);
            notification.Body = CreateEmailBody(_syncModuleConfiguration, _syncHistoryEntries);

            // A single notification, wrapped in a list to match the return type.
            return new List<Dto.Notification.Notification> { notification };
        }

        #region email functions
        private static string CreateEmailSubject(SyncModuleConfiguration _syncModuleConfiguration, IList<SyncHistoryEntry> _syncHistoryEntries)
        {
            StringBuilder sb = new StringBuilder();

            // Exactly one entry uses "Error"; zero or several entries use "Errors".
            if (_syncHistoryEntries.Count == 1)
            {
                sb.Append("Error in the aqua ");
            }
            else
            {
                sb.Append("Errors in the aqua ");
            }

            sb.Append(_syncModuleConfiguration.SyncModuleType.Name);
            sb.Append(" synchronization ");
            sb.Append(_syncModuleConfiguration.Name);

            // With two entries ("12","R7") and (null,"R9"), the subject ends in " ;12-R7 ;-R9": a
            // missing id leaves its side of the dash empty, and more than five entries add no ids.
            if (_syncHistoryEntries.Count <= 5)
            {
                //add Ids
                bool isFirst = false;
                foreach (SyncHistoryEntry entry in _syncHistoryEntries)
                {
                    if (!isFirst)
                    {
                        sb.Append(" ;");
                    }

                    if (entry.LocalItemId != null)
                    {
                        sb.Append(entry.LocalItemId);
                    }
                    sb.Append("-");
                    if (entry.RemoteItemId != null)
                    {
                        sb.Append(entry.RemoteItemId);
                    }
                }
            }

            return sb.ToString();
        }

        private static string CreateEmailBody(SyncModuleConfiguration _syncModuleConfiguration, IList<SyncHistoryEntry> _syncHistoryEntries)
        {
            // This header row is appended before every entry, so each entry's block has its own
            // column titles.
            string headLine = "<tr><td><b>aqua id</b></td><td><b>remote id</b></td><td><b>Status</b></td><td><b>First occurrence</b></td><td><b>Last occurrence</b></td></tr>";

            // A fixed sortable date and time pattern, so the dates read the same regardless of the
            // recipient's locale.
            string dateFormat = "yyyy-MM-dd HH:mm:ss";

            StringBuilder sb = new StringBuilder();

            sb.AppendLine("<html><body>");

            sb.AppendLine(FormatHtml("Errors in the aqua {0} synchronization {1}.", _syncModuleConfiguration.SyncModuleType.Name, _syncModuleConfiguration.Name));
            // A sync configuration in the Error state adds a bold warning that nothing syncs until
            // the error is fixed.
            if (_syncModuleConfiguration.Status == SyncItemStatus.Error)
            {
                sb.Append("<b>");
                sb.Append("A global error occurred in this sync. No items will be synced until this error is fixed.");
                sb.AppendLine("</b>");
            }

            sb.AppendLine("<br><br>");
            sb.AppendLine("<table>");
            foreach (SyncHistoryEntry entry in _syncHistoryEntries)
            {

                sb.AppendLine(headLine);
                sb.Append("<tr>");
                sb.Append(FormatHtml("<td>{0}</td>", entry.LocalItemId ?? ""));
                sb.Append(FormatHtml("<td>{0}</td>", entry.RemoteItemId ?? ""));
                sb.Append(FormatHtml("<td>{0}</td>", entry.Status.ToString()));
                sb.Append(FormatHtml("<td>{0}</td>", entry.FirstTime.ToString(dateFormat)));
                sb.Append(FormatHtml("<td>{0}</td>", entry.LastTime.ToString(dateFormat)));
                sb.AppendLine("</tr>");

                // The log message is encoded first, and then its line breaks become <br>, so the
                // inserted tags are not escaped.
                string logMessage = HttpUtility.HtmlEncode(entry.LogMessage);

                sb.AppendLine(string.Format("<tr><td colspan=\"5\">{0}</td></tr>", logMessage.Replace(Environment.NewLine, "<br>" + Environment.NewLine)));
            }
            sb.AppendLine("</table>");
            sb.Append("</body></html>");

            return sb.ToString();
        }

        /// <summary>
        /// Only the arguments are HTML-encoded, not the format string, so the markup in the
        /// template stays intact while entry values cannot add tags.
        /// </summary>
        private static string FormatHtml(string _string, params object[] _params)
        {
            string[] escapedParams = _params.Select(obj => HttpUtility.HtmlEncode(obj)).ToArray();
            return string.Format(_string, escapedParams);
        }
        #endregion
	}
}
