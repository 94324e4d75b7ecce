// Small stand-in for the DevExpress RichEdit library, written from the project's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using DevExpress.XtraRichEdit.Internal;

namespace DevExpress.XtraRichEdit.API.Native
{
    /// <summary>
    /// The content of a <see cref="RichEditDocumentServer"/>.
    /// </summary>
    public class Document
    {
        private readonly RtfDocumentModel _model;

        internal Document(RtfDocumentModel model)
        {
            _model = model;
        }

        /// <summary>
        /// The document text: paragraphs separated by "\r\n", without the last paragraph mark.
        /// </summary>
        public string Text
        {
            get
            {
                string text = BuildText(null);
                return text.EndsWith("\r\n", StringComparison.Ordinal) ? text.Substring(0, text.Length - 2) : text;
            }
        }

        /// <summary>
        /// The hyperlink fields of the document, in document order.
        /// </summary>
        public HyperlinkCollection Hyperlinks
        {
            get
            {
                var links = new List<Hyperlink>();
                for (int fieldIndex = 0; fieldIndex < _model.FieldInstructionCount; fieldIndex++)
                {
                    var link = new Hyperlink(_model, fieldIndex);
                    if (link.IsHyperlink)
                        links.Add(link);
                }
                return new HyperlinkCollection(links);
            }
        }

        /// <summary>
        /// Replaces every match of the expression in the document text by the text (taken literally). The replacement
        /// gets the formatting of the place where the match starts. Returns the number of replacements.
        /// </summary>
        public int ReplaceAll(Regex regex, string replaceWith)
        {
            string text = BuildText(null);
            List<Match> matches = regex.Matches(text).Cast<Match>().Where(m => m.Length > 0).ToList();
            for (int m = matches.Count - 1; m >= 0; m--)
            {
                Replace(matches[m].Index, matches[m].Length, replaceWith ?? "");
            }
            return matches.Count;
        }

        private void Replace(int start, int length, string replaceWith)
        {
            var map = new List<KeyValuePair<int, int>>();
            BuildText(map);
            var tokens = _model.Tokens;

            // remove the matched characters, last first so that offsets stay valid
            var removeByToken = new SortedDictionary<int, List<int>>();
            for (int pos = start; pos < start + length; pos++)
            {
                KeyValuePair<int, int> at = map[pos];
                List<int> offsets;
                if (!removeByToken.TryGetValue(at.Key, out offsets))
                    removeByToken[at.Key] = offsets = new List<int>();
                offsets.Add(at.Value);
            }

            KeyValuePair<int, int> first = map[start];
            RtfDocumentModel.Token firstToken = tokens[first.Key];

            foreach (KeyValuePair<int, List<int>> entry in removeByToken.Reverse())
            {
                RtfDocumentModel.Token token = tokens[entry.Key];
                if (token.Kind == RtfDocumentModel.TokenKind.Text)
                {
                    var sb = new StringBuilder(token.Value);
                    foreach (int offset in entry.Value.OrderByDescending(o => o))
                        sb.Remove(offset, 1);
                    token.Value = sb.ToString();
                }
                else
                {
                    // a break inside the match goes away
                    token.Kind = RtfDocumentModel.TokenKind.Raw;
                    token.Value = "";
                    token.Visible = false;
                }
            }

            if (firstToken.Kind == RtfDocumentModel.TokenKind.Text)
            {
                firstToken.Value = firstToken.Value.Insert(first.Value, replaceWith);
            }
            else
            {
                tokens.Insert(first.Key, new RtfDocumentModel.Token
                {
                    Kind = RtfDocumentModel.TokenKind.Text, Value = replaceWith, Visible = true, FieldInstruction = -1
                });
            }
        }

        /// <summary>
        /// The visible text; if map is given, it gets (token index, offset in token) for every character.
        /// </summary>
        private string BuildText(List<KeyValuePair<int, int>> map)
        {
            var sb = new StringBuilder();
            var tokens = _model.Tokens;
            for (int t = 0; t < tokens.Count; t++)
            {
                RtfDocumentModel.Token token = tokens[t];
                if (!token.Visible)
                    continue;
                string value = token.Kind == RtfDocumentModel.TokenKind.Break ? RtfDocumentModel.BreakText(token.Value)
                    : token.Kind == RtfDocumentModel.TokenKind.Text ? token.Value : "";
                for (int o = 0; o < value.Length; o++)
                    map?.Add(new KeyValuePair<int, int>(t, o));
                sb.Append(value);
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// The hyperlinks of a document.
    /// </summary>
    public class HyperlinkCollection : IEnumerable<Hyperlink>
    {
        private readonly List<Hyperlink> _links;

        internal HyperlinkCollection(List<Hyperlink> links)
        {
            _links = links;
        }

        public int Count
        {
            get { return _links.Count; }
        }

        public Hyperlink this[int index]
        {
            get { return _links[index]; }
        }

        public IEnumerator<Hyperlink> GetEnumerator()
        {
            return _links.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A HYPERLINK field; its target can be changed.
    /// </summary>
    public class Hyperlink
    {
        private static readonly Regex _InstructionRegex = new Regex(@"^\s*HYPERLINK\s+(?:""(?<uri>[^""]*)""|(?<uri>\S+))", RegexOptions.IgnoreCase);

        private readonly RtfDocumentModel _model;
        private readonly int _field;

        internal Hyperlink(RtfDocumentModel model, int field)
        {
            _model = model;
            _field = field;
        }

        private List<RtfDocumentModel.Token> InstructionTokens
        {
            get
            {
                return _model.Tokens.Where(t => t.FieldInstruction == _field && t.Kind == RtfDocumentModel.TokenKind.Text).ToList();
            }
        }

        private string Instruction
        {
            get { return string.Concat(InstructionTokens.Select(t => t.Value)); }
        }

        internal bool IsHyperlink
        {
            get { return _InstructionRegex.IsMatch(Instruction); }
        }

        /// <summary>
        /// The link target.
        /// </summary>
        public string NavigateUri
        {
            get
            {
                Match m = _InstructionRegex.Match(Instruction);
                return m.Success ? m.Groups["uri"].Value : null;
            }
            set
            {
                string instruction = Instruction;
                Match m = _InstructionRegex.Match(instruction);
                if (!m.Success)
                    return;
                Group uri = m.Groups["uri"];
                string newInstruction = instruction.Substring(0, uri.Index) + (value ?? "") + instruction.Substring(uri.Index + uri.Length);
                List<RtfDocumentModel.Token> tokens = InstructionTokens;
                tokens[0].Value = newInstruction;
                for (int i = 1; i < tokens.Count; i++)
                    tokens[i].Value = "";
            }
        }
    }
}
