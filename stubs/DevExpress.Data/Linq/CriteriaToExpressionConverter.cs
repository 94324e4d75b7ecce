// Small stand-in for the DevExpress.Data library, written from the project's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using DevExpress.Data.Filtering;

namespace DevExpress.Data.Linq
{
    /// <summary>Turns a criteria operator into a LINQ expression over an element parameter.</summary>
    public interface ICriteriaToExpressionConverter
    {
        Expression Convert(ParameterExpression thisExpression, CriteriaOperator op);
    }

    /// <summary>
    /// Converts criteria to LINQ expressions for in-memory or LINQ-provider filtering:
    /// comparisons, And/Or/Not, Is Null, In, Between, Contains/StartsWith/EndsWith,
    /// IsNull/IsNullOrEmpty and Like. Property paths [A.B] are followed member by member;
    /// values are converted to the property's type (enums from names or numbers).
    /// </summary>
    public class CriteriaToExpressionConverter : ICriteriaToExpressionConverter
    {
        public Expression Convert(ParameterExpression thisExpression, CriteriaOperator op)
        {
            if (ReferenceEquals(op, null)) return Expression.Constant(true);
            return new Builder(thisExpression).Build(op);
        }

        private class Builder
        {
            private readonly ParameterExpression _This;

            public Builder(ParameterExpression thisExpression)
            {
                _This = thisExpression;
            }

            public Expression Build(CriteriaOperator op)
            {
                Expression result = BuildAny(op, null);
                return ToBoolean(result);
            }

            private static Expression ToBoolean(Expression expression)
            {
                if (expression.Type == typeof(bool)) return expression;
                if (expression.Type == typeof(bool?)) return Expression.Equal(expression, Expression.Constant(true, typeof(bool?)));
                throw new InvalidOperationException("Criteria does not give a boolean: " + expression);
            }

            private Expression BuildAny(CriteriaOperator op, Type hint)
            {
                if (ReferenceEquals(op, null)) return Expression.Constant(null, hint ?? typeof(object));
                if (op is OperandProperty) return BuildProperty(((OperandProperty)op).PropertyName);
                if (op is OperandValue) return BuildValue(((OperandValue)op).Value, hint);
                if (op is GroupOperator) return BuildGroup((GroupOperator)op);
                if (op is BinaryOperator)
                {
                    var bin = (BinaryOperator)op;
                    return BuildComparison(bin.LeftOperand, bin.RightOperand, bin.OperatorType);
                }
                if (op is UnaryOperator)
                {
                    var un = (UnaryOperator)op;
                    // Every unary operator other than Not becomes an is-null test in this stub, so
                    // Minus, Plus and BitwiseNot give a null check; DevExpress converts them as
                    // negation, identity and bitwise complement.
                    if (un.OperatorType == UnaryOperatorType.Not) return Expression.Not(Build(un.Operand));
                    return BuildIsNull(BuildAny(un.Operand, null));
                }
                if (op is InOperator)
                {
                    var inOp = (InOperator)op;
                    Expression result = null;
                    foreach (var value in inOp.Operands)
                    {
                        Expression eq = BuildComparison(inOp.LeftOperand, value, BinaryOperatorType.Equal);
                        result = result == null ? eq : Expression.OrElse(result, eq);
                    }
                    return result ?? Expression.Constant(false);
                }
                if (op is BetweenOperator)
                {
                    var between = (BetweenOperator)op;
                    return Expression.AndAlso(
                        BuildComparison(between.TestExpression, between.BeginExpression, BinaryOperatorType.GreaterOrEqual),
                        BuildComparison(between.TestExpression, between.EndExpression, BinaryOperatorType.LessOrEqual));
                }
                if (op is FunctionOperator) return BuildFunction((FunctionOperator)op);
                // Other operator kinds, such as aggregates over collection properties, throw here;
                // DevExpress converts them.
                throw new NotSupportedException("Criteria operator " + op.GetType().Name + " cannot be converted to an expression");
            }

            private Expression BuildGroup(GroupOperator group)
            {
                Expression result = null;
                foreach (var operand in group.Operands.Where(o => !ReferenceEquals(o, null)))
                {
                    Expression part = Build(operand);
                    if (result == null) result = part;
                    else result = group.OperatorType == GroupOperatorType.And ? Expression.AndAlso(result, part) : Expression.OrElse(result, part);
                }
                return result ?? Expression.Constant(group.OperatorType == GroupOperatorType.And);
            }

            /// <summary>Follows [A.B.C] from the element; a null step gives null instead of an exception.</summary>
            private Expression BuildProperty(string path)
            {
                if (string.IsNullOrEmpty(path)) throw new ArgumentException("Empty property name in criteria");
                Expression current = _This;
                Expression nullCheck = null;
                string[] parts = path.Split('.');
                for (int i = 0; i < parts.Length; i++)
                {
                    if (i > 0 && !current.Type.IsValueType)
                    {
                        Expression notNull = Expression.NotEqual(current, Expression.Constant(null, current.Type));
                        nullCheck = nullCheck == null ? notNull : Expression.AndAlso(nullCheck, notNull);
                    }
                    current = Expression.PropertyOrField(current, parts[i]);
                }
                if (nullCheck == null) return current;
                Type resultType = current.Type.IsValueType && Nullable.GetUnderlyingType(current.Type) == null
                    ? typeof(Nullable<>).MakeGenericType(current.Type) : current.Type;
                return Expression.Condition(nullCheck, Expression.Convert(current, resultType), Expression.Constant(null, resultType));
            }

            private static Expression BuildValue(object value, Type hint)
            {
                if (hint == null)
                {
                    return value == null ? (Expression)Expression.Constant(null) : Expression.Constant(value);
                }
                return Expression.Constant(ConvertValue(value, hint), hint);
            }

            private static object ConvertValue(object value, Type target)
            {
                Type underlying = Nullable.GetUnderlyingType(target) ?? target;
                if (value == null)
                {
                    if (target.IsValueType && Nullable.GetUnderlyingType(target) == null)
                    {
                        throw new InvalidCastException("null cannot be compared with " + target.Name);
                    }
                    return null;
                }
                if (underlying.IsInstanceOfType(value)) return value;
                if (underlying.IsEnum)
                {
                    if (value is string) return Enum.Parse(underlying, (string)value, true);
                    return Enum.ToObject(underlying, value);
                }
                if (underlying == typeof(Guid) && value is string) return new Guid((string)value);
                if (underlying == typeof(string)) return System.Convert.ToString(value, CultureInfo.InvariantCulture);
                if (underlying == typeof(object)) return value;
                return System.Convert.ChangeType(value, underlying, CultureInfo.InvariantCulture);
            }

            private Expression BuildComparison(CriteriaOperator leftOp, CriteriaOperator rightOp, BinaryOperatorType type)
            {
                Expression left = leftOp is OperandValue ? null : BuildAny(leftOp, null);
                Expression right = rightOp is OperandValue ? null : BuildAny(rightOp, null);
                if (left == null && right == null)
                {
                    left = BuildAny(leftOp, null);
                    right = BuildAny(rightOp, null);
                }
                else if (left == null)
                {
                    left = BuildAny(leftOp, ComparisonType(right.Type, ((OperandValue)leftOp).Value));
                }
                else if (right == null)
                {
                    right = BuildAny(rightOp, ComparisonType(left.Type, ((OperandValue)rightOp).Value));
                }
                Unify(ref left, ref right);

                if (left.Type == typeof(string) && type != BinaryOperatorType.Equal && type != BinaryOperatorType.NotEqual)
                {
                    MethodInfo compare = typeof(string).GetMethod("Compare", new[] { typeof(string), typeof(string), typeof(StringComparison) });
                    left = Expression.Call(compare, left, right, Expression.Constant(StringComparison.Ordinal));
                    right = Expression.Constant(0);
                }
                else if (UnderlyingType(left.Type).IsEnum && type != BinaryOperatorType.Equal && type != BinaryOperatorType.NotEqual)
                {
                    Type numeric = Enum.GetUnderlyingType(UnderlyingType(left.Type));
                    if (Nullable.GetUnderlyingType(left.Type) != null) numeric = typeof(Nullable<>).MakeGenericType(numeric);
                    left = Expression.Convert(left, numeric);
                    right = Expression.Convert(right, numeric);
                }

                switch (type)
                {
                    case BinaryOperatorType.Equal: return Expression.Equal(left, right);
                    case BinaryOperatorType.NotEqual: return Expression.NotEqual(left, right);
                    case BinaryOperatorType.Greater: return Expression.GreaterThan(left, right);
                    case BinaryOperatorType.GreaterOrEqual: return Expression.GreaterThanOrEqual(left, right);
                    case BinaryOperatorType.Less: return Expression.LessThan(left, right);
                    case BinaryOperatorType.LessOrEqual: return Expression.LessThanOrEqual(left, right);
                    // Arithmetic and bitwise operators (Plus, Minus, Multiply, Divide, Modulo and
                    // the bitwise ones) throw in this stub; DevExpress builds arithmetic
                    // expressions for them.
                    default: throw new NotSupportedException("Binary operator " + type);
                }
            }

            /// <summary>A null value compared with a plain value type makes the comparison nullable.</summary>
            private static Type ComparisonType(Type other, object value)
            {
                if (value == null && other.IsValueType && Nullable.GetUnderlyingType(other) == null)
                {
                    return typeof(Nullable<>).MakeGenericType(other);
                }
                return other;
            }

            private static Type UnderlyingType(Type type)
            {
                return Nullable.GetUnderlyingType(type) ?? type;
            }

            private static void Unify(ref Expression left, ref Expression right)
            {
                if (left.Type == right.Type) return;
                bool leftNullable = !left.Type.IsValueType || Nullable.GetUnderlyingType(left.Type) != null;
                bool rightNullable = !right.Type.IsValueType || Nullable.GetUnderlyingType(right.Type) != null;
                Type leftBase = UnderlyingType(left.Type);
                Type rightBase = UnderlyingType(right.Type);
                Type common = leftBase;
                if (leftBase != rightBase)
                {
                    if (IsNumeric(leftBase) && IsNumeric(rightBase)) common = WiderNumeric(leftBase, rightBase);
                    else if (right.Type == typeof(object)) common = leftBase;
                    else if (left.Type == typeof(object)) common = rightBase;
                }
                if (common.IsValueType && (leftNullable || rightNullable)) common = typeof(Nullable<>).MakeGenericType(common);
                if (left.Type != common) left = Expression.Convert(left, common);
                if (right.Type != common) right = Expression.Convert(right, common);
            }

            private static readonly Type[] NumericOrder =
            {
                typeof(byte), typeof(sbyte), typeof(short), typeof(ushort), typeof(int), typeof(uint),
                typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(decimal)
            };

            private static bool IsNumeric(Type type)
            {
                return Array.IndexOf(NumericOrder, type) >= 0;
            }

            private static Type WiderNumeric(Type a, Type b)
            {
                return Array.IndexOf(NumericOrder, a) >= Array.IndexOf(NumericOrder, b) ? a : b;
            }

            private static Expression BuildIsNull(Expression operand)
            {
                if (operand.Type.IsValueType && Nullable.GetUnderlyingType(operand.Type) == null) return Expression.Constant(false);
                return Expression.Equal(operand, Expression.Constant(null, operand.Type));
            }

            private Expression BuildString(CriteriaOperator op)
            {
                Expression expression = BuildAny(op, typeof(string));
                if (expression.Type != typeof(string))
                {
                    expression = Expression.Call(typeof(System.Convert).GetMethod("ToString", new[] { typeof(object), typeof(IFormatProvider) }),
                        Expression.Convert(expression, typeof(object)), Expression.Constant(CultureInfo.InvariantCulture, typeof(IFormatProvider)));
                }
                return expression;
            }

            private Expression BuildFunction(FunctionOperator function)
            {
                var operands = function.Operands;
                switch (function.OperatorType)
                {
                    case FunctionOperatorType.IsNull:
                        return BuildIsNull(BuildAny(operands[0], null));
                    case FunctionOperatorType.IsNullOrEmpty:
                        return Expression.Call(typeof(string).GetMethod("IsNullOrEmpty", new[] { typeof(string) }), BuildString(operands[0]));
                    case FunctionOperatorType.Contains:
                        return StringTest(operands[0], operands[1], "Contains");
                    case FunctionOperatorType.StartsWith:
                        return StringTest(operands[0], operands[1], "StartsWith");
                    case FunctionOperatorType.EndsWith:
                        return StringTest(operands[0], operands[1], "EndsWith");
                    case FunctionOperatorType.Custom:
                        string name = operands.Count > 0 && operands[0] is OperandValue ? System.Convert.ToString(((OperandValue)operands[0]).Value) : null;
                        if (string.Equals(name, "Like", StringComparison.OrdinalIgnoreCase) && operands.Count == 3)
                        {
                            Expression text = BuildString(operands[1]);
                            Expression pattern = BuildString(operands[2]);
                            return Expression.Call(typeof(Builder).GetMethod("IsLike", BindingFlags.Static | BindingFlags.NonPublic), text, pattern);
                        }
                        throw new NotSupportedException("Criteria function " + name + " cannot be converted to an expression");
                    // Functions other than IsNull, IsNullOrEmpty, Contains, StartsWith, EndsWith
                    // and a custom Like throw here; DevExpress converts many more, such as Upper,
                    // Lower, Len and Substring.
                    default:
                        throw new NotSupportedException("Criteria function " + function.OperatorType + " cannot be converted to an expression");
                }
            }

            /// <summary>Text tests are case-insensitive, and a null text does not match.</summary>
            private Expression StringTest(CriteriaOperator textOp, CriteriaOperator valueOp, string method)
            {
                Expression text = BuildString(textOp);
                Expression value = BuildString(valueOp);
                MethodInfo toUpper = typeof(string).GetMethod("ToUpperInvariant", Type.EmptyTypes);
                Expression call = Expression.Call(Expression.Call(text, toUpper), typeof(string).GetMethod(method, new[] { typeof(string) }), Expression.Call(value, toUpper));
                return Expression.AndAlso(Expression.NotEqual(text, Expression.Constant(null, typeof(string))), call);
            }

            /// <summary>SQL-like match: % is any text, _ one character, case-insensitive.</summary>
            private static bool IsLike(string text, string pattern)
            {
                if (text == null || pattern == null) return false;
                var regex = new StringBuilder("^");
                foreach (char c in pattern)
                {
                    if (c == '%') regex.Append(".*");
                    else if (c == '_') regex.Append('.');
                    else regex.Append(Regex.Escape(c.ToString()));
                }
                regex.Append('$');
                return Regex.IsMatch(text, regex.ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline);
            }
        }
    }
}
