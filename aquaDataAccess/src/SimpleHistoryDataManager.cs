/*
 * Loads ItemSimpleHistory rows for a list of item ids, querying the current NHibernate session in
 * IN-clause batches no larger than SafeInClauseWrapper's default limit.
 */
using aqua.DataAccess.Util;
using aqua.Dto.SimpleHistory;
using log4net;
using NHibernate;
using NHibernate.Criterion;
using System.Collections.Generic;
using System.Linq;

namespace aqua.DataAccess
{
    public class SimpleHistoryDataManager
    {
        public static IList<ItemSimpleHistory> GetSimpleHistoryItemsForBaseObjects(IList<int> _objectIds)
        {
            ISession session = NHibernateHelper.GetCurrentSession();

            int maximumInListValues = SafeInClauseWrapper.DefaultMaxElementCountInClause;

            List<ItemSimpleHistory> resultList = new List<ItemSimpleHistory>();
            // Each pass takes the next batch and replaces _objectIds with a new list of the rest,
            // leaving the caller's list unchanged; empty input runs no query. With a limit of
            // 1000, 2500 ids give batches of 1000, 1000 and 500.
            while (_objectIds.Count > 0)
            {
                IEnumerable<int> taken = _objectIds.Take(maximumInListValues);
                _objectIds = _objectIds.Skip(maximumInListValues).ToList();

                ICriteria crit = session.CreateCriteria(typeof(ItemSimpleHistory))
                                        .Add(Restrictions.In("ItemId", taken.ToArray()));

                IList<ItemSimpleHistory> tmp = crit.List<ItemSimpleHistory>();
                resultList.AddRange(tmp);
            }

            return resultList;
        }
    }
}
