/*
 * Renders an IN condition from a left operand and a list of value operands, joining the rendered
 * values with commas. A DateTime column is wrapped in dateonly only when every listed value is a
 * date at midnight; a time in any value keeps the full timestamp comparison. Two midnight values
 * give "dateonly(o.Created) IN( :a,:b)".
 */
using DevExpress.Data.Filtering;
using NHibernate;
using aqua.DataAccess.NHibernateSupport;

namespace aqua.DataAccess.Filtering.HQLGenerators
{
    public class InOperatorHQLGenerator : IOperatorHQLGenerator
    {
        #region Properties
        private InOperator _Operator;
        private OperatorHQLContext _Context;

        #endregion

        public InOperatorHQLGenerator(InOperator _operator, OperatorHQLContext _context)
        {
            _Operator = _operator;
            _Context = _context;
        }

        public string GetQueryString()
        {
            bool datesTruncated = true;
            string operand = "";
            foreach (CriteriaOperator op in _Operator.Operands)
            {
                // A non-value operand, or any value that is not a midnight DateTime, clears the
                // flag for the whole list. An empty list leaves it true.
                datesTruncated &= _Context.AreDateTimesTruncated(op);
                var opString = _Context.GetQueryString(op);
                if (opString != null)
                {
                    if (operand != "")
                    {
                        operand += ",";
                    }
                    operand += opString;
                }
            }
            string returnString;
            if (_Operator.LeftOperand is OperandProperty)
            {
                returnString = _Context.GetQueryString((OperandProperty)_Operator.LeftOperand, datesTruncated);
            }
            else
            {
                returnString = _Context.GetQueryString(_Operator.LeftOperand);
            }
            if (returnString == null)
            {
                // Happens when report is being created but not all filter parameters are filled out
                return null;
            }
            if (operand != "")
            {
                returnString += " IN( " + operand + ")";
            }
            else
            {
                // If the list is empty or every value rendered to null, "1=0" matches no row
                // instead of emitting an empty IN list.
                returnString = "1=0";
            }
            return returnString;
        }

    }
}
