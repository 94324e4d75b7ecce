// Small stand-in for the DevExpress RichEdit library, written from the project's callers.
using System;
using System.Text;
using DevExpress.XtraRichEdit.API.Native;
using DevExpress.XtraRichEdit.Internal;

namespace DevExpress.XtraRichEdit
{
    /// <summary>
    /// A document without user interface: load RTF (or plain text), read and edit it, write RTF.
    /// </summary>
    public class RichEditDocumentServer : IDisposable
    {
        private RtfDocumentModel _model;

        public RichEditDocumentServer()
        {
            Text = "";
        }

        public Document Document
        {
            get { return new Document(_model); }
        }

        /// <summary>
        /// The document as RTF. Setting it loads the document.
        /// </summary>
        /// <exception cref="FormatException">if the value is no RTF document</exception>
        public string RtfText
        {
            get { return _model.ToRtf(); }
            set { _model = RtfDocumentModel.Parse(value); }
        }

        /// <summary>
        /// The document text. Setting it replaces the document by the plain text (one paragraph per line).
        /// </summary>
        public string Text
        {
            get { return Document.Text; }
            set { _model = RtfDocumentModel.Parse(PlainTextToRtf(value ?? "")); }
        }

        /// <summary>
        /// Loads the document from a text in the given format.
        /// </summary>
        public void LoadDocument(string content, DocumentFormat format)
        {
            if (format == DocumentFormat.Rtf)
                RtfText = content;
            else
                Text = content;
        }

        private static string PlainTextToRtf(string text)
        {
            var sb = new StringBuilder(@"{\rtf1\ansi\ansicpg1252\deff0{\fonttbl{\f0\fswiss Arial;}}\pard\f0\fs20 ");
            string[] lines = text.Replace("\r\n", "\n").Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0)
                    sb.Append(@"\par ");
                foreach (char ch in lines[i])
                {
                    if (ch == '\\' || ch == '{' || ch == '}')
                        sb.Append('\\').Append(ch);
                    else if (ch == '\t')
                        sb.Append(@"\tab ");
                    else if (ch > 127)
                        sb.Append(@"\u").Append((int)(short)ch).Append('?');
                    else
                        sb.Append(ch);
                }
            }
            sb.Append(@"\par}");
            return sb.ToString();
        }

        public void Dispose()
        {
            _model = null;
        }
    }
}
