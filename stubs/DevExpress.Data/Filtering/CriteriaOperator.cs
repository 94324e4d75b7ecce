// Small stand-in for the DevExpress.Data library, written from the project's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DevExpress.Data.Filtering
{
    #region enums

    /// <summary>
    /// This stub's enum has only the six comparisons, while the DevExpress enum also has arithmetic
    /// and bitwise operators such as Plus, Minus, Multiply, Divide, Modulo, BitwiseAnd, BitwiseOr
    /// and BitwiseXor.
    /// </summary>
    public enum BinaryOperatorType
    {
        Equal,
        NotEqual,
        Greater,
        Less,
        LessOrEqual,
        GreaterOrEqual
    }

    public enum GroupOperatorType
    {
        And,
        Or
    }

    /// <summary>
    /// This stub's enum has only Not and IsNull, while the DevExpress enum also has BitwiseNot,
    /// Plus and Minus.
    /// </summary>
    public enum UnaryOperatorType
    {
        Not,
        IsNull
    }

    /// <summary>
    /// This stub's enum has Custom, IsNull, the string tests and the Outlook interval tests only,
    /// while the DevExpress enum also has None and many more functions, such as Iif, Len,
    /// Substring, Upper and the date functions.
    /// </summary>
    public enum FunctionOperatorType
    {
        Custom,
        IsNull,
        IsNullOrEmpty,
        Contains,
        StartsWith,
        EndsWith,
        IsOutlookIntervalBeyondThisYear,
        IsOutlookIntervalLaterThisYear,
        IsOutlookIntervalLaterThisMonth,
        IsOutlookIntervalNextWeek,
        IsOutlookIntervalLaterThisWeek,
        IsOutlookIntervalTomorrow,
        IsOutlookIntervalToday,
        IsOutlookIntervalYesterday,
        IsOutlookIntervalEarlierThisWeek,
        IsOutlookIntervalLastWeek,
        IsOutlookIntervalEarlierThisMonth,
        IsOutlookIntervalEarlierThisYear,
        IsOutlookIntervalPriorThisYear
    }

    #endregion

    #region visitors

    /// <summary>Visitor over the operators that carry no property reference.</summary>
    public interface ICriteriaVisitor
    {
        void Visit(BetweenOperator theOperator);
        void Visit(BinaryOperator theOperator);
        void Visit(UnaryOperator theOperator);
        void Visit(InOperator theOperator);
        void Visit(GroupOperator theOperator);
        void Visit(OperandValue theOperand);
        void Visit(FunctionOperator theOperator);
    }

    /// <summary>Visitor that also handles property operands.</summary>
    public interface IClientCriteriaVisitor : ICriteriaVisitor
    {
        void Visit(OperandProperty theOperand);
    }

    public interface ICriteriaVisitor<T>
    {
        T Visit(BetweenOperator theOperator);
        T Visit(BinaryOperator theOperator);
        T Visit(UnaryOperator theOperator);
        T Visit(InOperator theOperator);
        T Visit(GroupOperator theOperator);
        T Visit(OperandValue theOperand);
        T Visit(FunctionOperator theOperator);
    }

    /// <summary>
    /// The DevExpress client visitor also declares Visit overloads for AggregateOperand and
    /// JoinOperand, which this stub leaves out along with those operand classes.
    /// </summary>
    public interface IClientCriteriaVisitor<T> : ICriteriaVisitor<T>
    {
        T Visit(OperandProperty theOperand);
    }

    #endregion

    /// <summary>
    /// Base of every criteria node. Parse reads the criteria language, ToString writes it back in
    /// a form that Parse reads; two operators are equal when their trees are equal.
    /// </summary>
    [Serializable]
    public abstract class CriteriaOperator
    {
        public abstract void Accept(ICriteriaVisitor visitor);

        public abstract T Accept<T>(ICriteriaVisitor<T> visitor);

        protected abstract CriteriaOperator CloneCommon();

        /// <summary>Deep copy of the operator tree.</summary>
        public CriteriaOperator Clone()
        {
            return CloneCommon();
        }

        public static CriteriaOperator Clone(CriteriaOperator op)
        {
            return ReferenceEquals(op, null) ? null : op.Clone();
        }

        /// <summary>
        /// Parses criteria text. Empty text gives null. Each '?' takes the next of the given
        /// parameter values, in order.
        /// </summary>
        public static CriteriaOperator Parse(string criteria, params object[] parameters)
        {
            return new CriteriaParser(criteria, parameters).Parse();
        }

        /// <summary>Combines the non-null operands with And; one operand is returned as it is.</summary>
        public static CriteriaOperator And(params CriteriaOperator[] operands)
        {
            return GroupOperator.Combine(GroupOperatorType.And, operands);
        }

        public static CriteriaOperator And(IEnumerable<CriteriaOperator> operands)
        {
            return GroupOperator.Combine(GroupOperatorType.And, operands);
        }

        /// <summary>Combines the non-null operands with Or; one operand is returned as it is.</summary>
        public static CriteriaOperator Or(params CriteriaOperator[] operands)
        {
            return GroupOperator.Combine(GroupOperatorType.Or, operands);
        }

        public static CriteriaOperator Or(IEnumerable<CriteriaOperator> operands)
        {
            return GroupOperator.Combine(GroupOperatorType.Or, operands);
        }

        public static string ToString(CriteriaOperator criteria)
        {
            return ReferenceEquals(criteria, null) ? string.Empty : criteria.ToString();
        }

        public override string ToString()
        {
            return CriteriaToStringVisitor.Format(this);
        }

        public static bool CriterionEquals(CriteriaOperator left, CriteriaOperator right)
        {
            if (ReferenceEquals(left, right)) return true;
            if (ReferenceEquals(left, null) || ReferenceEquals(right, null)) return false;
            return left.Equals(right);
        }

        internal static int HashOf(CriteriaOperator op)
        {
            return ReferenceEquals(op, null) ? 0 : op.GetHashCode();
        }

        internal static bool ListEquals(IList<CriteriaOperator> left, IList<CriteriaOperator> right)
        {
            if (left.Count != right.Count) return false;
            for (int i = 0; i < left.Count; i++)
            {
                if (!CriterionEquals(left[i], right[i])) return false;
            }
            return true;
        }

        internal static int ListHash(IList<CriteriaOperator> list)
        {
            int hash = 17;
            foreach (var op in list)
            {
                hash = unchecked(hash * 31 + HashOf(op));
            }
            return hash;
        }

        internal static CriteriaOperatorCollection CloneList(IEnumerable<CriteriaOperator> list)
        {
            var result = new CriteriaOperatorCollection();
            foreach (var op in list)
            {
                result.Add(Clone(op));
            }
            return result;
        }

        #region implicit conversion

        /// <summary>A DateTime used where an operand is expected becomes an OperandValue.</summary>
        public static implicit operator CriteriaOperator(DateTime value) { return new OperandValue(value); }

        #endregion
    }

    /// <summary>List of operands of an operator.</summary>
    [Serializable]
    public class CriteriaOperatorCollection : List<CriteriaOperator>
    {
        public CriteriaOperatorCollection()
        {
        }

        public CriteriaOperatorCollection(IEnumerable<CriteriaOperator> operands) : base(operands)
        {
        }
    }

    /// <summary>A reference to a property, written [Name] or [Parent.Name].</summary>
    [Serializable]
    public class OperandProperty : CriteriaOperator
    {
        public OperandProperty()
        {
        }

        public OperandProperty(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; set; }

        public override void Accept(ICriteriaVisitor visitor)
        {
            ((IClientCriteriaVisitor)visitor).Visit(this);
        }

        public override T Accept<T>(ICriteriaVisitor<T> visitor)
        {
            return ((IClientCriteriaVisitor<T>)visitor).Visit(this);
        }

        protected override CriteriaOperator CloneCommon()
        {
            return new OperandProperty(PropertyName);
        }

        public override bool Equals(object obj)
        {
            var other = obj as OperandProperty;
            return other != null && other.GetType() == GetType() && other.PropertyName == PropertyName;
        }

        public override int GetHashCode()
        {
            return PropertyName == null ? 1 : PropertyName.GetHashCode();
        }
    }

    /// <summary>A value. Parsed '?' parameters and values built in code are OperandValues.</summary>
    [Serializable]
    public class OperandValue : CriteriaOperator
    {
        public OperandValue()
        {
        }

        public OperandValue(object value)
        {
            Value = value;
        }

        public virtual object Value { get; set; }

        public override void Accept(ICriteriaVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override T Accept<T>(ICriteriaVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        protected override CriteriaOperator CloneCommon()
        {
            return new OperandValue(Value);
        }

        /// <summary>A ConstantValue and an OperandValue of the same value are equal.</summary>
        public override bool Equals(object obj)
        {
            var other = obj as OperandValue;
            if (other == null) return false;
            if (Value is Array && other.Value is Array)
            {
                return ((Array)Value).Cast<object>().SequenceEqual(((Array)other.Value).Cast<object>());
            }
            return Equals(Value, other.Value);
        }

        public override int GetHashCode()
        {
            if (Value is Array)
            {
                int hash = 19;
                foreach (var item in (Array)Value)
                {
                    hash = unchecked(hash * 31 + (item == null ? 0 : item.GetHashCode()));
                }
                return hash;
            }
            return Value == null ? 2 : Value.GetHashCode();
        }
    }

    /// <summary>A literal written in the criteria text.</summary>
    [Serializable]
    public class ConstantValue : OperandValue
    {
        public ConstantValue()
        {
        }

        public ConstantValue(object value) : base(value)
        {
        }

        protected override CriteriaOperator CloneCommon()
        {
            return new ConstantValue(Value);
        }
    }

    /// <summary>Comparison of two operands: [A] = 'x', [A] &lt;&gt; 1, [A] &gt;= #2020-01-01#.</summary>
    [Serializable]
    public class BinaryOperator : CriteriaOperator
    {
        public BinaryOperator()
        {
        }

        public BinaryOperator(CriteriaOperator leftOperand, CriteriaOperator rightOperand, BinaryOperatorType type)
        {
            LeftOperand = leftOperand;
            RightOperand = rightOperand;
            OperatorType = type;
        }

        public BinaryOperator(string propertyName, object value, BinaryOperatorType type)
            : this(new OperandProperty(propertyName), new OperandValue(value), type)
        {
        }

        public BinaryOperator(string propertyName, object value)
            : this(propertyName, value, BinaryOperatorType.Equal)
        {
        }

        public CriteriaOperator LeftOperand { get; set; }

        public CriteriaOperator RightOperand { get; set; }

        public BinaryOperatorType OperatorType { get; set; }

        public override void Accept(ICriteriaVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override T Accept<T>(ICriteriaVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        protected override CriteriaOperator CloneCommon()
        {
            return new BinaryOperator(Clone(LeftOperand), Clone(RightOperand), OperatorType);
        }

        public override bool Equals(object obj)
        {
            var other = obj as BinaryOperator;
            return other != null && other.GetType() == GetType() && other.OperatorType == OperatorType
                && CriterionEquals(LeftOperand, other.LeftOperand) && CriterionEquals(RightOperand, other.RightOperand);
        }

        public override int GetHashCode()
        {
            return unchecked((int)OperatorType * 7919 + HashOf(LeftOperand) * 31 + HashOf(RightOperand));
        }
    }

    /// <summary>Not / Is Null applied to one operand.</summary>
    [Serializable]
    public class UnaryOperator : CriteriaOperator
    {
        public UnaryOperator()
        {
        }

        public UnaryOperator(UnaryOperatorType operatorType, CriteriaOperator operand)
        {
            OperatorType = operatorType;
            Operand = operand;
        }

        public UnaryOperator(UnaryOperatorType operatorType, string propertyName)
            : this(operatorType, new OperandProperty(propertyName))
        {
        }

        public CriteriaOperator Operand { get; set; }

        public UnaryOperatorType OperatorType { get; set; }

        public override void Accept(ICriteriaVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override T Accept<T>(ICriteriaVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        protected override CriteriaOperator CloneCommon()
        {
            return new UnaryOperator(OperatorType, Clone(Operand));
        }

        public override bool Equals(object obj)
        {
            var other = obj as UnaryOperator;
            return other != null && other.GetType() == GetType() && other.OperatorType == OperatorType && CriterionEquals(Operand, other.Operand);
        }

        public override int GetHashCode()
        {
            return unchecked((int)OperatorType * 104729 + HashOf(Operand));
        }
    }

    /// <summary>And / Or over any number of operands.</summary>
    [Serializable]
    public class GroupOperator : CriteriaOperator
    {
        private CriteriaOperatorCollection _Operands = new CriteriaOperatorCollection();

        public GroupOperator()
        {
        }

        public GroupOperator(params CriteriaOperator[] operands) : this(GroupOperatorType.And, operands)
        {
        }

        public GroupOperator(GroupOperatorType type, params CriteriaOperator[] operands)
            : this(type, (IEnumerable<CriteriaOperator>)operands)
        {
        }

        public GroupOperator(GroupOperatorType type, IEnumerable<CriteriaOperator> operands)
        {
            OperatorType = type;
            if (operands != null)
            {
                _Operands.AddRange(operands);
            }
        }

        public GroupOperatorType OperatorType { get; set; }

        public CriteriaOperatorCollection Operands
        {
            get { return _Operands; }
        }

        /// <summary>
        /// Joins the non-null operands; operands that are groups of the same type are flattened.
        /// No operand gives null and a single operand is returned unchanged.
        /// </summary>
        public static CriteriaOperator Combine(GroupOperatorType type, IEnumerable<CriteriaOperator> operands)
        {
            var list = new List<CriteriaOperator>();
            if (operands != null)
            {
                foreach (var op in operands)
                {
                    if (ReferenceEquals(op, null)) continue;
                    var group = op as GroupOperator;
                    if (group != null && group.GetType() == typeof(GroupOperator) && group.OperatorType == type)
                    {
                        list.AddRange(group.Operands.Where(o => !ReferenceEquals(o, null)));
                    }
                    else
                    {
                        list.Add(op);
                    }
                }
            }
            if (list.Count == 0) return null;
            if (list.Count == 1) return list[0];
            return new GroupOperator(type, list);
        }

        public static CriteriaOperator Combine(GroupOperatorType type, CriteriaOperator left, CriteriaOperator right)
        {
            return Combine(type, new[] { left, right });
        }

        public override void Accept(ICriteriaVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override T Accept<T>(ICriteriaVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        protected override CriteriaOperator CloneCommon()
        {
            return new GroupOperator(OperatorType, CloneList(_Operands));
        }

        public override bool Equals(object obj)
        {
            var other = obj as GroupOperator;
            return other != null && other.GetType() == GetType() && other.OperatorType == OperatorType && ListEquals(_Operands, other._Operands);
        }

        public override int GetHashCode()
        {
            return unchecked((int)OperatorType * 15485863 + ListHash(_Operands));
        }
    }

    /// <summary>[A] In (1, 2, 3).</summary>
    [Serializable]
    public class InOperator : CriteriaOperator
    {
        private CriteriaOperatorCollection _Operands = new CriteriaOperatorCollection();

        public InOperator()
        {
        }

        public InOperator(CriteriaOperator leftOperand, IEnumerable<CriteriaOperator> operands)
        {
            LeftOperand = leftOperand;
            if (operands != null)
            {
                _Operands.AddRange(operands);
            }
        }

        public InOperator(CriteriaOperator leftOperand, params CriteriaOperator[] operands)
            : this(leftOperand, (IEnumerable<CriteriaOperator>)operands)
        {
        }

        /// <summary>Each value becomes an OperandValue.</summary>
        public InOperator(string propertyName, IEnumerable values)
        {
            LeftOperand = new OperandProperty(propertyName);
            if (values != null)
            {
                foreach (object value in values)
                {
                    _Operands.Add(new OperandValue(value));
                }
            }
        }

        public CriteriaOperator LeftOperand { get; set; }

        public CriteriaOperatorCollection Operands
        {
            get { return _Operands; }
        }

        public override void Accept(ICriteriaVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override T Accept<T>(ICriteriaVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        protected override CriteriaOperator CloneCommon()
        {
            return new InOperator(Clone(LeftOperand), CloneList(_Operands));
        }

        public override bool Equals(object obj)
        {
            var other = obj as InOperator;
            return other != null && other.GetType() == GetType() && CriterionEquals(LeftOperand, other.LeftOperand) && ListEquals(_Operands, other._Operands);
        }

        public override int GetHashCode()
        {
            return unchecked(HashOf(LeftOperand) * 32452843 + ListHash(_Operands));
        }
    }

    /// <summary>[A] Between(1, 5): both bounds included.</summary>
    [Serializable]
    public class BetweenOperator : CriteriaOperator
    {
        public BetweenOperator()
        {
        }

        public BetweenOperator(CriteriaOperator testExpression, CriteriaOperator beginExpression, CriteriaOperator endExpression)
        {
            TestExpression = testExpression;
            BeginExpression = beginExpression;
            EndExpression = endExpression;
        }

        public BetweenOperator(string testPropertyName, object beginValue, object endValue)
            : this(new OperandProperty(testPropertyName), new OperandValue(beginValue), new OperandValue(endValue))
        {
        }

        public CriteriaOperator TestExpression { get; set; }

        public CriteriaOperator BeginExpression { get; set; }

        public CriteriaOperator EndExpression { get; set; }

        public override void Accept(ICriteriaVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override T Accept<T>(ICriteriaVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        protected override CriteriaOperator CloneCommon()
        {
            return new BetweenOperator(Clone(TestExpression), Clone(BeginExpression), Clone(EndExpression));
        }

        public override bool Equals(object obj)
        {
            var other = obj as BetweenOperator;
            return other != null && other.GetType() == GetType() && CriterionEquals(TestExpression, other.TestExpression)
                && CriterionEquals(BeginExpression, other.BeginExpression) && CriterionEquals(EndExpression, other.EndExpression);
        }

        public override int GetHashCode()
        {
            return unchecked(HashOf(TestExpression) * 961 + HashOf(BeginExpression) * 31 + HashOf(EndExpression));
        }
    }

    /// <summary>
    /// A function call such as Contains([A], 'x'). A function without a type of its own is Custom,
    /// and its first operand is a ConstantValue holding the function name (e.g. "Like").
    /// </summary>
    [Serializable]
    public class FunctionOperator : CriteriaOperator
    {
        private CriteriaOperatorCollection _Operands = new CriteriaOperatorCollection();

        public FunctionOperator()
        {
        }

        public FunctionOperator(FunctionOperatorType type, IEnumerable<CriteriaOperator> operands)
        {
            OperatorType = type;
            if (operands != null)
            {
                _Operands.AddRange(operands);
            }
        }

        public FunctionOperator(FunctionOperatorType type, params CriteriaOperator[] operands)
            : this(type, (IEnumerable<CriteriaOperator>)operands)
        {
        }

        /// <summary>A custom function: the name becomes the first operand.</summary>
        public FunctionOperator(string customFunctionName, params CriteriaOperator[] operands)
            : this(FunctionOperatorType.Custom, new CriteriaOperator[] { new ConstantValue(customFunctionName) }.Concat(operands ?? new CriteriaOperator[0]))
        {
        }

        public FunctionOperatorType OperatorType { get; set; }

        public CriteriaOperatorCollection Operands
        {
            get { return _Operands; }
        }

        public override void Accept(ICriteriaVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override T Accept<T>(ICriteriaVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        protected override CriteriaOperator CloneCommon()
        {
            return new FunctionOperator(OperatorType, CloneList(_Operands));
        }

        public override bool Equals(object obj)
        {
            var other = obj as FunctionOperator;
            return other != null && other.GetType() == GetType() && other.OperatorType == OperatorType && ListEquals(_Operands, other._Operands);
        }

        public override int GetHashCode()
        {
            return unchecked((int)OperatorType * 49979687 + ListHash(_Operands));
        }
    }
}
