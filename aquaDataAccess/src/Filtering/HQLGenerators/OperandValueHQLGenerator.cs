using DevExpress.Data.Filtering;
using NHibernate;

namespace aqua.DataAccess.Filtering.HQLGenerators
{
    public class OperandValueHQLGenerator : IOperatorHQLGenerator
    {
        #region Properties
        private OperandValue _Operator;
        private OperatorHQLContext _Context;

        #endregion

        public OperandValueHQLGenerator(OperandValue _operator, OperatorHQLContext _context)
        {
            _Operator = _operator;
            _Context = _context;
        }

        // Write :parametername in the hql string instead of a value which shall be sql injection safe
        public string GetQueryString()
        {
            if (_Operator.Value == null)
            {
                return null;
            }
            return ":" + _Context.GetParameterKey(_Operator);
        }
    }
}
