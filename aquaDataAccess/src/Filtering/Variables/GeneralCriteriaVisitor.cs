using DevExpress.Data.Filtering;

namespace aqua.DataAccess.Filtering.Variables
{
    /// <summary>
    /// Walks a whole criteria tree: every operator visits its operands. Subclasses override the
    /// Visit methods of the nodes they change; an override decides itself whether to go on into
    /// the operands. Operators of the project's own (FormatIdOperator, FullTextSearchOperator,
    /// TimeSpanWithUnitOperator) cannot be visited and are skipped.
    /// </summary>
    public class GeneralCriteriaVisitor : IClientCriteriaVisitor
    {
        protected void Process(CriteriaOperator _operand)
        {
            if (ReferenceEquals(_operand, null))
            {
                return;
            }
            if (_operand is OperandProperty || _operand is OperandValue || _operand is BinaryOperator || _operand is UnaryOperator
                || _operand is GroupOperator || _operand is InOperator || _operand is BetweenOperator || _operand is FunctionOperator)
            {
                _operand.Accept(this);
            }
        }

        public virtual void Visit(BetweenOperator theOperator)
        {
            Process(theOperator.TestExpression);
            Process(theOperator.BeginExpression);
            Process(theOperator.EndExpression);
        }

        public virtual void Visit(BinaryOperator theOperator)
        {
            Process(theOperator.LeftOperand);
            Process(theOperator.RightOperand);
        }

        public virtual void Visit(UnaryOperator theOperator)
        {
            Process(theOperator.Operand);
        }

        public virtual void Visit(InOperator theOperator)
        {
            Process(theOperator.LeftOperand);
            foreach (CriteriaOperator operand in theOperator.Operands)
            {
                Process(operand);
            }
        }

        public virtual void Visit(GroupOperator theOperator)
        {
            foreach (CriteriaOperator operand in theOperator.Operands)
            {
                Process(operand);
            }
        }

        public virtual void Visit(OperandValue theOperand)
        {
        }

        public virtual void Visit(FunctionOperator theOperator)
        {
            foreach (CriteriaOperator operand in theOperator.Operands)
            {
                Process(operand);
            }
        }

        public virtual void Visit(OperandProperty theOperand)
        {
        }
    }
}
