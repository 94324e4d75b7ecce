using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.API.Native;

namespace aqua.Utils
{
    /// <summary>
    /// Fills placeholders in RTF or HTML text. "$Name" is replaced only in the RTF body. "${Name}"
    /// is replaced in the RTF body, in RTF hyperlink targets and in HTML.
    /// </summary>
    public class VariableReplacementHelper
    {
        /// <summary>
        /// Replace variables that are contained in the value dictionary.
        /// </summary>
        /// <param name="_values">key: ID / KEY that is prefixed by "$", value: the replacement string</param>
        /// <param name="_text">text with replacement variables</param>
        /// <returns>text with replacements</returns>
        public static string ReplaceInText(IDictionary<string, string> _values, string _text)
        {
            // Empty text or an empty dictionary returns the input unchanged. A null dictionary
            // throws.
            if (!string.IsNullOrEmpty(_text) && _values.Count > 0)
            {
                // Anything that is not RTF is treated as HTML, where only the ${...} form is
                // replaced.
                if (!StringUtils.IsTextRtf(_text))
                {
                    return ReplaceInHtml(_values, _text);
                }

                using var docServer = RtfHelper.CreateDocumentServerWithRtf(_text);
                // If the RTF cannot be loaded, the original text is returned.
                if (docServer == null)
                    return _text;

                // The dictionary key is the match without "$", so "$Sprint.Name" looks up
                // "Sprint.Name". Letters outside a-z, German umlauts and ß end the match.
                MatchCollection _matches = Regex.Matches(docServer.Text, "\\$(\\d|[a-zA-Z]|ä|Ä|ö|Ö|ü|Ü|ß|\\.|_|-)+\\b");

                ISet<string> found = new HashSet<string>();

                int countReplacements = 0;

                foreach (Match _m in _matches)
                {
                    if (_m.Value != null && _m.Value.Length > 1)
                    {
                        // do not allow multiple finds
                        if (!found.Contains(_m.Value))
                        {
                            // Each distinct match is looked up once, because ReplaceAll already
                            // replaces every occurrence.
                            found.Add(_m.Value);
                            if (_values.TryGetValue(_m.Value.Substring(1), out string _repValue)) // strip off "$"
                            {
                                // DevEx 20.2.5 Bug: If $... ends with a letter, DevEx replaced not the exact string. So \b needed for RegEx, because ending with a letter
                                string _postPar = _EndsWithLetter.Match(_m.Value).Success ? @"\b" : "";
                                // Worked example: with "$Ab" and "$Abc" both in the text, the
                                // trailing \b keeps the "$Ab" pattern from turning "$Abc" into
                                // "<value>c".
                                Regex _regex = new Regex(Regex.Escape(_m.Value) + _postPar);
                                string _replacement = StringUtils.NullSafeStringNoTrim(_repValue); // empty values are allowed! This is important, otherwise no replacement will be carried out...
                                countReplacements += docServer.Document.ReplaceAll(_regex, _replacement);
                            }
                        }
                    }
                }

                // This reads the document text after the $ pass, so ${...} placeholders inside
                // values inserted above are replaced too.
                ReplaceVariables(_values, docServer.Text, (toReplace, replacement) =>
                {
                    Regex _regex = new Regex(Regex.Escape(toReplace));
                    countReplacements += docServer.Document.ReplaceAll(_regex, replacement);
                });

                // search hyperlinks
                foreach (Hyperlink _link in docServer.Document.Hyperlinks)
                {
                    // Link targets are not part of the document text, so their ${...} placeholders
                    // are handled here. The $Name form is not replaced in links.
                    MatchCollection _hyperLinkVars = Regex.Matches(_link.NavigateUri, @"\${[^}]+}");

                    // do not allow multiple finds
                    found.Clear();

                    foreach (Match m in _hyperLinkVars)
                    {
                        // a variable exists at earliest with 4 characters: ${x}
                        if (m.Value != null && m.Value.Length >= 4)
                        {
                            // Strips "${" and "}", so "${Id}" becomes "Id".
                            string _foundVar = m.Value.Substring(2, m.Value.Length - 3);
                            if (!found.Contains(_foundVar))
                            {
                                found.Add(_foundVar);
                                if (_values.TryGetValue(_foundVar, out string _var))
                                {
                                    string _oldValue = _link.NavigateUri;
                                    string _replacement = StringUtils.NullSafeStringNoTrim(_var);

                                    _link.NavigateUri = _link.NavigateUri.Replace(m.Value, _replacement);
                                    // Only counts when the URI actually changed, for example not
                                    // when the value equals the placeholder.
                                    if (!_oldValue.Equals(_link.NavigateUri))
                                        countReplacements++;
                                }
                            }
                        }
                    }
                }

                // RTF is re-exported only when something changed; otherwise the caller gets the
                // original string back.
                if (countReplacements > 0)
                {
                    _text = docServer.RtfText;
                }
            }

            return _text;
        }

        /// <summary>
        /// Finds the ${...} variables in the given text that are contained in the value dictionary
        /// and passes each of them with its replacement string to the replacer function.
        /// </summary>
        /// <param name="values">key: name of the variable, value: the replacement string</param>
        /// <param name="text">text with replacement variables</param>
        /// <param name="replacerFunc">called with the variable as found in the text and its replacement</param>
        private static void ReplaceVariables(IDictionary<string, string> values, string text, Action<string, string> replacerFunc)
        {
            MatchCollection _matches = Regex.Matches(text, @"\${[^}]+}");

            ISet<string> found = new HashSet<string>();

            foreach (Match _m in _matches)
            {
                // a variable exists at earliest with 4 characters: ${x}
                if (_m.Value != null && _m.Value.Length >= 4)
                {
                    string _foundVar = _m.Value.Substring(2, _m.Value.Length - 3);
                    if (!found.Contains(_foundVar))
                    {
                        // Duplicates invoke the replacer once, so the replacer must replace every
                        // occurrence.
                        found.Add(_foundVar);

                        if (values.TryGetValue(_foundVar, out string _var))
                        {
                            string _value = StringUtils.NullSafeStringNoTrim(_var);

                            replacerFunc.Invoke(_m.Value, _value);
                        }
                    }
                }
            }
        }
        private static string ReplaceInHtml(IDictionary<string, string> values, string text)
        {
            ReplaceVariables(values, text, (toReplace, replacement) =>
            {
                // Only the inserted values are encoded with StringUtils.HtmlEncode; the
                // surrounding HTML is left as it is.
                replacement = StringUtils.HtmlEncode(replacement);
                // Reassigns the captured text, so each variable is applied to the result of the
                // previous one.
                text = text.Replace(toReplace, replacement);
            });
            return text;
        }

        
        /// <summary>
        /// Replaces a text in rtf formatted text with a new text.
        /// When the text contains a link, the link is replaced but not the descriptive text.
        /// </summary>
        /// <param name="_old">old text</param>
        /// <param name="_new">new text</param>
        /// <param name="_text">the rtf formatted text</param>
        /// <returns>the replaced text or the original text when an error occurred</returns>
        public static string ReplaceInRichText(string _old, string _new, string _text)
        {
            using var docServer = RtfHelper.CreateDocumentServerWithRtf(_text);
            // An empty search text would match everywhere, so the input is returned unchanged.
            if (docServer == null || string.IsNullOrEmpty(_old))
                return _text;

            // DevEx 20.2.5 Bug: If $... ends with a letter, DevEx replaced not the exact string. So \b needed for RegEx, because ending with a letter
            string _postPar = _EndsWithLetter.Match(_old).Success ? @"\b" : "";
            Regex _regex = new(Regex.Escape(_old) + _postPar);
            string _replacement = StringUtils.NullSafeStringNoTrim(_new);

            // When nothing matched, the original string is returned instead of a re-exported RTF.
            return docServer.Document.ReplaceAll(_regex, _replacement) == 0 ? _text : docServer.RtfText;
        }
        
        /// <summary>
        /// Contains single word character (a-zA-Z0-9) at the end of a string
        /// </summary>
        private static Regex _EndsWithLetter = new Regex(@"\w$");
    }

    public static class VariousExtensionMethods
    {
        /// <summary>
        /// A null user or sprint yields 0 instead of throwing.
        /// </summary>
        public static int GetIdOrZero(this aqua.Dto.User u) => u == null ? 0 : u.Id;
        public static int GetIdOrZero(this aqua.Dto.Agile.Sprint s) => s == null ? 0 : s.Id;
    }
}
