/*
 * Reads and writes info center entries through the session from
 * NHibernateHelper.GetCurrentSession, with one static method per query or write. The
 * InfoCenterItemInfo queries return only entries whose validity window contains the current time,
 * where a null ValidFrom or ExpiryDate leaves that end open. They order results by Priority
 * descending, then Id. Items whose HashCode starts with "default-project-template" are kept out of
 * the global list and have their own query. Saves and deletes only register changes in the
 * session, and no method here flushes or commits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using aqua.DataAccess.Util;
using aqua.Dto.InfoCenter;
using log4net;
using NHibernate;
using NHibernate.Criterion;
using Order = NHibernate.Criterion.Order;

namespace aqua.DataAccess
{
    public class InfoCenterDataManager
    {
        private static ILog _Log = LogManager.GetLogger(typeof (InfoCenterDataManager));

        public static IList<InfoCenterItemInfo> GetInfoCenterGlobalItemInfos(string _langId)
        {
            // Global entries are those with no ProjectId, and the language must match exactly.
            // DateTime.Now is read when the criteria are built, and both bounds are inclusive, so
            // an entry expiring at that moment still counts.
            return NHibernateHelper.GetCurrentSession().CreateCriteria(typeof (InfoCenterItemInfo))
                .Add(Restrictions.Eq("LangId", _langId))
                .Add(Restrictions.IsNull("ProjectId"))
                .Add(Restrictions.Or(Restrictions.Le("ValidFrom", DateTime.Now), Restrictions.IsNull("ValidFrom")))
                .Add(Restrictions.Or(Restrictions.Ge("ExpiryDate", DateTime.Now), Restrictions.IsNull("ExpiryDate")))
                .Add(Restrictions.Not(Restrictions.Like("HashCode", "default-project-template%")))
                .AddOrder(Order.Desc("Priority"))
                .AddOrder(Order.Asc("Id"))
                .List<InfoCenterItemInfo>();
        }

        public static IList<InfoCenterItemInfo> GetInfoCenterProjectsItemInfos(string _langId, int[] _projectIds)
        {
            ISession session = NHibernateHelper.GetCurrentSession();

            // The criteria are built inside a lambda so InClauseHelper.RetrieveWithInClause can
            // run them for the ids it passes as partialIds. Unlike the global query, entries with
            // a null LangId also match, and no HashCode prefix is excluded.
            return InClauseHelper.RetrieveWithInClause(_projectIds,
                partialIds => session.CreateCriteria(typeof (InfoCenterItemInfo))
                    .Add(Restrictions.Or(Restrictions.Eq("LangId", _langId), Restrictions.IsNull("LangId")))
                    .Add(Restrictions.In("ProjectId", partialIds.ToArray()))
                    .Add(Restrictions.Or(Restrictions.Le("ValidFrom", DateTime.Now), Restrictions.IsNull("ValidFrom")))
                    .Add(Restrictions.Or(Restrictions.Ge("ExpiryDate", DateTime.Now), Restrictions.IsNull("ExpiryDate")))
                    .AddOrder(Order.Desc("Priority"))
                    .AddOrder(Order.Asc("Id"))
                    .List<InfoCenterItemInfo>()
            );
        }

        public static IList<InfoCenterItem> GetInfoCenterProjectItems(int _projectId)
        {
            return NHibernateHelper.GetCurrentSession().CreateCriteria(typeof (InfoCenterItem))
                .Add(Restrictions.Eq("ProjectId", _projectId))
                .AddOrder(Order.Asc("Id"))
                .List<InfoCenterItem>();
        }

        public static IList<InfoCenterItem> GetInfoCenterItemsByHashCode(string[] _hashCodes)
        {
            return NHibernateHelper.GetCurrentSession().CreateCriteria(typeof (InfoCenterItem))
                .Add(Restrictions.In("HashCode", _hashCodes))
                .List<InfoCenterItem>();
        }

        public static void DeleteInfoCenterProjectUserCreatedItems(int _projectId)
        {
            ISession session = NHibernateHelper.GetCurrentSession();

            // Only items of the project whose Priority is exactly 1000 are loaded, then deleted
            // one at a time in the session. Items with any other priority stay.
            var itemsToDelete = session.CreateCriteria(typeof (InfoCenterItem))
                .Add(Restrictions.Eq("ProjectId", _projectId))
                .Add(Restrictions.Eq("Priority", 1000)) 
                .AddOrder(Order.Asc("Id"))
                .List<InfoCenterItem>();

            foreach (InfoCenterItem item in itemsToDelete)
            {
                session.Delete(item);
            }
        }

        public static void SaveInfoCenter(InfoCenterItem _infoCenterItem)
        {
            NHibernateHelper.GetCurrentSession().SaveOrUpdate(_infoCenterItem);
        }

        public static IList<InfoCenterItem> GetDefaultInfoCenterProjectItems()
        {
            // Matches the HashCode prefix that the global query excludes, with no project,
            // language or date filter and no ordering.
            return NHibernateHelper.GetCurrentSession().CreateCriteria(typeof (InfoCenterItem))
                .Add(Restrictions.Like("HashCode", "default-project-template%"))
                .List<InfoCenterItem>();
        }
    }
}
