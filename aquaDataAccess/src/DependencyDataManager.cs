/*
 * Reads dependency relations between objects through the current NHibernate session and derives
 * per-object totals from them. Single-object lookups return Dependency rows where the object is on
 * either end (ItemA or ItemB). When recycled items are excluded, they can add one more level by
 * following the ids of the direct neighbours. The bulk methods make one pass per direction,
 * grouping on one end and filtering the other end by object type and recycle-bin flag, in batches
 * that keep IN lists bounded. They then merge the two per-id dictionaries by summing. The methods
 * share only the static logger and the session that NHibernateHelper returns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using aqua.Dto;
using NHibernate;
using NHibernate.Criterion;
using aqua.DataAccess.Util;

namespace aqua.DataAccess
{
    /// <summary>
    /// The work is done in static methods; the interface members are implemented explicitly and
    /// only forward to those statics, so behaviour changes belong in the static versions.
    /// </summary>
    public class DependencyDataManager : IDependencyDataManager
    {
        /// <summary>
        /// Used only for the debug timing messages of the two bulk aggregate methods.
        /// </summary>
        private static log4net.ILog _Log = log4net.LogManager.GetLogger(typeof(DependencyDataManager));

        /// <summary>
        /// The first level dependency relationships of the object, without collecting the ids of
        /// the dependent objects.
        /// </summary>
        public static List<Dependency> GetFirstLevelDependencyInfoByObject(int _objectId)
        {
            // Passing null skips collecting neighbour ids; the same two queries still run.
            return GetFirstLevelDependencyInfoByObject(_objectId, null);
        }

        /// <summary>
        /// Gets the first level direct Dependency relationships (parent/child) for a specified Resource, Action or Document.
        /// </summary>
        /// <param name="_objectId">The aqua object id to search existing dependencies for.</param>
        /// <param name="_dependentObjectIds">A list that will have the ids of all the dependent objects added to it.</param>
        /// <returns>List of Dependency relationships objects.</returns>
        /// <remarks> Dependency relationships between two objects that are both in the recycling bin will be ignoried,
        ///  because there is no need to check for correctness of dependencies between objects that are recycled.</remarks>
        public static List<Dependency> GetFirstLevelDependencyInfoByObject(int _objectId, List<int> _dependentObjectIds)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            List<Dependency> result = new List<Dependency>();
            // This empty list is replaced by the first query's result before it is ever read.
            IList<Dependency> dependencyRelationsSecondLevel = new List<Dependency>();
            // Objects on which _objectId has dependency
            IQuery q = session.GetNamedQuery("DependencyByObjectExcludingRecycledItemA");
            q.SetInt32("objectId", _objectId);
            dependencyRelationsSecondLevel = q.List<Dependency>();
            result.AddRange(dependencyRelationsSecondLevel);
            // Ids are appended to the caller's list without clearing it, so existing entries stay.
            // An object related in both directions is added once per relation, so duplicates can
            // occur.
            if (_dependentObjectIds != null)
            {
                foreach (Dependency dRelation in dependencyRelationsSecondLevel)
                {
                    // In this query the searched object is ItemA, so the neighbour is the other
                    // end, ItemB.
                    _dependentObjectIds.Add(dRelation.ItemB.Id);
                }
            }

            // Objects with dependency on _objectId
            q = session.GetNamedQuery("DependencyByObjectExcludingRecycledItemB");
            q.SetInt32("objectId", _objectId);
            dependencyRelationsSecondLevel = q.List<Dependency>();
            result.AddRange(dependencyRelationsSecondLevel);
            if (_dependentObjectIds != null)
            {
                foreach (Dependency dRelation in dependencyRelationsSecondLevel)
                {
                    // Here the searched object is ItemB, so the neighbour id comes from ItemA.
                    _dependentObjectIds.Add(dRelation.ItemA.Id);
                }
            }
            // The list holds the relations found by the ItemA-side query first, then those from
            // the ItemB-side query.
            return result;
        }
        IList<Dependency> IDependencyDataManager.GetFirstLevelDependencyInfoByObject(int objectId, List<int> dependentObjectIds)
        {
            return GetFirstLevelDependencyInfoByObject(objectId, dependentObjectIds);
        }

        /// <summary>
        /// Gets the Dependency relationships (parent/child) for a specified Resource, Action or Document.
        /// </summary>
        /// <param name="_objectId">The aqua object id to serach existent dependencies for.</param>
        /// <param name="_includeRecycled">if true the list will include dependencies to items in the recycling bin</param>
        /// <returns>List of Dependency relationships objects.</returns>
        public static IList<Dependency> GetDependencyInfoByObject(int _objectId, bool _includeRecycled)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            IList<Dependency> result = new List<Dependency>();
            if (_includeRecycled)
            {
                // With recycled items included, only direct relations are fetched, in one criteria
                // query matching the object on either end; this branch does no second-level
                // lookup.
                result = session.CreateCriteria(typeof(Dependency))
                    .Add(Restrictions.Or(
                        Restrictions.Eq("ItemA.Id", _objectId),
                        Restrictions.Eq("ItemB.Id", _objectId)
                    ))
                    .List<Dependency>();
            }
            else
            {
                // temp list - not for return
                List<int> dependentIds = new List<int>();

                // first level dependencies
                List<Dependency> result_1stLevelDependencies = DependencyDataManager.GetFirstLevelDependencyInfoByObject(_objectId, dependentIds);
                int maxNumberInClause = 100;

                // second level - based on dependent objects
                if (dependentIds.Count > 0 && dependentIds.Count < maxNumberInClause)
                {
                    IQuery q = session.GetNamedQuery("SecondLevelDependencyByObjectsExcludingRecycledItemA");
                    q.SetInt32("objectId", _objectId);
                    q.SetParameterList("objectIdList", dependentIds);
                    // Second-level relations are appended to the first-level list, so the caller
                    // gets one flat list with no marker of which level a relation came from.
                    result_1stLevelDependencies.AddRange(q.List<Dependency>());

                    q = session.GetNamedQuery("SecondLevelDependencyByObjectsExcludingRecycledItemB");
                    q.SetInt32("objectId", _objectId);
                    q.SetParameterList("objectIdList", dependentIds);
                    result_1stLevelDependencies.AddRange(q.List<Dependency>());
                }
                result = result_1stLevelDependencies;
            }
            return result;
        }

        /// <summary>
        /// Matches the two ids in either order, e.g. (5, 9) finds rows with A=5,B=9 and rows with
        /// A=9,B=5.
        /// </summary>
        public static IList<Dependency> GetDependenciesByItemsBidirectional(int _itemAId, int _itemBId)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            return session.CreateCriteria(typeof(Dependency))
                    .Add(
                        Restrictions.Or(
                            Restrictions.And(
                                Restrictions.Eq("ItemA.Id", _itemAId),
                                Restrictions.Eq("ItemB.Id", _itemBId)
                            ),
                            Restrictions.And(
                                Restrictions.Eq("ItemB.Id", _itemAId),
                                Restrictions.Eq("ItemA.Id", _itemBId)
                            )
                        )
                    )
                    .List<Dependency>();
        }

        public static Dependency GetDependency(int _id)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            // ISession.Get returns null when no Dependency has this id.
            return (Dependency)session.Get(typeof(Dependency), _id);
        }


        /// <summary>
        /// Returns, per source id, how many related objects of the given type are outside the
        /// recycle bin, counting relations on both ends. Ids with no such relations are left out of
        /// the dictionary rather than mapped to 0.
        /// </summary>
        public static IDictionary<int, int> GetDependenciesCountsForObjects(IList<int> _sourceObjectIds, ObjectType _type)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            // remove all the Ids that are present multiple times
            _sourceObjectIds = _sourceObjectIds.Distinct().ToList();

            // The first call (_outgoing false) groups on ItemB and counts ItemA partners; the
            // second groups on ItemA and counts ItemB partners.
            IDictionary<int, int> res = GetUnidirectionalDependenciesCountsForObjects(_sourceObjectIds, _type, false);
            IDictionary<int, int> opposite = GetUnidirectionalDependenciesCountsForObjects(_sourceObjectIds, _type, true);

            // Example of the sum: if id 7 is ItemB in 2 qualifying rows and ItemA in 3, res holds
            // 2 and opposite holds 3, so 7 maps to 5. Ids found only in opposite are copied over.
            foreach (int sourceId in opposite.Keys)
            {
                if (res.ContainsKey(sourceId))
                {
                    res[sourceId] = res[sourceId] + opposite[sourceId];
                }
                else
                {
                    res[sourceId] = opposite[sourceId];
                }
            }

            // The logged count is the number of distinct ids, because the parameter was reassigned
            // to the distinct list above.
            _Log.DebugFormat("Count of dependent objects retrived in {0} ms. Number of source elements: {1}", sw.ElapsedMilliseconds, _sourceObjectIds.Count);

            return res;
        }


        IDictionary<int, int> IDependencyDataManager.GetDependenciesCountsForObjects(IList<int> _sourceObjectIds, ObjectType _type)
        {
            return GetDependenciesCountsForObjects(_sourceObjectIds, _type);
        }


        /// <summary>
        /// Counts, per id on the "from" end, the rows whose other end has the requested type and is
        /// not recycled; _outgoing chooses which end is which.
        /// </summary>
        private static IDictionary<int, int> GetUnidirectionalDependenciesCountsForObjects(IEnumerable<int> _sourceObjectIds, ObjectType _type, bool _outgoing)
        {
            ISession session = NHibernateHelper.GetCurrentSession();

            // With distinct ids, each id falls into exactly one batch, so the grouped query
            // returns at most one row per id in total and the Add below never meets a duplicate
            // key.
            _sourceObjectIds = _sourceObjectIds.Distinct();

            string itemNameFrom = _outgoing ? "ItemA" : "ItemB";
            string itemNameTo = _outgoing ? "ItemB" : "ItemA";

            int batchSize = SafeInClauseWrapper.DefaultMaxElementCountInClause;

            IDictionary<int, int> res = new Dictionary<int, int>();

            while(_sourceObjectIds.Any())
            {
                // Batches are cut to the wrapper's IN-clause limit; e.g. 2500 ids under a limit of
                // 1000 run as 1000, 1000 and 500. ToList on the remainder materialises it, so
                // Any() and the next Take work on a plain list rather than a growing chain of Skip
                // calls.
                IEnumerable<int> batch = _sourceObjectIds.Take(batchSize);
                _sourceObjectIds = _sourceObjectIds.Skip(batchSize).ToList();

                // Only the two fixed property names are formatted into the HQL; the ids, recycle
                // flag and type are bound as parameters.
                string query = string.Format("select dependency.{0}.Id, count(*) from Dependency dependency where dependency.{0}.Id in (:ids) and dependency.{1}.InRecycleBin=:inRecBin and dependency.{1}.ObjectType = :objType group by dependency.{0}.Id", itemNameFrom, itemNameTo);
                IQuery q = session.CreateQuery(query);
                q.SetBoolean("inRecBin", false);
                q.SetInt32("objType", (int)_type);
                q.SetParameterList("ids", batch.ToArray());
                IList<object[]> batchRes = q.List<object[]>();
                foreach (object[] r in batchRes)
                {
                    // Both values are parsed from their string form, so this works whatever
                    // numeric type the provider returns for the id and the count.
                    int resKey = int.Parse(r[0].ToString());
                    int resVal = int.Parse(r[1].ToString());
                    res.Add(resKey, resVal);
                }
            }

            return res;
        }


        /// <summary>
        /// Returns, per source id, a map from status id to the number of related objects of the
        /// given type with that status outside the recycle bin, over both ends of the relations.
        /// Unlike the count method, the input ids are not made distinct here.
        /// </summary>
        public static IDictionary<int, IDictionary<int, int>> GetDependenciesStatusDistributionForObjects(IList<int> _sourceObjectIds, ObjectType _type)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            // The two passes are merged by source id and then by status, summing counts; e.g. id 7
            // with status 2 counted 1 in one pass and 4 in the other ends up at 5.
            IDictionary<int, IDictionary<int, int>> res = GetUnidirectionalDependenciesStatusDistributionForObjects(
                _sourceObjectIds, _type, false);
            IDictionary<int, IDictionary<int, int>> opposite = GetUnidirectionalDependenciesStatusDistributionForObjects(
                _sourceObjectIds, _type, true);

            // merge result dictionaries
            foreach (int sourceId in opposite.Keys)
            {
                if (res.ContainsKey(sourceId))
                {
                    // sourceId present -> merge statuses
                    foreach (int statusId in opposite[sourceId].Keys)
                    {
                        if (res[sourceId].ContainsKey(statusId))
                        {
                            // status with statusId present -> sum up count
                            res[sourceId][statusId] = res[sourceId][statusId] + opposite[sourceId][statusId];
                        }
                        else
                        {
                            // status doesn't exist, just copy
                            res[sourceId][statusId] = opposite[sourceId][statusId];
                        }
                    }
                }
                else
                {
                    // sourceId doesn't exist yet, just copy info
                    res[sourceId] = opposite[sourceId];
                }
            }

            // The logged count is the size of the caller's list. The helper reassigns only its own
            // parameter, so the caller's list is left unchanged.
            _Log.DebugFormat("Status distributions of dependent objects retrived in {0} ms. Number of source elements: {1}", sw.ElapsedMilliseconds, _sourceObjectIds.Count);

            return res;
        }

        private static IDictionary<int, IDictionary<int, int>> GetUnidirectionalDependenciesStatusDistributionForObjects(
            IList<int> _sourceObjectIds, ObjectType _type, bool _outgoing)
        {
            ISession session = NHibernateHelper.GetCurrentSession();

            string itemNameFrom = _outgoing ? "ItemA" : "ItemB";
            string itemNameTo = _outgoing ? "ItemB" : "ItemA";

            int batchSize = SafeInClauseWrapper.DefaultMaxElementCountInClause;

            IDictionary<int, IDictionary<int, int>> res = new Dictionary<int, IDictionary<int, int>>();

            // Each round replaces the local reference with a new list of the remaining ids, so the
            // loop ends once every batch has been taken.
            while (_sourceObjectIds.Count > 0)
            {
                IEnumerable<int> batch = _sourceObjectIds.Take(batchSize);
                _sourceObjectIds = _sourceObjectIds.Skip(batchSize).ToList();


                // Groups matching rows by the from-end id and the to-end status and counts rows
                // per pair, ordered by id, then status.
                ICriteria crit = session.CreateCriteria(typeof(Dependency))
                            .CreateAlias(itemNameFrom, "itemFrom")
                            .CreateAlias(itemNameTo, "itemTo")
                            .Add(Restrictions.In("itemFrom.Id", batch.ToArray()))
                            .Add(Restrictions.Eq("itemTo.InRecycleBin", false))
                            .Add(Restrictions.Eq("itemTo.ObjectType", _type))
                            .SetProjection(Projections.ProjectionList()
                                .Add(Projections.GroupProperty("itemFrom.Id"), "itemId")
                                .Add(Projections.GroupProperty("itemTo.Status"), "statusId")
                                .Add(Projections.RowCount(), "itemCountByStatus"))
                            .AddOrder(Order.Asc("itemId"))
                            .AddOrder(Order.Asc("statusId"));

                // crit.List<object[]>() will return a list of arrays of 3 objects (Item id, Status id, Count) (in this order from selection)
                IList<object[]> batchRes = crit.List<object[]>();
                // Each row holds item id, status id and count, all parsed from their string form.
                foreach (object[] r in batchRes)
                {
                    int itemId = int.Parse(r[0].ToString());
                    int statusId = int.Parse(r[1].ToString());
                    int count = int.Parse(r[2].ToString());

                    if (!res.ContainsKey(itemId))
                    {
                        res.Add(itemId, new Dictionary<int, int>());
                    }

                    // A pair already present is summed rather than overwritten; this matters when
                    // the same id reappears in a later batch.
                    if (res[itemId].ContainsKey(statusId))
                    {
                        // sum up the count values
                        res[itemId][statusId] = res[itemId][statusId] + count;
                    }
                    else
                    {
                        res[itemId][statusId] = count;
                    }
                }
            }

            return res;
        }
        
    }
}
