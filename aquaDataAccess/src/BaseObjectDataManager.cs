using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using NHibernate.Criterion;
using aqua.DataAccess.Caching;
using aqua.Dto;
using aqua.DataAccess.Filtering;
using aqua.DataAccess.DataFetch;
using aqua.Dto.Customization;
using aqua.Utils;

namespace aqua.DataAccess
{
    public class BaseObjectDataManager : IBaseObjectDataManager
    {
        public static aquaThinBaseObject GetThinBaseObject(int _id) 
        {
            return NHibernateHelper.GetCurrentSession().Get<aquaThinBaseObject>(_id);
        }

        public static FieldValue GetFieldValue(Int32 _id) 
        {
            return FieldValueCache.Instance.GetFieldValue(_id);
        }

        /// <summary>
        /// Returns true when the client copy must be reloaded, meaning the versions differ or the
        /// client sent no version. When the object no longer has a stored version, the client copy
        /// is still flagged deprecated, but no reload is requested because there is nothing to
        /// reload.
        /// </summary>
        public bool NeedsBaseObjectReload(int _id, ExtendedVersion _clientElementVersion, bool _considerSubOperationNumber, out bool _clientElementDeprecated)
        {
            ExtendedVersion baseObjectVersion = GetBaseObjectVersion(_id);
            if (baseObjectVersion != null)
            {
                if (_clientElementVersion != null)
                {
                    // When sub operation numbers are considered, a change that only bumped the sub
                    // operation number also makes the client copy stale.
                    bool isEqual = _considerSubOperationNumber ? baseObjectVersion.IsEqualConsiderSubOperationNumber(_clientElementVersion) : baseObjectVersion.IsEqual(_clientElementVersion);
                    _clientElementDeprecated = !isEqual;
                    return _clientElementDeprecated;
                }
                else
                {
                    _clientElementDeprecated = true;
                    return true;
                }
            }
            else
            {
                _clientElementDeprecated = true;
                return false;
            }
        }

        public bool NeedsBaseObjectReload(int _id, ExtendedVersion _clientElementVersion, out bool _clientElementDeprecated)
        {
            return NeedsBaseObjectReload(_id, _clientElementVersion, false, out _clientElementDeprecated);
        }

        public static ExtendedVersion GetBaseObjectVersion(int _id)
        {
            NHibernate.IQuery q = NHibernateHelper.GetCurrentSession().GetNamedQuery("GetVersionFromThinBaseObject");
            q.SetInt32("Id", _id);
            return q.UniqueResult<ExtendedVersion>();
        }

        /// <summary>
        /// Ids are queried in batches of at most the safe IN clause size. For a limit of 1000, 2500
        /// ids take three queries of 1000, 1000 and 500. The parameter is reassigned to a new list
        /// each round, so the caller's list is not modified.
        /// </summary>
        public static IDictionary<int, ExtendedVersion> GetBaseObjectsVersions(IList<int> _ids)
        {
            NHibernate.ISession session = NHibernateHelper.GetCurrentSession();

            int max = Util.SafeInClauseWrapper.DefaultMaxElementCountInClause;
            Dictionary<int, ExtendedVersion> versions = new Dictionary<int, ExtendedVersion>();

            while (_ids.Count > 0)
            {
                List<int> toFetch = _ids.Take(max).ToList();
                _ids = _ids.Skip(max).ToList();

                NHibernate.IQuery q = session.GetNamedQuery("GetVersionsFromThinBaseObjects");
                q.SetParameterList("Ids", toFetch);

                foreach (object[] boIdWithVersions in q.List<object[]>())
                {
                    // Null columns become 0. Because Add throws on a repeated key, an id that
                    // appears in two different batches would fail here.
                    int objectId = DatabaseUtils.GetInt32(boIdWithVersions, 0).GetValueOrDefault();
                    int operationNumber = DatabaseUtils.GetInt32(boIdWithVersions, 1).GetValueOrDefault();
                    int subOperationNumber = DatabaseUtils.GetInt32(boIdWithVersions, 2).GetValueOrDefault();
                    int annunciationIssueId = DatabaseUtils.GetInt32(boIdWithVersions, 3).GetValueOrDefault();
                    versions.Add(objectId, new ExtendedVersion(operationNumber, subOperationNumber, annunciationIssueId));
                }
            }

            return versions;
        }

        /// <summary>
        /// Fetches in batches like GetBaseObjectsVersions. Rows from all batches are merged and
        /// then sorted by Id, so the result order does not depend on the input order.
        /// </summary>
        public static IList<aquaThinBaseObject> GetThinBaseObjects(IList<int> _toFetch)
        {
            NHibernate.ISession session = NHibernateHelper.GetCurrentSession();

            int max = Util.SafeInClauseWrapper.DefaultMaxElementCountInClause;

            List<aquaThinBaseObject> result = new List<aquaThinBaseObject>();

            while (_toFetch.Count > 0)
            {
                List<int> toFetch = _toFetch.Take(max).ToList();
                _toFetch = _toFetch.Skip(max).ToList();

                IList<aquaThinBaseObject> toAdd = session.CreateCriteria(typeof(aquaThinBaseObject))
                    .Add(Restrictions.In("Id", new List<int>(toFetch).ToArray()))
                    .List<aquaThinBaseObject>();
                result.AddRange(toAdd);
            }

            return result.OrderBy(atbo => atbo.Id).ToList();
        }

        /// <summary>
        /// Batched like GetThinBaseObjects, but the result keeps the database order of each batch
        /// and is not sorted. Ids that do not exist are simply absent from the result.
        /// </summary>
        public static IList<aquaBaseObject> GetBaseObjects(IList<int> _toFetch)
        {
            NHibernate.ISession session = NHibernateHelper.GetCurrentSession();

            int max = Util.SafeInClauseWrapper.DefaultMaxElementCountInClause;

            List<aquaBaseObject> result = new List<aquaBaseObject>();

            while (_toFetch.Count > 0)
            {
                List<int> toFetch = _toFetch.Take(max).ToList();
                _toFetch = _toFetch.Skip(max).ToList();

                IList<aquaBaseObject> toAdd = session.CreateCriteria(typeof(aquaBaseObject))
                    .Add(Restrictions.In("Id", new List<int>(toFetch).ToArray()))
                    .List<aquaBaseObject>();
                result.AddRange(toAdd);
            }

            return result;
        }

        public static aquaBaseObject GetBaseObject(int _id)
        {
            NHibernate.ISession session = NHibernateHelper.GetCurrentSession();

            return session.Get<aquaBaseObject>(_id);
        }

        public static int GetCountAllBaseObject()
        {
            NHibernate.ISession session = NHibernateHelper.GetCurrentSession();

            return session.QueryOver<aquaThinBaseObject>().RowCount();
        }

        /// <summary>
        /// Gets the base object by the ID of the hosted files.
        /// </summary>
        /// <param name="_hostedFileId"></param>
        /// <returns>The base object the hosted files is attached</returns>
        public static aquaBaseObject GetBaseObjectByHostedFile(int _hostedFileId) 
        {
            // Attached files are searched first. Special files are searched only when no attached
            // file matches, so an attached-file match wins.
            NHibernate.ISession session = NHibernateHelper.GetCurrentSession();

            // attached files
            aquaBaseObject bo = session.CreateCriteria(typeof(aquaBaseObject))
                                        .CreateCriteria("AttachedFiles")
                                        .Add(Restrictions.Eq("Id", _hostedFileId))
                                        .UniqueResult<aquaBaseObject>();

            if (bo == null)
            {
                // maybe its a special file
                bo = session.CreateCriteria(typeof(aquaBaseObject))
                                            .CreateCriteria("SpecialFiles")
                                            .Add(Restrictions.Eq("Id", _hostedFileId))
                                            .UniqueResult<aquaBaseObject>();
            }

            return bo;
        }

        public static void IncreaseBaseObjectOperationNumber(int _objectId)
        {
            NHibernate.ISession session = NHibernateHelper.GetCurrentSession();

            // A null OperationNumber is treated as 0, so the first increment stores 1. The update
            // runs directly in SQL, and an entity already loaded in the session keeps its old
            // value.
            session.CreateSQLQuery("update BaseObject set OperationNumber=(case when OperationNumber is null then 0 else OperationNumber end)+1 where id = :id")
                .SetInt32("id", _objectId)
                .ExecuteUpdate();
        }

        public static void SetLastModifiedAndIncreaseBaseObjectOperationNumber(int _objectId, DateTime _lastModified)
        {
            NHibernate.ISession session = NHibernateHelper.GetCurrentSession();

            // The operation number and the last modified time are written in one statement, so
            // they change together.
            session.CreateSQLQuery("update BaseObject set OperationNumber=(case when OperationNumber is null then 0 else OperationNumber end)+1, LastModified=:lastModified where id = :id")
                .SetInt32("id", _objectId)
                .SetDateTime("lastModified", _lastModified)
                .ExecuteUpdate();
        }

        public static void IncreaseBaseObjectSubOperationNumber(int _objectId)
        {
            NHibernate.ISession session = NHibernateHelper.GetCurrentSession();

            // Same null-as-0 rule as the operation number, applied to the sub operation counter
            // only.
            session.CreateSQLQuery("update BaseObject set SubOperationNumber=(case when SubOperationNumber is null then 0 else SubOperationNumber end)+1 where id = :id")
                .SetInt32("id", _objectId)
                .ExecuteUpdate();
        }

        public static void SetNextVersionBaseObjectId(int _objectId, int _nextVersionBaseObjectId)
        {
            NHibernate.ISession session = NHibernateHelper.GetCurrentSession();

            session.CreateSQLQuery("update BaseObject set NextVersionBaseObjectId=:nextVersionBaseObjectId where id=:id")
                .SetInt32("id", _objectId)
                .SetInt32("nextVersionBaseObjectId", _nextVersionBaseObjectId)
                .ExecuteUpdate();
        }

        public static IList<int> GetChangedBaseObjectIds(DateTime _changedSince, int _projectId, int _projectFolderId, ObjectType _objectType)
        {
            NHibernate.ISession session = NHibernateHelper.GetCurrentSession();
            NHibernate.IQuery q;

            // A folder id of 0 selects the whole project through the named query. Any other value
            // restricts the result to that folder's contents.
            if (_projectFolderId == 0)
            {
                q = session.GetNamedQuery("GetChangedBaseObjectIdsForProject");
                q.SetInt32("projectId", _projectId);
                q.SetDateTime("changedSince", _changedSince);
                q.SetInt32("objectType", (int)_objectType);
            }
            else
            {
                IDataFetchProjectInfo dataFetchProjectInfo = BaseObjectDataFetchManagerAccessor.PrepareDataFetchProjectInfo(_projectId, _projectFolderId, true);

                // Null here, unlike an empty list, tells the caller that the folder information
                // could not be prepared.
                if (dataFetchProjectInfo == null)
                {
                    return null;
                }

                BaseObjectsInProjectFolderQuery boipfQuery = new BaseObjectsInProjectFolderQuery(dataFetchProjectInfo, "baseObject");
                string hqlQuery = "select baseObject.id from aquaBaseObject baseObject where {0} " + //where
                                    " and baseObject.LastModifiedDateTime >= :changedSince" +
                                    " and baseObject.InRecycleBin=:inRecycleBin" +
                                    " and baseObject.ObjectType = :objectType";
                // The folder filter's where clause is inserted as text, and its parameters are
                // bound afterwards on the created query.
                hqlQuery = string.Format(hqlQuery, boipfQuery.GetWhereClause()); 

                q = session.CreateQuery(hqlQuery);             
                q.SetDateTime("changedSince", _changedSince);
                q.SetBoolean("inRecycleBin", false);
                q.SetInt32("objectType", (int)_objectType);
                boipfQuery.SetParameters(q);
            }

            return q.List<int>();
        }

        public static IList<int> GetRecentlyDeletedBaseObjectIds(DateTime _deletedSince, int _projectId, ObjectType _objectType)
        {
            NHibernate.ISession session = NHibernateHelper.GetCurrentSession();

             // The filter relies on the rule that moving an object to the recycle bin updates
             // LastModifiedDateTime, so that time is used as the deletion time.
             return session.QueryOver<aquaThinBaseObject>()
                .Where(bo => bo.InRecycleBin)
                .Where(bo => bo.ProjectId == _projectId)
                .Where(bo => bo.ObjectType == _objectType)
                .Where(bo => bo.LastModifiedDateTime >= _deletedSince)
                .Select(bo => bo.Id)
                .List<int>();
        }

        public static IList<int> GetBaseObjectIds(int _projectId, ObjectType _objectType)
        {
            NHibernate.ISession session = NHibernateHelper.GetCurrentSession();

            NHibernate.IQuery q = session.GetNamedQuery("GetBaseObjectIds");
            q.SetInt32("projectId", _projectId);
            q.SetInt32("objectType", (int)_objectType);

            return q.List<int>();
        }

        public IList<int> GetBaseObjectIdsForFolder(int _projectId, int _folderId, ObjectType[] _objectTypes)
        {
            NHibernate.IQuery q = NHibernateHelper.GetCurrentSession()
                .GetNamedQuery("GetBaseObjectIdsForFolder")
                .SetInt32("projectId", _projectId)
                .SetInt32("folderId", _folderId)
                .SetParameterList("objectTypes", _objectTypes);
            return q.List<int>();
        }

        public static IDictionary<int, int> GetBaseObjectsWithParticularNewVersion(int _projectId, IList<int> _objectIds, int _newVersionFieldValueId)
        {
            NHibernate.ISession session = NHibernateHelper.GetCurrentSession();

            IDictionary<int, int> result = new Dictionary<int, int>();
            // The ids are copied into an array first and then queried in chunks of at most the
            // safe IN clause size.
            int[] restToBeQueried = _objectIds.ToArray();
            int max = Util.SafeInClauseWrapper.DefaultMaxElementCountInClause;

            while (restToBeQueried.Length != 0)
            {
                int[] toFetch = restToBeQueried.Take(max).ToArray();
                restToBeQueried = restToBeQueried.Skip(max).ToArray(); 

                foreach (object[] newVersions in session.GetNamedQuery("GetBaseObjectsWithParticularNewVersion").SetInt32("projectId", _projectId).SetInt32("versionId", _newVersionFieldValueId).SetParameterList("objectIds", toFetch).List<object[]>())
                {
                    // When an object matches more than one row, the first pair returned is kept
                    // and later ones are ignored.
                    if (!result.ContainsKey((int)newVersions[0]))
                    {
                        result.Add((int)newVersions[0], (int)newVersions[1]);
                    }
                }
            }

            return result;
        }

        public static int GetIdForBaseObjectGUID(string _guid)
        {
            int? result = NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(aquaThinBaseObject))
                .SetProjection(Projections.Property("id"))
                .Add(Restrictions.Eq("Guid", _guid))
                .UniqueResult<int?>();

            // 0 means no object carries this GUID.
            if(!result.HasValue)
            {
                return 0;
            }
            return result.Value;
        }

        public static long GetCustomOrderByObjectId(int _objectId)
        {
            return NHibernateHelper.GetCurrentSession().CreateCriteria<aquaThinBaseObject>()
                .Add(Restrictions.Eq("Id", _objectId))
                .SetProjection(Projections.Property("CustomOrder"))
                .UniqueResult<long>();
        }

        public static long? GetMaxCustomOrder()
        {
            return NHibernateHelper.GetCurrentSession().CreateCriteria<aquaThinBaseObject>()
                .SetProjection(Projections.Max("CustomOrder"))
                .UniqueResult<long?>();
        }

        /// <summary>
        /// When sortition of data is set to CustomOrder, each newly created object is inserted on the end (with the greatest customOrder existing)
        /// </summary>
        /// <returns></returns>
        public static long GetNextPossibleCustomOrder()
        {
            // Null means no object has a custom order yet, so numbering starts from 0 plus one
            // step.
            long? maxValue = GetMaxCustomOrder();
            if (maxValue == null)
            {
                maxValue = 0;
            }

            // We don't use int.MaxValue because we need some space between maximum and the last possible element
            // Otherwise overflow occurs when adding 1 to the last element
            // Base object only reserves 8 bytes for LONG so it causes overflow.
            return maxValue.Value + CUSTOM_ORDER_STEP;
        }

        /// <summary>
        /// Spacing between consecutive custom order keys for newly appended objects. With an empty
        /// table the first key is 10000000000 and the next is 20000000000, which leaves room to
        /// insert between neighbours without renumbering.
        /// </summary>
        public static long CUSTOM_ORDER_STEP = 10000000000L;

        /// <summary> 
        /// Searches for a gap between customOrder, which should be at least equal (count + 1) * step.
        /// For example if the count of object ids to be moved is 4 and we want to set them before a particula TargetObject, we ensure that we wil find enough space before it,
        /// so the operation doesn't need to be repeated. For that we set a flow condition:
        /// TargetCustomOrder - actualPosition > step * (count + 1).
        /// On the other hand, if this condition doesn't meet, the shifting will be repeated once again, what we consider a rare and we will occur it at a cost.
        /// </summary>
        /// <param name="_targetCustomOrder"></param>
        /// <param name="_beforeTarget"></param>
        /// <param name="_idsToBeMoved"></param>
        /// <param name="_boundary"></param>
        /// <returns></returns>
        public static IList<int> FindCustomOrderGap(long _targetCustomOrder, bool _beforeTarget, IList<int> _idsToBeMoved, out long? _boundary)
        {            
            List<int> result = new List<int>();

            NHibernate.ISession session = NHibernateHelper.GetCurrentSession();
            NHibernate.IQuery query = null;

            // Before the target, rows are read from the nearest lower key downward. After the
            // target, they are read from the nearest higher key upward, so the scan always moves
            // away from the target.
            if (_beforeTarget)
            {
                query = session.CreateQuery("select atbo.Id, atbo.CustomOrder from aquaThinBaseObject atbo where atbo.CustomOrder < :customOrder order by atbo.CustomOrder desc");
                query.SetInt64("customOrder", _targetCustomOrder);
            }
            else
            {
                query = session.CreateQuery("select atbo.Id, atbo.CustomOrder from aquaThinBaseObject atbo where atbo.CustomOrder > :customOrder order by atbo.CustomOrder asc");
                query.SetInt64("customOrder", _targetCustomOrder);
            }

            // A sequence of object ids
            IEnumerable<object[]> idWithCustomOrders = query.Enumerable<object[]>();

            int numIdsToBeMoved = _idsToBeMoved.Count;

            // Instead of the following comparison, consider checking the distance to the bound only ((long)Math.Abs(boundCustomOrder - _targetCustomOrder) > CUSTOM_ORDER_STEP * (x + 1)).
            // Our goal is to fill up the whole gap between the target and the bound. We can only stop when we know we have filled all the gap. 
            // Considering x elements physically in place and _idsToBeMoved.Count elements not physically in place, we need to have Abs(boundCustomOrder - _targetCustomOrder) / (tilde_step * (_idsToBeMoved.Count + x + 1)) >= 1.
            // Absolute change in custom order between two elements is not constant - we only know it's around some 10^9.
            // We want at least 1 element with which we don't need to change the order, so + 1, but then +1 for x indicates the tested element will also be mirrored to the other end of the gap
            // -> the other end being its current position, which presumably is more than CUSTOM_ORDER_STEP away from the other end as well, which is why we actually have +2 ...
            // However, at the end, when we are really close to the bound (which also doesn't indicate the end as the other end of the gap may not be filled yet), we also need to be careful to ensure not to fill up the other end and have nowhere to position our elements at in the end.
            // Hence the + numIdsToBeMoved in that case, same logic as above.
            int x = 0;
            // The value 2 covers one free slot plus the collected row being mirrored to the far
            // end of the gap, as described above.
            int multiplier = 2;

            HashSet<int> idsToBeMovedSet = new HashSet<int>(_idsToBeMoved);

            // The query is enumerated lazily, so rows are read only up to the boundary instead of
            // loading the whole table.
            var customOrderEnum = idWithCustomOrders.GetEnumerator();

            // The boundary stays null when the rows run out before any row passes the threshold.
            // In that case the returned ids reach all the way to the first or last order key.
            _boundary = null;
            while (customOrderEnum.MoveNext())
            {
                object[] idWithCustomOrder = customOrderEnum.Current;

                int id = (int)idWithCustomOrder[0];
                long customOrder = (long)idWithCustomOrder[1];

                // Ids that are themselves being moved are skipped. They do not count toward x, and
                // they never become the boundary.
                if (idsToBeMovedSet.Contains(id))
                {
                    // We may encounter some of the ids to be moved which are - of course - not candidates to be changed to produce space for themselves.
                    // We can not add us to a result list though because we know we need to be moved, and there's no free object to make space for ourselves.
                    continue;                    
                }

                // A row only stops the scan once its distance from the target exceeds twice the
                // number of moved ids plus the rows already collected. That threshold grows by one
                // with each collected row. The first row past it becomes the boundary, and every
                // row collected before it is returned so the caller can re-space it.
                if (Math.Abs(customOrder - _targetCustomOrder) > multiplier * numIdsToBeMoved + x)
                {
                    _boundary = customOrder;                    
                    break;
                }
                else
                {
                    result.Add(id);
                    ++x;
                }
            }

            customOrderEnum.Dispose();

            return result;
        }

        public static void SetBaseObjectCustomOrder(int _objectId, long _newCustomOrder)
        {
            NHibernate.ISession session = NHibernateHelper.GetCurrentSession();

            NHibernate.ISQLQuery query = session.CreateSQLQuery("update BaseObject set CustomOrder = :newCustomOrder where Id = :objectId");
            query.SetInt32("objectId", _objectId);
            query.SetInt64("newCustomOrder", _newCustomOrder);
            query.ExecuteUpdate();
        }

        /// <summary>
        /// The property name is placed into the HQL text directly. It must name a mapped string
        /// property of aquaBaseObject.
        /// </summary>
        public static IList<string> GetDistinctCustomStringFieldValues(IDataFetchProjectInfo dataFetchProjectInfo, ObjectType _type, string _customFieldProperty)
        {
            NHibernate.ISession session = NHibernateHelper.GetCurrentSession();

            BaseObjectsInProjectFolderQuery boipfQuery = new BaseObjectsInProjectFolderQuery(dataFetchProjectInfo, "bo");
            string hqlQuery = string.Format("select distinct bo.{0} from aquaBaseObject bo where {1} and bo.ObjectType=:objectType and bo.InRecycleBin=:inRecycleBin", _customFieldProperty, boipfQuery.GetWhereClause());

            NHibernate.IQuery q = session.CreateQuery(hqlQuery);
            q.SetInt32("objectType", (int)_type);
            q.SetBoolean("inRecycleBin", false);
            boipfQuery.SetParameters(q);

            return q.List<string>();
        }

        /// <summary>
        /// Returns the distinct values of the given property for all base objects in the given dataFetchProjectInfo.
        /// </summary>
        /// <param name="_type"></param>
        /// <param name="_dataFetchProjectInfo"></param>
        /// <param name="_propertyName"></param>
        /// <returns></returns>
        public static IList<string> GetDistinctFieldValues(ObjectType _type, IDataFetchProjectInfo _dataFetchProjectInfo, string _propertyName)
        {
            // Without project information there is nothing to filter by, so the method returns an
            // empty list rather than querying.
            if (_dataFetchProjectInfo == null)
            {
                return new List<string>();
            }

            string typeString = _type.ToString();
            // The lowercased type name serves as the HQL alias, and the type name itself must
            // match a mapped entity.
            string identifier = typeString.ToLower();

            BaseObjectsInProjectFolderQuery boipfQuery = new BaseObjectsInProjectFolderQuery(_dataFetchProjectInfo, identifier);
            // Null values are excluded, and objects in the recycle bin are left out. The false
            // literal is formatted into the text, not bound as a parameter.
            string hql = string.Format(" select distinct {1}.{2} from {0} {1} where {1}.{2} is not null and {1}.InRecycleBin={4} and {3} ", typeString, identifier, _propertyName, boipfQuery.GetWhereClause(), false);

            // execute query
            NHibernate.ISession session = NHibernateHelper.GetCurrentSession();
            NHibernate.IQuery q = session.CreateQuery(hql);
            boipfQuery.SetParameters(q);
            return q.List<string>();
        }

        void IBaseObjectDataManager.IncreaseBaseObjectOperationNumber(int objectId)
        {
            IncreaseBaseObjectOperationNumber(objectId);
        }

        IList<aquaThinBaseObject> IBaseObjectDataManager.GetThinBaseObjects(IList<int> _toFetch)
        {
            return GetThinBaseObjects(_toFetch);
        }

        long IBaseObjectDataManager.GetNextPossibleCustomOrder()
        {
            return GetNextPossibleCustomOrder();
        }

        aquaThinBaseObject IBaseObjectDataManager.GetThinBaseObject(int _id)
        {
            return GetThinBaseObject(_id);
        }

    }
}
