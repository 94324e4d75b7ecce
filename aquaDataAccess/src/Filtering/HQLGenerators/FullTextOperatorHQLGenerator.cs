/*
 * Turns a full-text search operator into query text by handing it, together with the shared
 * context, to the current session's dialect. A dialect without full-text support makes this throw
 * NotSupportedException instead of returning null.
 */
using System;
using DevExpress.Data.Filtering;
using NHibernate;
using aqua.DataAccess.NHibernateSupport;
using aqua.Dto;

namespace aqua.DataAccess.Filtering.HQLGenerators
{
    public class FullTextOperatorHQLGenerator : IOperatorHQLGenerator
    {
        #region Properties

        private FullTextSearchOperator _Operator;
        private OperatorHQLContext _Context;
        #endregion

        public FullTextOperatorHQLGenerator(FullTextSearchOperator _operator, OperatorHQLContext _context)
        {
            _Operator = _operator;
            _Context = _context;
        }

        // Full text queries can only be generated if the dialect supports them
        public string GetQueryString()
        {
            // The dialect comes from the session factory of the current session, so a session has
            // to be open while the query string is built.
            NHibernate.Dialect.Dialect dialect = NHibernateHelper.GetCurrentSession().GetSessionImplementation().Factory.Dialect;
            if (dialect is IFullTextSearchDialect)
            {
                return ((IFullTextSearchDialect)dialect).GetQueryStringFullTextSearch(_Operator, _Context);
            }
            else
            {
                throw new NotSupportedException(String.Format("Dialect {0} does not support full text searching", dialect.GetType()));
            }
        }
    }
}
