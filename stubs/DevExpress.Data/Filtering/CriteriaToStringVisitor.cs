// Small stand-in for the DevExpress.Data library, written from the project's callers.
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace DevExpress.Data.Filtering
{
    /// <summary>
    /// Writes an operator tree as criteria text that CriteriaParser reads back into an equal tree:
    /// [Name] = 'x' And ([Id] In (1, 2) Or Contains([Title], 'a')).
    /// </summary>
    public class CriteriaToStringVisitor : IClientCriteriaVisitor<string>
    {
        public static string Format(CriteriaOperator op)
        {
            if (ReferenceEquals(op, null)) return string.Empty;
            return op.Accept(new CriteriaToStringVisitor());
        }

        private string Process(CriteriaOperator op)
        {
            if (ReferenceEquals(op, null)) return "null";
            return op.Accept(this);
        }

        /// <summary>Operators that hold other conditions are put in parentheses when nested.</summary>
        private string ProcessNested(CriteriaOperator op)
        {
            string text = Process(op);
            if (op is GroupOperator || op is BinaryOperator || op is UnaryOperator || op is InOperator || op is BetweenOperator)
            {
                return "(" + text + ")";
            }
            return text;
        }

        public string Visit(BetweenOperator theOperator)
        {
            return ProcessNested(theOperator.TestExpression) + " Between(" + Process(theOperator.BeginExpression) + ", " + Process(theOperator.EndExpression) + ")";
        }

        public string Visit(BinaryOperator theOperator)
        {
            return ProcessNested(theOperator.LeftOperand) + " " + GetOperatorString(theOperator.OperatorType) + " " + ProcessNested(theOperator.RightOperand);
        }

        public static string GetOperatorString(BinaryOperatorType type)
        {
            switch (type)
            {
                case BinaryOperatorType.Equal: return "=";
                case BinaryOperatorType.NotEqual: return "<>";
                case BinaryOperatorType.Greater: return ">";
                case BinaryOperatorType.Less: return "<";
                case BinaryOperatorType.LessOrEqual: return "<=";
                case BinaryOperatorType.GreaterOrEqual: return ">=";
                // Only the six comparison types are written, and any other BinaryOperatorType
                // value throws. The DevExpress visitor also writes arithmetic and bitwise
                // operators.
                default: throw new ArgumentOutOfRangeException("type");
            }
        }

        public string Visit(UnaryOperator theOperator)
        {
            if (theOperator.OperatorType == UnaryOperatorType.Not)
            {
                return "Not " + "(" + Process(theOperator.Operand) + ")";
            }
            // Every unary type other than Not is written as Is Null. DevExpress writes Minus, Plus
            // and BitwiseNot as prefix operators instead.
            return ProcessNested(theOperator.Operand) + " Is Null";
        }

        public string Visit(InOperator theOperator)
        {
            return ProcessNested(theOperator.LeftOperand) + " In (" + string.Join(", ", theOperator.Operands.Select(Process)) + ")";
        }

        public string Visit(GroupOperator theOperator)
        {
            var operands = theOperator.Operands.Where(o => !ReferenceEquals(o, null)).ToList();
            if (operands.Count == 0)
            {
                // An empty And holds for everything, an empty Or for nothing.
                return theOperator.OperatorType == GroupOperatorType.And ? "True" : "False";
            }
            string separator = theOperator.OperatorType == GroupOperatorType.And ? " And " : " Or ";
            return string.Join(separator, operands.Select(o => o is GroupOperator ? "(" + Process(o) + ")" : Process(o)));
        }

        public string Visit(OperandValue theOperand)
        {
            return FormatValue(theOperand.Value);
        }

        public string Visit(FunctionOperator theOperator)
        {
            if (theOperator.OperatorType == FunctionOperatorType.Custom)
            {
                string name = theOperator.Operands.Count > 0 && theOperator.Operands[0] is OperandValue
                    ? Convert.ToString(((OperandValue)theOperator.Operands[0]).Value, CultureInfo.InvariantCulture) : "Custom";
                return name + "(" + string.Join(", ", theOperator.Operands.Skip(1).Select(Process)) + ")";
            }
            return theOperator.OperatorType.ToString() + "(" + string.Join(", ", theOperator.Operands.Select(Process)) + ")";
        }

        public string Visit(OperandProperty theOperand)
        {
            string name = theOperand.PropertyName ?? string.Empty;
            return "[" + name.Replace("\\", "\\\\").Replace("]", "\\]") + "]";
        }

        /// <summary>Writes a value as a literal of the criteria language.</summary>
        public static string FormatValue(object value)
        {
            if (value == null) return "null";
            if (value is string) return "'" + ((string)value).Replace("'", "''") + "'";
            if (value is char) return "'" + value.ToString().Replace("'", "''") + "'c";
            if (value is bool) return (bool)value ? "True" : "False";
            if (value is DateTime)
            {
                DateTime date = (DateTime)value;
                if (date.TimeOfDay == TimeSpan.Zero) return "#" + date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "#";
                if (date.Millisecond == 0 && date.Ticks % TimeSpan.TicksPerSecond == 0) return "#" + date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "#";
                return "#" + date.ToString("yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture) + "#";
            }
            if (value is Guid) return "{" + ((Guid)value).ToString() + "}";
            if (value is Enum) return "##Enum#" + value.GetType().FullName + "," + value.ToString() + "#";
            if (value is int || value is short || value is byte || value is sbyte || value is ushort)
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            if (value is uint) return ((uint)value).ToString(CultureInfo.InvariantCulture) + "u";
            if (value is long) return ((long)value).ToString(CultureInfo.InvariantCulture) + "L";
            if (value is ulong) return ((ulong)value).ToString(CultureInfo.InvariantCulture) + "uL";
            if (value is decimal) return ((decimal)value).ToString(CultureInfo.InvariantCulture) + "m";
            if (value is float) return ((float)value).ToString("R", CultureInfo.InvariantCulture) + "f";
            if (value is double)
            {
                string text = ((double)value).ToString("R", CultureInfo.InvariantCulture);
                if (text.IndexOfAny(new[] { '.', 'E', 'e', 'N', 'I' }) < 0) text += ".0";
                return text;
            }
            return "'" + Convert.ToString(value, CultureInfo.InvariantCulture).Replace("'", "''") + "'";
        }
    }
}
