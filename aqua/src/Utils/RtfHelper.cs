using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Net;
using aqua.Utils.TextExtraction;
using DevExpress.XtraRichEdit;
using log4net;

namespace aqua.Utils
{
    /// <summary>
    /// Conversions between RTF, plain text and HTML for item texts.
    /// </summary>
    public class RtfHelper : IRtfHelper
    {
        private static readonly ILog _Log = LogManager.GetLogger(typeof(RtfHelper));

        private static readonly Regex _HtmlTagRegex = new Regex(@"<\s*/?\s*[a-zA-Z][^>]*>", RegexOptions.Compiled);

        #region Document server

        /// <summary>
        /// A document server loaded with the RTF; null if the text cannot be loaded as RTF. The caller disposes it.
        /// </summary>
        public static RichEditDocumentServer CreateDocumentServerWithRtf(string _rtf)
        {
            var server = new RichEditDocumentServer();
            try
            {
                server.RtfText = _rtf;
                return server;
            }
            catch (Exception ex)
            {
                _Log.Warn("Cannot load rich text", ex);
                server.Dispose();
                return null;
            }
        }

        #endregion

        #region Plain text <-> RTF

        /// <summary>
        /// The plain text of an RTF document (paragraphs separated by "\r\n"); a text that is no RTF is returned as
        /// it is, and an RTF that cannot be read gives "".
        /// </summary>
        public static string RtfDecode(string _rtf)
        {
            if (!StringUtils.IsTextRtf(_rtf))
                return _rtf;
            using (RichEditDocumentServer server = CreateDocumentServerWithRtf(_rtf))
            {
                return server == null ? "" : server.Text;
            }
        }

        /// <summary>
        /// An RTF document with the plain text, one paragraph per line. With <paramref name="_keepRtf"/> a text that
        /// already is RTF is returned unchanged.
        /// </summary>
        public static string RtfEncode(string _text, bool _keepRtf)
        {
            if (_text == null)
                return null;
            if (_keepRtf && StringUtils.IsTextRtf(_text))
                return _text;
            using (var server = new RichEditDocumentServer())
            {
                server.Text = _text;
                return server.RtfText;
            }
        }

        /// <inheritdoc />
        public string ExtractPlainText(string _richText)
        {
            if (string.IsNullOrEmpty(_richText))
                return _richText;
            if (StringUtils.IsTextRtf(_richText))
                return RtfDecode(_richText);
            if (_HtmlTagRegex.IsMatch(_richText))
                return new HtmlUtil().ExtractPlainTextFromHtml(_richText);
            return _richText;
        }

        #endregion

        #region HTML

        /// <summary>
        /// HTML for a notification e-mail: an RTF becomes its text with line breaks as &lt;br/&gt;, HTML stays as it
        /// is, other text is encoded.
        /// </summary>
        public static string ConvertRtfToHtmlForNotification(string _text)
        {
            if (string.IsNullOrEmpty(_text))
                return "";
            string plain;
            if (StringUtils.IsTextRtf(_text))
                plain = RtfDecode(_text);
            else if (_HtmlTagRegex.IsMatch(_text))
                return _text;
            else
                plain = _text;
            return WebUtility.HtmlEncode(plain).Replace("\r\n", "\n").Replace("\n", "<br/>");
        }

        #endregion

        /// <summary>
        /// The plain text of all rows of a data set with rich texts (e.g. the defect enclosures): per row its
        /// "PlainText" column, or the decoded "Text" column if that is empty; rows separated by a line break.
        /// </summary>
        public static string ConvertDataSetWithTextToPlaintext(DataSet _dataSet)
        {
            if (_dataSet == null || _dataSet.Tables.Count == 0)
                return "";
            DataTable table = _dataSet.Tables[0];
            var parts = new StringBuilder();
            foreach (DataRow row in table.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted))
            {
                string text = null;
                if (table.Columns.Contains("PlainText") && !row.IsNull("PlainText"))
                    text = Convert.ToString(row["PlainText"]);
                if (string.IsNullOrEmpty(text) && table.Columns.Contains("Text") && !row.IsNull("Text"))
                    text = new RtfHelper().ExtractPlainText(Convert.ToString(row["Text"]));
                if (string.IsNullOrEmpty(text))
                    continue;
                if (parts.Length > 0)
                    parts.Append("\r\n");
                parts.Append(text);
            }
            return parts.ToString();
        }
    }
}
