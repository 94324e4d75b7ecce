/*
 * Renders a FormatIdOperator by passing only its wrapped property to the shared context. The cast
 * selects the context's general CriteriaOperator overload, so no date truncation flag is involved.
 */
using System;
using DevExpress.Data.Filtering;

namespace aqua.DataAccess.Filtering.HQLGenerators {
	public class FormatIdOperatorHQLGenerator : IOperatorHQLGenerator {
		private FormatIdOperator _Operator;
		private OperatorHQLContext _Context;

		public FormatIdOperatorHQLGenerator(FormatIdOperator _operator, OperatorHQLContext _context) {
			_Operator = _operator;
			_Context = _context;
		}

		public String GetQueryString() {
			return _Context.GetQueryString((CriteriaOperator)_Operator.Property);
		}
	}
}
