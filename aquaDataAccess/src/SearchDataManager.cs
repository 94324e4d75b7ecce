/*
 * Runs a project-folder search over several object types. Search builds one full-text term from
 * the input words through the current NHibernate dialect. For each type, SearchObjectType reflects
 * over the type's DTO to find searchable text columns, runs a full-text filter over them and an Id
 * IN filter, and merges the two results without duplicate ids. When discussion search is on, base
 * objects whose posts match the term are fetched by id and appended. Every fetch goes through
 * ProjectBaseObjectsDataManager with obsolete objects included, and a dialect without
 * IFullTextSearchDialect causes a NotSupportedException.
 */
using aqua.DataAccess.Filtering;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess.Util;
using aqua.Dto;
using DevExpress.Data.Filtering;
using log4net;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Dialect;
using NHibernate.Engine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace aqua.DataAccess
{
    /// <summary>
    /// Every member is static, and each call works on the current NHibernate session obtained from
    /// NHibernateHelper.
    /// </summary>
    public class SearchDataManager
    {
        /// <summary>
        /// Fetches data by searching for the given searchTerms in the passed objectTypes and their respective properties.
        /// </summary>
        /// <param name="_searchTerms">The terms that are to be searched for.</param>
        /// <param name="_specifiedObjects">Include all objects specified.</param>
        /// <param name="_ids">Include all objects specified (Ids are retrieved from search result of e.g. text search or mulitple id search function)</param>
        /// <param name="_objectTypes">The `ObjectType`s that are to be searched.</param>
        /// <param name="_projectFolderId">The id of the ProjectFolder that is to be searched in.</param>
        /// <param name="_projectId">The Id of the Project the ObjectTypes to search in belong to.</param>
        /// <param name="_recursive">Whether to include the objects that belong to a ProjectFolder that are children of the given ProjectFolder.</param>
        /// <param name="_objectTypeProperties">The properties of each of the ObjectTypes that are to be considered in the search.</param>
        /// <param name="_searchDiscussion">Whether to search the discussions related to base objects of the query set.</param>
        public static List<aquaBaseObject> Search(string[] _searchTerms, int[] _ids, IdTypeHolder[] _specifiedObjects, int _projectFolderId, int _projectId, bool _recursive, ObjectType[] _objectTypes, Dictionary<ObjectType, List<string>> _objectTypeProperties, bool _searchDiscussion)
        {
            // Passed to the fetch of discussion matches below, so obsolete objects are found there
            // just as in SearchProjectFolderContentByCriteria.
            bool includeObsoleteObjects = true;
            List<aquaBaseObject> resultList = new List<aquaBaseObject>();
            // The term is built once and reused for every object type and for the discussion
            // query; building it throws NotSupportedException if the dialect has no full-text
            // support.
            string searchTerm = createSearchTerm(_searchTerms);

            foreach (ObjectType objectType in _objectTypes)
            {
                _objectTypeProperties.TryGetValue(objectType, out List<string> searchProperties);
                // A fresh id list is built for each type: every id from _ids is added for every
                // type, while _specifiedObjects contribute only holders whose ObjectType equals
                // the current type. Example: _ids {5} with holders (7, Defect) and (9, TestCase)
                // gives {5, 7} for Defect and {5, 9} for TestCase.
                List<int> remainingIdListForINClause = new List<int>();

                if (_ids != null)
                {
                    remainingIdListForINClause.AddRange(_ids);
                }

                if (_specifiedObjects != null)
                {
                    foreach (IdTypeHolder holder in _specifiedObjects)
                    {
                        if (holder.ObjectType == objectType)
                        {
                            remainingIdListForINClause.Add(holder.Id);
                        }
                    }
                }

                // Results are appended in the order of _objectTypes; duplicates are removed only
                // within one type, inside SearchObjectType.
                resultList.AddRange(SearchObjectType(searchTerm, remainingIdListForINClause, _projectFolderId, _projectId, _recursive, objectType, searchProperties));
            }

            if (_searchDiscussion)
            {
                // search on discussion content
                IList<int> discussionSearchResult = SearchBaseObjectIdsByDiscussionContent(searchTerm);
                // With no matching posts, the per-type results are returned unchanged.
                if (discussionSearchResult.Count == 0)
                    return resultList;

                // Ids already in the result are excluded, so an object found both by text or id
                // and by its discussion appears once. The set is built once before the loop, so it
                // does not include discussion matches added for earlier types.
                HashSet<int> alreadyFetchedDict = new HashSet<int>(resultList.Select(bo => bo.Id));
                List<int> remainingIdListForINClause = discussionSearchResult.Where(id => !alreadyFetchedDict.Contains(id)).ToList();
                // fetch only those base objects where a match in its discussion was detected
                foreach (ObjectType objectType in _objectTypes)
                {
                    // Custom fields are loaded per type and passed to the by-id fetch, which gets
                    // the same project, folder and recursion settings as the text search.
                    IList<Dto.Customization.CustomField> customFields = ProjectDataManager.GetCustomFields(objectType, _projectId);

                    List<aquaBaseObject> discussionMatches = ProjectBaseObjectsDataManager.GetProjectFolderContentBaseDataByIdsLoopingNoConsistencyCheck(objectType, remainingIdListForINClause, customFields, _projectId, _projectFolderId, _recursive, includeObsoleteObjects);

                    resultList.AddRange(discussionMatches);
                }
            }

            return resultList;
        }

        /// <summary>
        /// Runs up to two searches for one type and merges them. The full-text search over the
        /// base-object text columns is skipped when there are none; the Id IN search over _ids
        /// always runs.
        /// </summary>
        private static IList<aquaBaseObject> SearchObjectType(string _searchTerm, IList<int> _ids, int _projectFolderId, int _projectId, bool _recursive, ObjectType _objectType, List<string> _unfilteredSearchProperties)
        {
            GetSearchableColumnNamesForObjectType(_objectType, _unfilteredSearchProperties, out List<string> boFields, out List<string> typeSpecificFields);

            List<aquaBaseObject> fetchedObjects = new List<aquaBaseObject>();

            // Both operators are built up front, but op is used only when boFields is non-empty.
            FullTextSearchOperator op = new FullTextSearchOperator(boFields, _searchTerm);
            InOperator opBig = new InOperator("Id", new List<int>(_ids).ToArray());

            FilterCriteria criteria = null;

            if (boFields.Count > 0)
            {
                criteria = new FilterCriteria(op);
                List<aquaBaseObject> tmpResult = SearchProjectFolderContentByCriteria(_projectFolderId, _projectId, _recursive, _objectType, criteria);
                fetchedObjects.AddRange(tmpResult);
            }

            criteria = new FilterCriteria(opBig);
            List<aquaBaseObject> tmpResult2 = SearchProjectFolderContentByCriteria(_projectFolderId, _projectId, _recursive, _objectType, criteria);
            fetchedObjects.AddRange(tmpResult2);

            // Remove duplicates
            HashSet<int> seenIds = new HashSet<int>();
            // HashSet.Add returns false for an id already seen, so the first occurrence wins and
            // full-text hits stay ahead of id hits. Example: full-text [3, 8] and id [8, 12] yield
            // [3, 8, 12].
            return fetchedObjects.Where(element => seenIds.Add(element.Id)).ToList();
        }
        /// <summary>
        /// Dispatches to the ProjectBaseObjectsDataManager fetch for the object type. It passes the
        /// project's custom fields for that type, the filter criteria, no sort or limit, and
        /// includes obsolete objects. A type other than Defect, Requirement, Script, TestCase or
        /// TestScenario yields an empty list.
        /// </summary>
        private static List<aquaBaseObject> SearchProjectFolderContentByCriteria(int _projectFolderId, int _projectId, bool _recursive, ObjectType _objectType, FilterCriteria _c)
        {
            bool includeObsoleteObjects = true;
            List<aquaBaseObject> fetchedObjects = new List<aquaBaseObject>();

            if (_objectType == ObjectType.Defect)
            {
                foreach (aquaBaseObject defect in ProjectBaseObjectsDataManager.GetProjectFolderDefects(ProjectDataManager.GetCustomFields(ObjectType.Defect, _projectId), _projectId, _projectFolderId, _recursive, false, includeObsoleteObjects, false, _c, QuerySortLimitInfo.None))
                    fetchedObjects.Add(defect);
            }

            if (_objectType == ObjectType.Requirement)
            {
                foreach (aquaBaseObject requirement in ProjectBaseObjectsDataManager.GetProjectFolderRequirements(ProjectDataManager.GetCustomFields(ObjectType.Requirement, _projectId), _projectId, _projectFolderId, _recursive, false, includeObsoleteObjects, false, _c, QuerySortLimitInfo.None))
                    fetchedObjects.Add(requirement);
            }

            if (_objectType == ObjectType.Script)
                foreach (aquaBaseObject script in ProjectBaseObjectsDataManager.GetProjectFolderScripts(ProjectDataManager.GetCustomFields(ObjectType.Script, _projectId), _projectId, _projectFolderId, _recursive, false, includeObsoleteObjects, _c, QuerySortLimitInfo.None))
                    fetchedObjects.Add(script);

            if (_objectType == ObjectType.TestCase)
                foreach (aquaBaseObject testCase in ProjectBaseObjectsDataManager.GetProjectFolderTestCases(ProjectDataManager.GetCustomFields(ObjectType.TestCase, _projectId), _projectId, _projectFolderId, _recursive, false, includeObsoleteObjects, false, _c, QuerySortLimitInfo.None))
                    fetchedObjects.Add(testCase);

            if (_objectType == ObjectType.TestScenario)
                foreach (aquaBaseObject testScenario in ProjectBaseObjectsDataManager.GetProjectFolderTestScenarios(ProjectDataManager.GetCustomFields(ObjectType.TestScenario, _projectId), _projectId, _projectFolderId, _recursive, false, includeObsoleteObjects, _c, QuerySortLimitInfo.None))
                    fetchedObjects.Add(testScenario);


            return fetchedObjects;
        }

        /// <summary>
        /// Returns the dialect-specific full-text search term for the given words; the dialect is
        /// read from the session factory of the current NHibernate session.
        /// </summary>
        public static string createSearchTerm(string[] _searchTerms)
        {
            Dialect _currentDialect = ((ISessionFactoryImplementor)NHibernateHelper.GetCurrentSession().GetSessionImplementation().Factory).Dialect;

            IFullTextSearchDialect dialectManager = _currentDialect as IFullTextSearchDialect;

            // The check comes after the as-cast, so an unsupported dialect throws
            // NotSupportedException naming the dialect type instead of failing on a null
            // dialectManager.
            if (!(_currentDialect is IFullTextSearchDialect))
            {
                throw new NotSupportedException(String.Format("Dialect {0} does not support full text searching", _currentDialect.GetType()));
            }

            return dialectManager.FullTextSearchCreateSearchTerm(_searchTerms);
        }

        /// <summary>
        /// Returns columnnames for a ObjectType.
        /// Parameter _possibleSearchFields handles all columns that should be considered in search. 
        /// Other columns will be returned when type in customization includes the wished Column.
        /// Same for discussions (new table contents NOT searched in OV 6.1.3.)
        /// </summary>
        /// <param name="_objectType"></param>
        /// <param name="_possibleSearchFields"></param>
        /// <param name="_boFields"></param>
        /// <param name="_typeSpecificFields"></param>
        public static void GetSearchableColumnNamesForObjectType(ObjectType _objectType, List<string> _possibleSearchFields, out List<string> _boFields, out List<string> _typeSpecificFields)
        {
            // Both lists are created before the switch, so an unsupported object type returns two
            // empty lists rather than null.
            _boFields = new List<string>();
            _typeSpecificFields = new List<string>();
            Type metaDataSource;
            switch (_objectType)
            {
                case ObjectType.Defect:
                    metaDataSource = typeof(Defect);
                    break;
                case ObjectType.Requirement:
                    metaDataSource = typeof(Dto.Requirements.Requirement);
                    break;
                case ObjectType.Script:
                    metaDataSource = typeof(Dto.ProcessEngine.Script);
                    break;
                case ObjectType.TestCase:
                    metaDataSource = typeof(Dto.TestCases.TestCase);
                    break;
                case ObjectType.TestScenario:
                    metaDataSource = typeof(Dto.TestScenarios.TestScenario);
                    break;
                default:
                    return;
            }

            foreach (string possiblePropertyName in _possibleSearchFields)
            {
                // Only public string properties with exactly this name are considered; a name that
                // is missing or not a string gives null and is skipped.
                PropertyInfo pi = metaDataSource.GetProperty(possiblePropertyName, typeof(string));
                if (pi != null)
                {
                    Attribute[] attrs = Attribute.GetCustomAttributes(pi);
                    foreach (Attribute attr in attrs)
                    {
                        if (attr is Dto.Customization.PropertyAttribute)
                        {
                            Dto.Customization.PropertyAttribute propertyAttribute = (Dto.Customization.PropertyAttribute)attr;

                            if (propertyAttribute.PropertyType == AquaElementPropertyType.Text ||
                                propertyAttribute.PropertyType == AquaElementPropertyType.LongText ||
                                propertyAttribute.PropertyType == AquaElementPropertyType.BBCodeText)
                            {
                                // PlainTextProperty wins over ColumnName, which wins over the
                                // property name. For example, a property with ColumnName set and
                                // no PlainTextProperty contributes its ColumnName.
                                string appendix;
                                if (propertyAttribute.PlainTextProperty != null)
                                {
                                    appendix = propertyAttribute.PlainTextProperty;
                                }
                                else if (propertyAttribute.ColumnName != null)
                                    appendix = propertyAttribute.ColumnName;
                                else
                                    appendix = pi.Name;

                                // Non-BBCode properties declared directly on the DTO class go to
                                // the type-specific list. Inherited properties and every BBCode
                                // property go to the base-object list that SearchObjectType
                                // searches.
                                if (pi.DeclaringType.Equals(metaDataSource) && (propertyAttribute.PropertyType != AquaElementPropertyType.BBCodeText))  // BBCode is Html, not field of TypeSpecific table! Exception Thrown.
                                    _typeSpecificFields.Add(appendix);
                                else
                                    _boFields.Add(appendix);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Returns the distinct ids of base objects having a Post whose ContentPlainText matches
        /// the term, using the dialect's full-text contains expression in an HQL query. The term is
        /// bound as a parameter rather than concatenated.
        /// </summary>
        private static IList<int> SearchBaseObjectIdsByDiscussionContent(string _searchTerm)
        {
            ISession session = NHibernateHelper.GetCurrentSession();

            Dialect currentDialect = ((ISessionFactoryImplementor)NHibernateHelper.GetCurrentSession().GetSessionImplementation().Factory).Dialect;

            if (!(currentDialect is IFullTextSearchDialect dialectManager))
            {
                throw new NotSupportedException(String.Format("Dialect {0} does not support full text searching", currentDialect.GetType()));
            }

            string queryString = "select distinct p.BaseObjectId from Post p where " +
              dialectManager.GetQueryStringFullTextSearchContains("p.ContentPlainText", ":searchTerm");

            IQuery query = session.CreateQuery(queryString);
            query.SetString("searchTerm", _searchTerm);
            return query.List<int>();
        }

        private static readonly ILog log = LogManager.GetLogger(typeof(SearchDataManager));
    }
}
