/*
 * Renders a unary filter operator into query text using the shared context. Negation wraps the
 * operand in NOT, and an is-null test also matches empty values.
 */
using DevExpress.Data.Filtering;
using log4net;

namespace aqua.DataAccess.Filtering.HQLGenerators
{
	public class UnaryOperatorHQLGenerator: IOperatorHQLGenerator
	{
		private UnaryOperator _Operator;
		private OperatorHQLContext _Context;
		
		public UnaryOperatorHQLGenerator(UnaryOperator _operator, OperatorHQLContext _context)
		{
			_Operator = _operator;
			_Context = _context;
		}

		public string GetQueryString()
		{
			string operandQueryString = _Context.GetQueryString(_Operator.Operand);
			if (operandQueryString == null)
			{
				return null;
			}
			if (_Operator.OperatorType == UnaryOperatorType.Not)
			{
				return "(NOT " + operandQueryString + ")";
			}
			else if (_Operator.OperatorType == UnaryOperatorType.IsNull)
			{
				// A datalength of 0 catches empty strings as well as nulls. For properties the
				// context marks as null-zero, 0 also counts as null.
				string res = "( " + operandQueryString + " is null or datalength(" + operandQueryString + ")=0)";
				if (_Context.IsNullZeroProperty(operandQueryString))
				{
					res = "( " + res + " or " + operandQueryString + " = 0 )";
				}
				return res;
			}
			else
			{
				// Other unary operator types give null, meaning no fragment is produced.
				return null;
			}
		}
	

	}
}
