using System;
using aqua.Dto.History;
using aqua.Dto;
using System.Collections.Generic;
using NHibernate.Criterion;

namespace aqua.DataAccess
{
    /// <summary>
    /// Reads and saves change-history entries; its members are static and the constructor is
    /// private.
    /// </summary>
    public class HistoryDataManager
    {
        private static readonly log4net.ILog _Log = log4net.LogManager.GetLogger(typeof(HistoryDataManager));

        private HistoryDataManager()
        {
        }

        /// <summary>
        /// Returns list of History entries for specified archived item. Items are ordered by ascending <see cref="HistoryEntry.TimeStamp"/>.
        /// </summary>
        /// <returns>List of HistoryEntry items sorted by ascending <see cref="HistoryEntry.TimeStamp"/>.</returns>
        public static IList<HistoryEntry> GetHistory(int _objectId, ObjectType _objectType)
        {
            IList<HistoryEntry> res = NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(HistoryEntry))
                .Add(Restrictions.Eq("ObjectType", _objectType))
                .Add(Restrictions.Eq("ObjectId", _objectId))
                .AddOrder(Order.Asc("TimeStamp"))
                .AddOrder(Order.Asc("Id"))
                .List<HistoryEntry>();
            return res;
        }


        /// <summary>
        /// Returns the last history entry for specified archived item.
        /// </summary>
        public static HistoryEntry GetLastHistoryEntry(int _objectId, ObjectType _objectType)
        {
            HistoryEntry res = NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(HistoryEntry))
                .Add(Restrictions.Eq("ObjectType", _objectType))
                .Add(Restrictions.Eq("ObjectId", _objectId))
                .AddOrder(Order.Desc("TimeStamp"))
                .AddOrder(Order.Desc("Id"))
                .SetMaxResults(1)
                .UniqueResult<HistoryEntry>();
            return res;
        }


        /// <summary>
        /// Returns history entry with specified ID.
        /// </summary>
        public static HistoryEntry GetHistoryEntry(int _id)
        {
            return NHibernateHelper.GetCurrentSession().Get(typeof(HistoryEntry), _id) as HistoryEntry;
        }


        /// <summary>
        /// Saves specified history entry, if it contains any info about changes.
        /// </summary>
        public static void SaveHistoryEntry(HistoryEntry _historyEntry)
        {
            SaveHistoryEntry(_historyEntry, false);
        }


        /// <summary>
        /// Saves specified history entry, if _saveEvenIfEmpty is set to true, if forced to save entry, even if content of changes is empty.
        /// </summary>
        public static void SaveHistoryEntry(HistoryEntry _historyEntry, bool _saveEvenIfEmpty)
        {
            // Local time is used, so entry timestamps are compared as local times.
            DateTime now = DateTime.Now;

            // A future timestamp is only logged with a stack trace; the entry is still saved.
            if(now < _historyEntry.TimeStamp)
            {
                System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace();
                _Log.WarnFormat("The timestamp of object of type: {3} with id: {4} is later than now! Now:{0:yyyy/MM/dd HH:mm:ss.fffffff}, " +
                        "Timestamp: {1:yyyy/MM/dd HH:mm:ss.fffffff} Stacktrace: \n{2}",
                    now, _historyEntry.TimeStamp, stackTrace.ToString(), _historyEntry.ObjectType, _historyEntry.ObjectId);
            }
            if(now > _historyEntry.TimeStamp)
            {
                // Entries more than 5 seconds in the past are logged as too old, for example 6.2
                // s; they are still saved.
                if((now - _historyEntry.TimeStamp).TotalSeconds > 5)
                {
                    System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace();
                    _Log.WarnFormat("The timestamp of object of type: {3} with id: {4} is too old! Now:{0:yyyy/MM/dd HH:mm:ss.fffffff}, " +
                        "Timestamp: {1:yyyy/MM/dd HH:mm:ss.fffffff} Stacktrace: \n{2}",
                    now, _historyEntry.TimeStamp, stackTrace.ToString(), _historyEntry.ObjectType, _historyEntry.ObjectId);
                }
            }

            // Entries with no changed elements are skipped unless saving is forced.
            if ((_historyEntry.ChangedElements.Count > 0) | _saveEvenIfEmpty)
            {
                NHibernateHelper.GetCurrentSession().SaveOrUpdate(_historyEntry);
            }
        }
    }
}
