/*
 * Joins the rendered operands of an AND or OR group and wraps the result in parentheses, skipping
 * operands that render to null or empty text. An AND group of A, an unsupported operand and B
 * gives "(A AND B)". A group with nothing left gives "", which an enclosing group skips in turn.
 */
using System;
using DevExpress.Data.Filtering;
using NHibernate;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess.Caching;

namespace aqua.DataAccess.Filtering.HQLGenerators
{
    public class GroupOperatorHQLGenerator : IOperatorHQLGenerator
    {
        #region Properties
        private GroupOperator _Operator;
        private OperatorHQLContext _Context;

        #endregion

        public GroupOperatorHQLGenerator(GroupOperator _operator, OperatorHQLContext _context)
        {
            _Operator = _operator;
            _Context = _context;
        }

        public string GetQueryString()
        {
            // Join the operands of the group operator with and or or
            // If the result is not empty, wrap the whole string in ( )
            String groupOperatorString = _Operator.OperatorType == GroupOperatorType.And ? " AND " : " OR ";
            string returnString = "";
            foreach (CriteriaOperator op in _Operator.Operands)
            {
                var opString = _Context.GetQueryString(op);
                if (!String.IsNullOrEmpty(opString))
                {
                    // The separator goes before every part except the first, so the result never
                    // starts or ends with AND or OR.
                    if (returnString != "")
                    {
                        returnString += groupOperatorString;
                    }
                    returnString += opString;
                }
            }
            if (!String.IsNullOrEmpty(returnString))
            {
                return "(" + returnString + ")";
            }
            return "";

        }

    }
}
