using DevExpress.Data.Filtering;

namespace aqua.DataAccess.Filtering.Variables
{
    /// <summary>
    /// Replaces filter variables by their values. A variable is a text value "$NAME" (the
    /// placeholder form used for variables elsewhere in the product), e.g. [Assigned To] = '$ME';
    /// names the resolver does not know stay as they are.
    /// </summary>
    public class VariableCriteriaVisitor : GeneralCriteriaVisitor
    {
        public const string VariablePrefix = "$";

        private readonly IVariableResolver _Resolver;

        public VariableCriteriaVisitor(IVariableResolver _resolver)
        {
            _Resolver = _resolver;
        }

        public override void Visit(OperandValue theOperand)
        {
            string text = theOperand.Value as string;
            if (text == null || text.Length <= VariablePrefix.Length || !text.StartsWith(VariablePrefix))
            {
                return;
            }
            object value = _Resolver.ResolveVariable(text.Substring(VariablePrefix.Length));
            if (value != null)
            {
                theOperand.Value = value;
            }
        }
    }
}
