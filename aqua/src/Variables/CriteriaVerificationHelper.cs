/*
 * Decides whether a DevExpress filter criteria uses only properties that the given fields know.
 * IsCriteriaValidForProjectTemplate puts each field's title and property name into one
 * case-insensitive set. GetPropertyNames walks the operator tree and yields the name of every
 * OperandProperty it reaches, and each of those names must be in that set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Fields;
using DevExpress.Data.Filtering;

namespace aqua.Variables
{
    /// <summary>
    /// Checks filter criteria against the fields of a project template.
    /// </summary>
    public static class CriteriaVerificationHelper
    {
        /// <summary>
        /// True if every property the criteria refer to is a field (by title or property name, case-insensitive) of
        /// the given fields; a null criteria is valid.
        /// </summary>
        public static bool IsCriteriaValidForProjectTemplate(CriteriaOperator _criteria, IEnumerable<AbstractField> _fields)
        {
            if (ReferenceEquals(_criteria, null))
                return true;
            var known = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (AbstractField field in _fields)
            {
                if (field.Title != null) known.Add(field.Title);
                if (field.PropertyName != null) known.Add(field.PropertyName);
            }
            // All over an empty sequence is true, so a criteria with no property reference, such
            // as a lone constant, passes. All also stops at the first unknown name, and because
            // GetPropertyNames yields lazily, the tree walk stops there too.
            return GetPropertyNames(_criteria).All(known.Contains);
        }

        private static IEnumerable<string> GetPropertyNames(CriteriaOperator _criteria)
        {
            // Walks the tree with an explicit stack instead of recursion, so deeply nested
            // criteria don't deepen the call stack. Names come out in no particular source order,
            // which All does not need.
            var stack = new Stack<CriteriaOperator>();
            stack.Push(_criteria);
            while (stack.Count > 0)
            {
                CriteriaOperator current = stack.Pop();
                // An operator kind not matched below, such as a constant value, ends the walk
                // along that branch without yielding anything.
                switch (current)
                {
                    // Null children, such as an absent operand, are skipped.
                    case null:
                        break;
                    case OperandProperty property:
                        yield return property.PropertyName;
                        break;
                    case BinaryOperator binary:
                        stack.Push(binary.LeftOperand);
                        stack.Push(binary.RightOperand);
                        break;
                    case UnaryOperator unary:
                        stack.Push(unary.Operand);
                        break;
                    case GroupOperator group:
                        foreach (CriteriaOperator operand in group.Operands) stack.Push(operand);
                        break;
                    case InOperator inOperator:
                        stack.Push(inOperator.LeftOperand);
                        foreach (CriteriaOperator operand in inOperator.Operands) stack.Push(operand);
                        break;
                    case BetweenOperator between:
                        stack.Push(between.TestExpression);
                        stack.Push(between.BeginExpression);
                        stack.Push(between.EndExpression);
                        break;
                    case FunctionOperator function:
                        foreach (CriteriaOperator operand in function.Operands) stack.Push(operand);
                        break;
                }
            }
        }
    }
}
