// Small stand-in for the DevExpress.Data library, written from the project's callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace DevExpress.Data.Filtering
{
    /// <summary>Thrown by CriteriaOperator.Parse for text that is not valid criteria.</summary>
    [Serializable]
    public class CriteriaParserException : Exception
    {
        public CriteriaParserException(string message) : base(message)
        {
        }

        protected CriteriaParserException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Recursive-descent parser of the criteria language, lowest precedence first:
    /// Or (||) ; And (&amp;&amp;) ; Not (!) ; comparisons (=, ==, &lt;&gt;, !=, &lt;, &lt;=, &gt;, &gt;=),
    /// Is [Not] Null, [Not] In (...), [Not] Between(a, b), [Not] Like ; operands: [Property],
    /// bare property names, ?, 'text', numbers (suffixes m, L, f, u), #date#, {guid},
    /// ##Enum#Type,Member#, True, False, null, Function(args) and (expr).
    /// </summary>
    internal class CriteriaParser
    {
        private enum TokenKind
        {
            End,
            Property,
            Value,
            Parameter,
            Identifier,
            Symbol
        }

        private class Token
        {
            public TokenKind Kind;
            public string Text;
            public object Value;
            public int Position;
        }

        private readonly string _Text;
        private readonly object[] _Parameters;
        private int _ParameterIndex;
        private readonly List<Token> _Tokens = new List<Token>();
        private int _Pos;

        public CriteriaParser(string text, object[] parameters)
        {
            _Text = text;
            _Parameters = parameters ?? new object[0];
        }

        public CriteriaOperator Parse()
        {
            if (string.IsNullOrWhiteSpace(_Text)) return null;
            Tokenize();
            CriteriaOperator result = ParseOr();
            if (Current.Kind != TokenKind.End)
            {
                throw Error("Unexpected '" + Current.Text + "'");
            }
            return result;
        }

        #region tokens

        private Token Current
        {
            get { return _Tokens[_Pos]; }
        }

        private Token Peek(int offset)
        {
            int index = Math.Min(_Pos + offset, _Tokens.Count - 1);
            return _Tokens[index];
        }

        private CriteriaParserException Error(string message)
        {
            return new CriteriaParserException(message + " at position " + Current.Position + " in criteria: " + _Text);
        }

        private bool IsKeyword(Token token, string keyword)
        {
            return token.Kind == TokenKind.Identifier && string.Equals(token.Text, keyword, StringComparison.OrdinalIgnoreCase);
        }

        private bool IsSymbol(Token token, string symbol)
        {
            return token.Kind == TokenKind.Symbol && token.Text == symbol;
        }

        private void Expect(string symbol)
        {
            if (!IsSymbol(Current, symbol))
            {
                throw Error("'" + symbol + "' expected");
            }
            _Pos++;
        }

        private void ExpectKeyword(string keyword)
        {
            if (!IsKeyword(Current, keyword))
            {
                throw Error("'" + keyword + "' expected");
            }
            _Pos++;
        }

        private void Tokenize()
        {
            int i = 0;
            string s = _Text;
            while (i < s.Length)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }
                int start = i;
                if (c == '[')
                {
                    var name = new StringBuilder();
                    i++;
                    while (i < s.Length && s[i] != ']')
                    {
                        if (s[i] == '\\' && i + 1 < s.Length)
                        {
                            i++;
                        }
                        name.Append(s[i]);
                        i++;
                    }
                    if (i >= s.Length) throw new CriteriaParserException("Unterminated property name at position " + start + " in criteria: " + s);
                    i++;
                    Add(TokenKind.Property, name.ToString(), null, start);
                }
                else if (c == '\'')
                {
                    var text = new StringBuilder();
                    i++;
                    while (true)
                    {
                        if (i >= s.Length) throw new CriteriaParserException("Unterminated string at position " + start + " in criteria: " + s);
                        if (s[i] == '\'')
                        {
                            if (i + 1 < s.Length && s[i + 1] == '\'')
                            {
                                text.Append('\'');
                                i += 2;
                                continue;
                            }
                            i++;
                            break;
                        }
                        text.Append(s[i]);
                        i++;
                    }
                    object value = text.ToString();
                    // 'x'c is a character literal.
                    if (i < s.Length && (s[i] == 'c' || s[i] == 'C') && text.Length == 1 && (i + 1 >= s.Length || !IsIdentifierChar(s[i + 1])))
                    {
                        value = text[0];
                        i++;
                    }
                    Add(TokenKind.Value, s.Substring(start, i - start), value, start);
                }
                else if (c == '#')
                {
                    int end;
                    if (i + 1 < s.Length && s[i + 1] == '#' && string.Compare(s, i, "##Enum#", 0, 7, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        end = s.IndexOf('#', i + 7);
                        if (end < 0) throw new CriteriaParserException("Unterminated enum literal at position " + start + " in criteria: " + s);
                        string body = s.Substring(i + 7, end - i - 7);
                        i = end + 1;
                        Add(TokenKind.Value, s.Substring(start, i - start), ParseEnum(body), start);
                    }
                    else
                    {
                        end = s.IndexOf('#', i + 1);
                        if (end < 0) throw new CriteriaParserException("Unterminated date at position " + start + " in criteria: " + s);
                        string body = s.Substring(i + 1, end - i - 1);
                        i = end + 1;
                        Add(TokenKind.Value, s.Substring(start, i - start), ParseDate(body), start);
                    }
                }
                else if (c == '{')
                {
                    int end = s.IndexOf('}', i + 1);
                    if (end < 0) throw new CriteriaParserException("Unterminated guid at position " + start + " in criteria: " + s);
                    string body = s.Substring(i + 1, end - i - 1);
                    i = end + 1;
                    Add(TokenKind.Value, s.Substring(start, i - start), new Guid(body), start);
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
                {
                    i = ReadNumber(i);
                }
                else if (c == '?')
                {
                    i++;
                    Add(TokenKind.Parameter, "?", null, start);
                }
                else if (char.IsLetter(c) || c == '_' || c == '@')
                {
                    while (i < s.Length && IsIdentifierChar(s[i]))
                    {
                        i++;
                    }
                    Add(TokenKind.Identifier, s.Substring(start, i - start), null, start);
                }
                else
                {
                    string two = i + 1 < s.Length ? s.Substring(i, 2) : null;
                    if (two == "<>" || two == "<=" || two == ">=" || two == "!=" || two == "==" || two == "&&" || two == "||")
                    {
                        i += 2;
                        Add(TokenKind.Symbol, two, null, start);
                    }
                    else if ("=<>()!,-+".IndexOf(c) >= 0)
                    {
                        i++;
                        Add(TokenKind.Symbol, c.ToString(), null, start);
                    }
                    else
                    {
                        throw new CriteriaParserException("Unexpected character '" + c + "' at position " + start + " in criteria: " + s);
                    }
                }
            }
            Add(TokenKind.End, "<end>", null, s.Length);
        }

        private static bool IsIdentifierChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_' || c == '.' || c == '@';
        }

        private void Add(TokenKind kind, string text, object value, int position)
        {
            _Tokens.Add(new Token { Kind = kind, Text = text, Value = value, Position = position });
        }

        private int ReadNumber(int i)
        {
            string s = _Text;
            int start = i;
            bool isReal = false;
            while (i < s.Length && char.IsDigit(s[i])) i++;
            if (i < s.Length && s[i] == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1]))
            {
                isReal = true;
                i++;
                while (i < s.Length && char.IsDigit(s[i])) i++;
            }
            if (i < s.Length && (s[i] == 'e' || s[i] == 'E') && i + 1 < s.Length
                && (char.IsDigit(s[i + 1]) || ((s[i + 1] == '-' || s[i + 1] == '+') && i + 2 < s.Length && char.IsDigit(s[i + 2]))))
            {
                isReal = true;
                i += 2;
                while (i < s.Length && char.IsDigit(s[i])) i++;
            }
            string number = s.Substring(start, i - start);
            string suffix = "";
            while (i < s.Length && char.IsLetter(s[i]))
            {
                suffix += s[i];
                i++;
            }
            object value;
            switch (suffix.ToLowerInvariant())
            {
                case "":
                    if (isReal)
                    {
                        value = double.Parse(number, NumberStyles.Float, CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        int intValue;
                        long longValue;
                        if (int.TryParse(number, NumberStyles.Integer, CultureInfo.InvariantCulture, out intValue)) value = intValue;
                        else if (long.TryParse(number, NumberStyles.Integer, CultureInfo.InvariantCulture, out longValue)) value = longValue;
                        else value = decimal.Parse(number, NumberStyles.Float, CultureInfo.InvariantCulture);
                    }
                    break;
                case "m":
                    value = decimal.Parse(number, NumberStyles.Float, CultureInfo.InvariantCulture);
                    break;
                case "l":
                    value = long.Parse(number, NumberStyles.Integer, CultureInfo.InvariantCulture);
                    break;
                case "u":
                    value = uint.Parse(number, NumberStyles.Integer, CultureInfo.InvariantCulture);
                    break;
                case "ul":
                    value = ulong.Parse(number, NumberStyles.Integer, CultureInfo.InvariantCulture);
                    break;
                case "f":
                    value = float.Parse(number, NumberStyles.Float, CultureInfo.InvariantCulture);
                    break;
                case "d":
                    value = double.Parse(number, NumberStyles.Float, CultureInfo.InvariantCulture);
                    break;
                default:
                    throw new CriteriaParserException("Unknown number suffix '" + suffix + "' at position " + start + " in criteria: " + s);
            }
            Add(TokenKind.Value, s.Substring(start, i - start), value, start);
            return i;
        }

        private static readonly string[] DateFormats =
        {
            "yyyy-MM-dd", "yyyy-MM-dd HH:mm", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss.FFFFFFF",
            "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ss.FFFFFFF"
        };

        private static DateTime ParseDate(string text)
        {
            DateTime result;
            if (DateTime.TryParseExact(text.Trim(), DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
            {
                return result;
            }
            return DateTime.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>"Namespace.Type,Member": the enum value when the type is loaded, else the member name.</summary>
        private static object ParseEnum(string body)
        {
            int comma = body.LastIndexOf(',');
            if (comma < 0) return body;
            string typeName = body.Substring(0, comma).Trim();
            string member = body.Substring(comma + 1).Trim();
            Type type = Type.GetType(typeName, false);
            if (type == null)
            {
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    type = assembly.GetType(typeName, false);
                    if (type != null) break;
                }
            }
            if (type != null && type.IsEnum)
            {
                return Enum.Parse(type, member);
            }
            return member;
        }

        #endregion

        #region grammar

        private CriteriaOperator ParseOr()
        {
            var operands = new List<CriteriaOperator> { ParseAnd() };
            while (IsKeyword(Current, "Or") || IsSymbol(Current, "||"))
            {
                _Pos++;
                operands.Add(ParseAnd());
            }
            return MakeGroup(GroupOperatorType.Or, operands);
        }

        private CriteriaOperator ParseAnd()
        {
            var operands = new List<CriteriaOperator> { ParseNot() };
            while (IsKeyword(Current, "And") || IsSymbol(Current, "&&"))
            {
                _Pos++;
                operands.Add(ParseNot());
            }
            return MakeGroup(GroupOperatorType.And, operands);
        }

        /// <summary>A chain of the same kind becomes one group; an operand in parentheses stays a group of its own.</summary>
        private static CriteriaOperator MakeGroup(GroupOperatorType type, List<CriteriaOperator> operands)
        {
            if (operands.Count == 1) return operands[0];
            return new GroupOperator(type, operands);
        }

        private CriteriaOperator ParseNot()
        {
            if (IsKeyword(Current, "Not") || IsSymbol(Current, "!"))
            {
                _Pos++;
                return new UnaryOperator(UnaryOperatorType.Not, ParseNot());
            }
            return ParseComparison();
        }

        private CriteriaOperator ParseComparison()
        {
            CriteriaOperator left = ParseSigned();
            Token token = Current;
            if (token.Kind == TokenKind.Symbol)
            {
                BinaryOperatorType? type = null;
                switch (token.Text)
                {
                    case "=":
                    case "==": type = BinaryOperatorType.Equal; break;
                    case "<>":
                    case "!=": type = BinaryOperatorType.NotEqual; break;
                    case "<": type = BinaryOperatorType.Less; break;
                    case "<=": type = BinaryOperatorType.LessOrEqual; break;
                    case ">": type = BinaryOperatorType.Greater; break;
                    case ">=": type = BinaryOperatorType.GreaterOrEqual; break;
                }
                if (type.HasValue)
                {
                    _Pos++;
                    CriteriaOperator right = ParseSigned();
                    return new BinaryOperator(left, right, type.Value);
                }
                return left;
            }
            if (IsKeyword(token, "Is"))
            {
                _Pos++;
                bool negate = false;
                if (IsKeyword(Current, "Not"))
                {
                    negate = true;
                    _Pos++;
                }
                ExpectKeyword("Null");
                CriteriaOperator isNull = new UnaryOperator(UnaryOperatorType.IsNull, left);
                return negate ? new UnaryOperator(UnaryOperatorType.Not, isNull) : isNull;
            }
            bool not = false;
            if (IsKeyword(token, "Not") && (IsKeyword(Peek(1), "In") || IsKeyword(Peek(1), "Between") || IsKeyword(Peek(1), "Like")))
            {
                not = true;
                _Pos++;
                token = Current;
            }
            CriteriaOperator result = null;
            if (IsKeyword(token, "In"))
            {
                _Pos++;
                Expect("(");
                var operands = new List<CriteriaOperator>();
                if (!IsSymbol(Current, ")"))
                {
                    operands.Add(ParseOr());
                    while (IsSymbol(Current, ","))
                    {
                        _Pos++;
                        operands.Add(ParseOr());
                    }
                }
                Expect(")");
                result = new InOperator(left, operands);
            }
            else if (IsKeyword(token, "Between"))
            {
                _Pos++;
                Expect("(");
                CriteriaOperator begin = ParseOr();
                Expect(",");
                CriteriaOperator end = ParseOr();
                Expect(")");
                result = new BetweenOperator(left, begin, end);
            }
            else if (IsKeyword(token, "Like"))
            {
                _Pos++;
                CriteriaOperator pattern = ParseSigned();
                result = new FunctionOperator(FunctionOperatorType.Custom, new ConstantValue("Like"), left, pattern);
            }
            if (result == null)
            {
                return left;
            }
            return not ? new UnaryOperator(UnaryOperatorType.Not, result) : result;
        }

        /// <summary>A minus sign before a number literal makes it negative.</summary>
        private CriteriaOperator ParseSigned()
        {
            // Plus and minus are read only as signs of a number literal, and a sign before
            // anything else throws. DevExpress parses them as binary arithmetic, as in [A] - [B],
            // and as unary operators on any operand.
            if (IsSymbol(Current, "-") || IsSymbol(Current, "+"))
            {
                bool minus = Current.Text == "-";
                _Pos++;
                CriteriaOperator operand = ParseSigned();
                var value = operand as OperandValue;
                if (value == null || value.Value == null || !IsNumber(value.Value))
                {
                    throw Error("A sign is only allowed before a number");
                }
                if (minus)
                {
                    value.Value = Negate(value.Value);
                }
                return value;
            }
            return ParsePrimary();
        }

        private static bool IsNumber(object value)
        {
            return value is int || value is long || value is double || value is float || value is decimal;
        }

        private static object Negate(object value)
        {
            if (value is int) return -(int)value;
            if (value is long) return -(long)value;
            if (value is double) return -(double)value;
            if (value is float) return -(float)value;
            return -(decimal)value;
        }

        private CriteriaOperator ParsePrimary()
        {
            Token token = Current;
            switch (token.Kind)
            {
                // A property here is always a plain OperandProperty. DevExpress also reads
                // collection syntax after a property, such as [Orders][[Qty] > 1].Count(), which
                // this stub rejects as an unexpected token.
                case TokenKind.Property:
                    _Pos++;
                    return new OperandProperty(token.Text);
                case TokenKind.Value:
                    _Pos++;
                    return new ConstantValue(token.Value);
                case TokenKind.Parameter:
                    _Pos++;
                    object parameter = _ParameterIndex < _Parameters.Length ? _Parameters[_ParameterIndex] : null;
                    _ParameterIndex++;
                    return parameter as CriteriaOperator ?? new OperandValue(parameter);
                case TokenKind.Symbol:
                    if (token.Text == "(")
                    {
                        _Pos++;
                        CriteriaOperator inner = ParseOr();
                        Expect(")");
                        return inner;
                    }
                    throw Error("Unexpected '" + token.Text + "'");
                case TokenKind.Identifier:
                    _Pos++;
                    if (IsSymbol(Current, "("))
                    {
                        return ParseFunction(token.Text);
                    }
                    if (string.Equals(token.Text, "True", StringComparison.OrdinalIgnoreCase)) return new ConstantValue(true);
                    if (string.Equals(token.Text, "False", StringComparison.OrdinalIgnoreCase)) return new ConstantValue(false);
                    if (string.Equals(token.Text, "null", StringComparison.OrdinalIgnoreCase)) return new ConstantValue(null);
                    // A bare name is a property.
                    return new OperandProperty(token.Text);
                default:
                    throw Error("Operand expected");
            }
        }

        private CriteriaOperator ParseFunction(string name)
        {
            Expect("(");
            var arguments = new List<CriteriaOperator>();
            if (!IsSymbol(Current, ")"))
            {
                arguments.Add(ParseOr());
                while (IsSymbol(Current, ","))
                {
                    _Pos++;
                    arguments.Add(ParseOr());
                }
            }
            Expect(")");
            FunctionOperatorType type;
            if (!string.Equals(name, "Custom", StringComparison.OrdinalIgnoreCase)
                && Enum.TryParse(name, true, out type) && !char.IsDigit(name[0]))
            {
                return new FunctionOperator(type, arguments);
            }
            // Functions without a type of their own keep their name as the first operand.
            arguments.Insert(0, new ConstantValue(name));
            return new FunctionOperator(FunctionOperatorType.Custom, arguments);
        }

        #endregion
    }
}
