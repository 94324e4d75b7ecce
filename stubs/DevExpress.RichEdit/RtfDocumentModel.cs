// Small stand-in for the DevExpress RichEdit library, written from the project's callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace DevExpress.XtraRichEdit.Internal
{
    /// <summary>
    /// An RTF document as a list of tokens: raw RTF (control words, braces) that is written back as it was, and
    /// text runs (decoded characters) that are written back escaped. Text runs outside ignorable destinations and
    /// the control words \par, \line and \tab make up the visible text.
    /// </summary>
    internal sealed class RtfDocumentModel
    {
        internal enum TokenKind { Raw, Text, Break }

        internal sealed class Token
        {
            public TokenKind Kind;
            /// <summary>Raw RTF (Raw, Break) or decoded text (Text).</summary>
            public string Value;
            /// <summary>Visible in the document text (not inside a destination such as \fonttbl or \fldinst).</summary>
            public bool Visible;
            /// <summary>Index of the \fldinst destination the text belongs to (-1: none).</summary>
            public int FieldInstruction = -1;
        }

        /// <summary>
        /// Destinations whose text is not document text.
        /// </summary>
        private static readonly HashSet<string> _HiddenDestinations = new HashSet<string>
        {
            "fonttbl", "colortbl", "stylesheet", "info", "pict", "object", "header", "footer", "headerl", "headerr",
            "headerf", "footerl", "footerr", "footerf", "footnote", "listtable", "listoverridetable", "rsidtbl",
            "generator", "xmlnstbl", "themedata", "colorschememapping", "latentstyles", "datastore", "fldinst",
            "filetbl", "revtbl", "pgdsctbl", "bkmkstart", "bkmkend", "nonshppict", "shppict", "shpinst"
        };

        public readonly List<Token> Tokens = new List<Token>();
        public int FieldInstructionCount;

        public static RtfDocumentModel Parse(string rtf)
        {
            var model = new RtfDocumentModel();
            model.ParseInternal(rtf);
            return model;
        }

        private void ParseInternal(string rtf)
        {
            if (rtf == null || !rtf.TrimStart().StartsWith(@"{\rtf", StringComparison.Ordinal))
                throw new FormatException("The text is no RTF document");

            // per group: hidden?, field instruction index, \uc skip count
            var hiddenStack = new Stack<bool>();
            var fieldStack = new Stack<int>();
            var ucStack = new Stack<int>();
            bool hidden = false;
            int field = -1;
            int uc = 1;
            bool groupStart = false;
            Encoding encoding = GetEncoding(1252);
            int depth = 0;
            int pendingSkip = 0;
            var text = new StringBuilder();

            int i = 0;
            while (i < rtf.Length)
            {
                char c = rtf[i];
                if (c == '{')
                {
                    FlushText(text, hidden, field);
                    hiddenStack.Push(hidden);
                    fieldStack.Push(field);
                    ucStack.Push(uc);
                    depth++;
                    AddRaw("{", hidden, field);
                    groupStart = true;
                    pendingSkip = 0;
                    i++;
                    continue;
                }
                if (c == '}')
                {
                    FlushText(text, hidden, field);
                    AddRaw("}", hidden, field);
                    if (depth > 0)
                    {
                        hidden = hiddenStack.Pop();
                        field = fieldStack.Pop();
                        uc = ucStack.Pop();
                        depth--;
                    }
                    groupStart = false;
                    pendingSkip = 0;
                    i++;
                    continue;
                }
                if (c == '\\')
                {
                    int start = i;
                    if (i + 1 >= rtf.Length)
                    {
                        i++;
                        continue;
                    }
                    char next = rtf[i + 1];
                    if (next == '\\' || next == '{' || next == '}')
                    {
                        if (pendingSkip > 0) { pendingSkip--; i += 2; continue; }
                        text.Append(next);
                        i += 2;
                        groupStart = false;
                        continue;
                    }
                    if (next == '\'')
                    {
                        // \'hh: a character of the document's code page
                        string hex = i + 4 <= rtf.Length ? rtf.Substring(i + 2, 2) : "3f";
                        i += 4;
                        if (pendingSkip > 0) { pendingSkip--; continue; }
                        byte b;
                        if (byte.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out b))
                            text.Append(encoding.GetString(new[] { b }));
                        groupStart = false;
                        continue;
                    }
                    if (next == '*')
                    {
                        FlushText(text, hidden, field);
                        hidden = true;
                        AddRaw(@"\*", hidden, field);
                        i += 2;
                        continue;
                    }
                    if (!char.IsLetter(next))
                    {
                        // control symbols: \~ (no-break space), \- (optional hyphen), \_ (no-break hyphen), line breaks
                        i += 2;
                        if (next == '~') text.Append('\u00A0');
                        else if (next == '_') text.Append('\u2011');
                        else if (next == '\r' || next == '\n')
                        {
                            FlushText(text, hidden, field);
                            AddToken(TokenKind.Break, rtf.Substring(start, 2), !hidden, field);
                        }
                        else if (next != '-')
                        {
                            FlushText(text, hidden, field);
                            AddRaw(rtf.Substring(start, 2), hidden, field);
                        }
                        continue;
                    }

                    // control word: letters, optional signed number, optional single space delimiter
                    int j = i + 1;
                    while (j < rtf.Length && char.IsLetter(rtf[j])) j++;
                    string word = rtf.Substring(i + 1, j - i - 1);
                    int numStart = j;
                    if (j < rtf.Length && (rtf[j] == '-' || char.IsDigit(rtf[j])))
                    {
                        j++;
                        while (j < rtf.Length && char.IsDigit(rtf[j])) j++;
                    }
                    string numText = rtf.Substring(numStart, j - numStart);
                    int? number = null;
                    int parsed;
                    if (numText.Length > 0 && int.TryParse(numText, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out parsed))
                        number = parsed;
                    if (j < rtf.Length && rtf[j] == ' ') j++;
                    string raw = rtf.Substring(start, j - start);
                    i = j;

                    if (word == "u" && number.HasValue)
                    {
                        int code = number.Value < 0 ? number.Value + 65536 : number.Value;
                        text.Append((char)code);
                        pendingSkip = uc;
                        groupStart = false;
                        continue;
                    }
                    if (word == "uc" && number.HasValue)
                    {
                        uc = number.Value;
                    }
                    if (word == "ansicpg" && number.HasValue)
                    {
                        encoding = GetEncoding(number.Value);
                    }

                    FlushText(text, hidden, field);
                    if (groupStart && _HiddenDestinations.Contains(word))
                    {
                        hidden = true;
                        if (word == "fldinst")
                            field = FieldInstructionCount++;
                    }
                    groupStart = false;

                    if (word == "par" || word == "line" || word == "tab" || word == "sect" || word == "page" || word == "cell" || word == "row")
                        AddToken(TokenKind.Break, raw, !hidden, field);
                    else
                        AddRaw(raw, hidden, field);
                    continue;
                }
                if (c == '\r' || c == '\n')
                {
                    // line breaks in the RTF source are no text
                    FlushText(text, hidden, field);
                    AddRaw(c.ToString(), hidden, field);
                    i++;
                    continue;
                }
                if (pendingSkip > 0)
                {
                    pendingSkip--;
                    i++;
                    continue;
                }
                text.Append(c);
                groupStart = false;
                i++;
            }
            FlushText(text, hidden, field);
        }

        private static Encoding GetEncoding(int codePage)
        {
            try
            {
                return Encoding.GetEncoding(codePage);
            }
            catch (Exception)
            {
                return Encoding.GetEncoding(28591);
            }
        }

        private void FlushText(StringBuilder text, bool hidden, int field)
        {
            if (text.Length == 0)
                return;
            AddToken(TokenKind.Text, text.ToString(), !hidden, field);
            text.Clear();
        }

        private void AddRaw(string raw, bool hidden, int field)
        {
            AddToken(TokenKind.Raw, raw, false, field);
        }

        private void AddToken(TokenKind kind, string value, bool visible, int field)
        {
            Tokens.Add(new Token { Kind = kind, Value = value, Visible = visible, FieldInstruction = field });
        }

        /// <summary>
        /// Text of a break control word in the visible text.
        /// </summary>
        internal static string BreakText(string raw)
        {
            if (raw.StartsWith(@"\tab", StringComparison.Ordinal)) return "\t";
            if (raw.StartsWith(@"\line", StringComparison.Ordinal)) return "\n";
            if (raw.StartsWith(@"\cell", StringComparison.Ordinal)) return "\t";
            return "\r\n";
        }

        /// <summary>
        /// The RTF of the tokens; text runs escaped (non-ASCII as \uN?).
        /// </summary>
        public string ToRtf()
        {
            // The text comes from the parsed tokens: raw RTF and breaks are written back as they
            // were read, and only text runs are escaped again. The loaded document's groups,
            // tables and control words therefore come back unchanged. The DevExpress server
            // instead writes new RTF from its own document model.
            var sb = new StringBuilder();
            for (int t = 0; t < Tokens.Count; t++)
            {
                Token token = Tokens[t];
                if (token.Kind != TokenKind.Text)
                {
                    sb.Append(token.Value);
                    continue;
                }
                // a text run directly after a control word without delimiter needs a space
                if (sb.Length > 0 && t > 0 && Tokens[t - 1].Kind != TokenKind.Text && EndsWithControlWord(Tokens[t - 1].Value))
                    sb.Append(' ');
                foreach (char ch in token.Value)
                {
                    if (ch == '\\' || ch == '{' || ch == '}')
                        sb.Append('\\').Append(ch);
                    else if (ch == '\u00A0')
                        sb.Append(@"\~");
                    else if (ch == '\t')
                        sb.Append(@"\tab ");
                    else if (ch == '\n')
                        sb.Append(@"\line ");
                    else if (ch == '\r')
                        continue;
                    else if (ch > 127)
                        sb.Append(@"\u").Append(((int)(short)ch).ToString(CultureInfo.InvariantCulture)).Append('?');
                    else
                        sb.Append(ch);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// True for a control word (\word or \wordN) written without its space delimiter.
        /// </summary>
        private static bool EndsWithControlWord(string raw)
        {
            return raw.Length >= 2 && raw[0] == '\\' && char.IsLetter(raw[1]) && !raw.EndsWith(" ", StringComparison.Ordinal);
        }
    }
}
