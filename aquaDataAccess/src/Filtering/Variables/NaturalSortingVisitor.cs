using aqua.DataAccess.Filtering.HQLGenerators;
using aqua.Dto;
using aqua.Fields;
using DevExpress.Data.Filtering;

namespace aqua.DataAccess.Filtering.Variables
{
    /// <summary>
    /// Marks the text values of ordering comparisons (&lt;, &lt;=, &gt;, &gt;=) on fields with natural
    /// sorting, so that the query compares them in natural order ("A2" before "A10"). Runs on the
    /// filter as stored, i.e. while properties are still named by field title.
    /// </summary>
    public class NaturalSortingVisitor : GeneralCriteriaVisitor
    {
        private readonly TypedRFSWrapper _Fields;

        public NaturalSortingVisitor(ReferenceFieldSet _referenceFieldSet, ObjectType _objectType)
        {
            _Fields = new TypedRFSWrapper(_objectType, _referenceFieldSet);
        }

        public override void Visit(BinaryOperator theOperator)
        {
            if (theOperator.OperatorType == BinaryOperatorType.Equal || theOperator.OperatorType == BinaryOperatorType.NotEqual)
            {
                return;
            }
            var property = theOperator.LeftOperand as OperandProperty;
            var value = theOperator.RightOperand as OperandValue;
            if (property == null || value == null || !(value.Value is string))
            {
                return;
            }
            AbstractField field = _Fields.GetFieldForTitle(CompactedField.ConvertGridSafeFieldNameToTitle(property.PropertyName));
            if (field != null && field.NaturalSorting)
            {
                value.Value = new NaturalSortingStringWrapper((string)value.Value);
            }
        }
    }
}
