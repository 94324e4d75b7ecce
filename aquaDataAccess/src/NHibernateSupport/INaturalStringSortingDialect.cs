using aqua.DataAccess.Filtering.HQLGenerators;
using DevExpress.Data.Filtering;

namespace aqua.DataAccess.NHibernateSupport
{
    /// <summary>
    /// A dialect that compares strings in natural order ("A2" before "A10").
    /// </summary>
    public interface INaturalStringSortingDialect
    {
        /// <summary>
        /// HQL that compares the left operand of the operator with its right operand in natural
        /// order and gives a number below, equal to or above 0.
        /// </summary>
        string GetFunctionStringForNaturalSorting(BinaryOperator _operator, OperatorHQLContext _context);
    }
}
