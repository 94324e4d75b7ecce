/*
 * Loads defects, requirements, test cases, test scenarios and scripts from a project folder with
 * NHibernate HQL, building each select list by reflection over properties that carry
 * PropertyAttribute. The static constructor builds one base select prefix and column-to-property
 * mapping per type, once. GetProjectFolderContentInternal extends that prefix with text and
 * custom-field columns and appends the folder, recycle-bin, archive, filter and sort clauses. It
 * then runs the query and fills new objects by column index, turning user, requirement and sprint
 * ids into lazy-load proxies. The typed GetProjectFolder* methods pick the cached prefix for their
 * type, and GetProjectFolderContentBaseData dispatches on ObjectType to them. Id-based entry
 * points look ids up, group them by project and split them into IN-clause-sized chunks before
 * calling that dispatcher.
 */
using aqua.DataAccess.DataFetch;
using aqua.DataAccess.Filtering;
using aqua.DataAccess.Util;
using aqua.Dto;
using aqua.Dto.Agile;
using aqua.Dto.Customization;
using aqua.Dto.FolderCaching;
using aqua.Dto.ProcessEngine;
using aqua.Dto.Requirements;
using aqua.Dto.TestCases;
using aqua.Dto.TestScenarios;
using log4net;
using Newtonsoft.Json;
using NHibernate;
using NHibernate.Criterion;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace aqua.DataAccess
{
    /// <summary>
    /// Public fetches are static methods; the interface method for defects only forwards to its
    /// static twin, so both kinds of caller run the same query code.
    /// </summary>
    public class ProjectBaseObjectsDataManager : IProjectBaseObjectsDataManager
    {
        static private ILog _Log = LogManager.GetLogger(typeof(ProjectBaseObjectsDataManager));

        /// <summary>
        /// Select prefix ("select aquaObject.X,aquaObject.Y.Id,...") and column mapping for
        /// defects, built once in the static constructor. Each mapping Index equals the column
        /// position in the prefix, and GetProjectFolderContentInternal relies on that when reading
        /// rows; the fetch methods here only read these lists.
        /// </summary>
        static private string _DefectsCommonQuery;
        static private List<BaseObjectPropertyMapping> _DefectDbResultPropertyMapping;

        /// <summary>
        /// Same prefix-and-mapping pair for requirements.
        /// </summary>
        static private string _RequirementsCommonQuery;
        static private List<BaseObjectPropertyMapping> _RequirementDbResultPropertyMapping;

        /// <summary>
        /// Same pair for test cases.
        /// </summary>
        static private string _TestCasesCommonQuery;
        static private List<BaseObjectPropertyMapping> _TestCaseDbResultPropertyMapping;

        /// <summary>
        /// Same pair for test scenarios.
        /// </summary>
        static private string _TestScenariosCommonQuery;
        static private List<BaseObjectPropertyMapping> _TestScenarioDbResultPropertyMapping;

        /// <summary>
        /// Same pair for scripts.
        /// </summary>
        static private string _ScriptsCommonQuery;
        static private List<BaseObjectPropertyMapping> _ScriptsDbResultPropertyMapping;

        /// <summary>
        /// Runs once before the class is first used, so the reflection pass happens a single time
        /// per type; if GetQueryForObjectType throws here, every later use of the class throws
        /// TypeInitializationException.
        /// </summary>
        static ProjectBaseObjectsDataManager()
        {
            GetQueryForObjectType(typeof(Defect), out _DefectsCommonQuery, out _DefectDbResultPropertyMapping);
            GetQueryForObjectType(typeof(Requirement), out _RequirementsCommonQuery, out _RequirementDbResultPropertyMapping);
            GetQueryForObjectType(typeof(Dto.TestCases.TestCase), out _TestCasesCommonQuery, out _TestCaseDbResultPropertyMapping);
            GetQueryForObjectType(typeof(Dto.TestScenarios.TestScenario), out _TestScenariosCommonQuery, out _TestScenarioDbResultPropertyMapping);
            GetQueryForObjectType(typeof(Script), out _ScriptsCommonQuery, out _ScriptsDbResultPropertyMapping);
        }

        /// <summary>
        /// The column list is the cached defect prefix plus Description and PlainTextDescription
        /// when _getText is set, plus any custom fields passed. _includeArchived goes before
        /// _recycled in the internal call, matching that method's parameter order.
        /// </summary>
        public static List<Defect> GetProjectFolderDefects(IList<CustomField> _customFields, int _projectId, int _projectFolderId, bool _recursive, bool _recycled, bool _includeArchived, bool _getText, FilterCriteria _criteria, QuerySortLimitInfo _sorting)
        {
            return GetProjectFolderContentInternal<Defect>(_customFields, _DefectsCommonQuery, _DefectDbResultPropertyMapping, _projectId, _projectFolderId, _recursive, _includeArchived, _recycled, _getText, _criteria, _sorting);
        }

        /// <summary>
        /// Explicit interface implementation that forwards every argument unchanged to the static
        /// method.
        /// </summary>
        List<Defect> IProjectBaseObjectsDataManager.GetProjectFolderDefects(IList<CustomField> _customFields, int _projectId, int _projectFolderId, bool _recursive, bool _recycled, bool _includeArchived, bool _getText, FilterCriteria _criteria, QuerySortLimitInfo _sorting)
        {
            return GetProjectFolderDefects(_customFields, _projectId, _projectFolderId, _recursive, _recycled, _includeArchived, _getText, _criteria, _sorting);
        }

        /// <summary>
        /// Requirement counterpart of GetProjectFolderDefects, using the cached requirement prefix
        /// and mapping.
        /// </summary>
        public static List<Requirement> GetProjectFolderRequirements(IList<CustomField> _customFields, int _projectId, int _projectFolderId, bool _recursive, bool _recycled, bool _includeArchived, bool _getText, FilterCriteria _criteria, QuerySortLimitInfo _sorting)
        {
            return GetProjectFolderContentInternal<Requirement>(_customFields, _RequirementsCommonQuery, _RequirementDbResultPropertyMapping, _projectId, _projectFolderId, _recursive, _includeArchived, _recycled, _getText, _criteria, _sorting);
        }

        /// <summary>
        /// Test case counterpart; the internal query adds the HistoryParentId=null condition only
        /// for this type.
        /// </summary>
        public static List<TestCase> GetProjectFolderTestCases(IList<CustomField> _customFields, int _projectId, int _projectFolderId, bool _recursive, bool _recycled, bool _includeArchived, bool _getText, FilterCriteria _criteria, QuerySortLimitInfo _sorting) 
        {
            return GetProjectFolderContentInternal<TestCase>(_customFields, _TestCasesCommonQuery, _TestCaseDbResultPropertyMapping, _projectId, _projectFolderId, _recursive, _includeArchived, _recycled, _getText, _criteria, _sorting);
        }

        /// <summary>
        /// Has no _getText parameter: text columns are always requested (true), so
        /// PlainTextDescriptionInitialized is set on every scenario returned.
        /// </summary>
        public static List<TestScenario> GetProjectFolderTestScenarios(IList<CustomField> _customFields, int _projectId, int _projectFolderId, bool _recursive, bool _recycled, bool _includeArchived, FilterCriteria _criteria, QuerySortLimitInfo _sorting)
        {
            return GetProjectFolderContentInternal<TestScenario>(_customFields, _TestScenariosCommonQuery, _TestScenarioDbResultPropertyMapping, _projectId, _projectFolderId, _recursive, _includeArchived, _recycled, true, _criteria, _sorting);
        }

        /// <summary>
        /// Scripts never get the text columns (false), and TextPlain custom fields are skipped too,
        /// because the same flag gates them.
        /// </summary>
        public static List<Script> GetProjectFolderScripts(IList<CustomField> _customFields, int _projectId, int _projectFolderId, bool _recursive, bool _recycled, bool _includeArchived, FilterCriteria _criteria, QuerySortLimitInfo _sorting)
        {
            return GetProjectFolderContentInternal<Script>(_customFields, _ScriptsCommonQuery, _ScriptsDbResultPropertyMapping, _projectId, _projectFolderId, _recursive, _includeArchived, _recycled, false, _criteria, _sorting);
        }

        /// <summary>
        /// Predicate over the looked-up information of one object; returning false leaves that
        /// object out of the fetch. A null delegate means every found object is fetched.
        /// </summary>
        public delegate bool CheckFetchMethod(EssentialBaseObjectInformation _info);
        /// <summary>
        /// Fetch baseObjectData from aquaThinBase and DerivedTable. We give the check methods as parameter for performance improvements. We dont want to load Project info, or its Label id/layout when we just are saving them
        /// can trigger the whole save process for each project it finds. Here we can avoid loading these basic infos.
        /// </summary>
        public static List<aquaBaseObject> GetProjectFolderContentBaseDataForDifferentProjects(List<int> _ids, ObjectType _objectType, CheckFetchMethod _IsOKtoFetch, DevExpress.Data.Filtering.CriteriaOperator _filter, bool _fetchText, bool _includeArchived, out IList<int> _missing) 
        {      
            Dictionary<int, List<int>> _ProjectIdsToFetch = new Dictionary<int, List<int>>();
            // Looks up id, type, project and folder for each id in chunks; objects in the recycle
            // bin are not returned by this lookup.
            List<EssentialBaseObjectInformation> list = GetEssentialBaseObjectInformation(_ids);

            //return missing ids
            _missing = _ids.Except(list.Select(_eboi => _eboi.Id)).ToList();

            //iterate over objects and splite up the ids by the respective projectids
            foreach (EssentialBaseObjectInformation essantialInfo in list)
            {
                // Objects rejected by the predicate are neither fetched nor reported in _missing.
                if (_IsOKtoFetch == null || _IsOKtoFetch(essantialInfo)) //do we need to do something?
                {                   
                    if (!_ProjectIdsToFetch.ContainsKey(essantialInfo.ProjectId)) //insert projectid if this is the first time the project id is used
                    {
                        _ProjectIdsToFetch[essantialInfo.ProjectId] = new List<int>();
                    }

                    _ProjectIdsToFetch[essantialInfo.ProjectId].Add(essantialInfo.Id); //insert object id
                }
            }

            // Example: ids 5 and 7 in project 1 and id 9 in project 2 give {1:[5,7], 2:[9]},
            // followed by one fetch series per project.
            return GetProjectFolderContentBaseDataForDifferentProjects(_ProjectIdsToFetch, _objectType, _filter, _fetchText, _includeArchived);
        }

        /// <summary>
        /// Reads each project's own custom-field definitions before fetching, so the custom columns
        /// selected match that project.
        /// </summary>
        private static List<aquaBaseObject> GetProjectFolderContentBaseDataForDifferentProjects (IDictionary <int, List<int>> toFetchByProject, ObjectType _objectType, DevExpress.Data.Filtering.CriteriaOperator _filter, bool _fetchText, bool _includeArchived)
        {
            List<aquaBaseObject> result = new List<aquaBaseObject>();                    
            foreach (int projectId in toFetchByProject.Keys) //find multiple objects now in corresponding projects
            {
                IList<CustomField> _customFields = ProjectDataManager.GetCustomFields(_objectType, projectId);

                int[] idArray = toFetchByProject[projectId].ToArray();

                // Splits the ids into parts of at most DefaultMaxElementCountInClause; with a
                // limit of 1000, for example, 2500 ids run three queries of 1000, 1000 and 500.
                // The loop ends when Skip leaves an empty array, so an empty id list runs no
                // query.
                int maxInClause = SafeInClauseWrapper.DefaultMaxElementCountInClause;
                while (idArray.Length != 0)
                {
                    int[] curPart = idArray.Take(maxInClause).ToArray();
                    idArray = idArray.Skip(maxInClause).ToArray();

                    DevExpress.Data.Filtering.CriteriaOperator _idFilter = new DevExpress.Data.Filtering.InOperator("Id", curPart.ToArray());

                    DevExpress.Data.Filtering.CriteriaOperator finalFilterOperator;
                    if (_filter == null)
                    {
                        finalFilterOperator = _idFilter;
                    }
                    else
                    {
                        // The caller's filter is ANDed with the id list, so it can only narrow
                        // each chunk.
                        finalFilterOperator = DevExpress.Data.Filtering.CriteriaOperator.And(_idFilter, _filter);
                    }

                    // Folder id 0 with recursive true is passed instead of a real folder, and the
                    // id filter chooses the objects. Results are concatenated project by project
                    // and chunk by chunk, so the input id order is not kept.
                    List<aquaBaseObject> partResult = GetProjectFolderContentBaseData(_objectType, _customFields, projectId, 0, true, _includeArchived, new FilterCriteria(finalFilterOperator), _fetchText);                    
                    result.AddRange(partResult);                   
                }
            }

            return result;
        }
             

        /// <summary>
        /// Dispatches on ObjectType to the typed fetch and widens the list to aquaBaseObject,
        /// always with _recycled false and QuerySortLimitInfo.None. _fetchText only matters for
        /// defects, requirements and test cases, since scenarios always load text and scripts never
        /// do. Any other ObjectType throws NotSupportedException.
        /// </summary>
        public static List<aquaBaseObject> GetProjectFolderContentBaseData(ObjectType _objectType, IList<CustomField> _customFields, int _projectId, int _projectFolderId, bool _recursive, bool _includeArchived, FilterCriteria _criteria, bool _fetchText)
        {
            List<aquaBaseObject> projectFolderBaseObject = null;
            switch (_objectType)
            {
                case ObjectType.Defect:
                    projectFolderBaseObject = GetProjectFolderDefects(_customFields, _projectId, _projectFolderId, _recursive, false, _includeArchived, _fetchText, _criteria, QuerySortLimitInfo.None)
                        .ConvertAll<aquaBaseObject>(delegate(Defect elem) { return elem; });
                    break;
                case ObjectType.Requirement:
                    projectFolderBaseObject = GetProjectFolderRequirements(_customFields, _projectId, _projectFolderId, _recursive, false, _includeArchived, _fetchText, _criteria, QuerySortLimitInfo.None)
                        .ConvertAll<aquaBaseObject>(delegate(Requirement elem) { return elem; });
                    break;
                case ObjectType.TestCase:
                    projectFolderBaseObject = GetProjectFolderTestCases(_customFields, _projectId, _projectFolderId, _recursive, false, _includeArchived, _fetchText, _criteria, QuerySortLimitInfo.None)
                        .ConvertAll<aquaBaseObject>(delegate(Dto.TestCases.TestCase elem) { return elem; });
                    break;
                case ObjectType.TestScenarioDefinition:
                    projectFolderBaseObject = GetProjectFolderTestScenarios(_customFields, _projectId, _projectFolderId, _recursive, false, _includeArchived, _criteria, QuerySortLimitInfo.None)
                        .ConvertAll<aquaBaseObject>(delegate(Dto.TestScenarios.TestScenario elem) { return elem; });
                    break;
                case ObjectType.Script:
                    projectFolderBaseObject = GetProjectFolderScripts(_customFields, _projectId, _projectFolderId, _recursive, false, _includeArchived, _criteria, QuerySortLimitInfo.None)
                        .ConvertAll<aquaBaseObject>(delegate(Script elem) { return elem; });
                    break;
                default:
                    throw new NotSupportedException("Object type " + _objectType.ToString() + "not supported");
            }

            return projectFolderBaseObject;
        }

        /// <summary>
        /// Sort names are written straight into the ORDER BY text. A name must start with a letter
        /// or underscore and go on with letters, digits, underscores or dots: "Name" and
        /// "Priority.Value" pass, while "Name desc" or "Name;x" throw ArgumentException. Null or
        /// empty names come back unchanged.
        /// </summary>
        private static string GetSafeSortFieldName(string _name)
        {
            if (!String.IsNullOrEmpty(_name) && !Regex.IsMatch(_name, @"^[A-Za-z_][A-Za-z0-9_\.]*$"))
            {
                throw new ArgumentException("Invalid sort field name: " + _name);
            }
            return _name;
        }

        /// <summary>
        /// Builds and runs one HQL query for T and maps each row onto a new T. The cached prefix
        /// fills positions 0..n-1, optional text columns take n and n+1, and custom fields follow
        /// in the order of _customFields. Every mapping index must equal the position of its select
        /// expression, or values land on the wrong property or the int? cast fails.
        /// </summary>
        private static List<T> GetProjectFolderContentInternal<T>(
                    IList<CustomField> _customFields,
                    string _objectsCommonQuery,
                    List<BaseObjectPropertyMapping> _dbResultPropertyMapping,
                    int _projectId,
                    int _projectFolderId,
                    bool _recursive,
                    bool _includeArchived,
                    bool _recycled,
                    bool _getText,
                    FilterCriteria _criteria,
                    QuerySortLimitInfo _sorting) where T : aquaBaseObject, new()
        {
            List<T> projectFolderContent = new List<T>();

            // Starts from a copy of the cached prefix, so appending here leaves the shared static
            // string unchanged.
            StringBuilder queryBuilder = new StringBuilder(_objectsCommonQuery); // construct query for selected columns
            List<BaseObjectPropertyMapping> propertyMappingForCustomFields = new List<BaseObjectPropertyMapping>();

            Type objectType = typeof(T);

            // Example: with 12 cached base columns, Description takes index 12 and
            // PlainTextDescription takes 13.
            int startPositionForCustomFields = _dbResultPropertyMapping.Count;
            if (_getText)
            {
                // T must declare public Description and PlainTextDescription properties; otherwise
                // GetProperty returns null and the following .Name access throws
                // NullReferenceException.
                PropertyInfo propToMap = objectType.GetProperty("Description");
                Dto.AquaElementPropertyType elemType = Dto.AquaElementPropertyType.TextPlain;
                BaseObjectPropertyMapping dressedMapping = new BaseObjectPropertyMapping(propToMap, elemType, startPositionForCustomFields);
                propertyMappingForCustomFields.Add(dressedMapping);
                queryBuilder.Append(", aquaObject.");
                queryBuilder.Append(propToMap.Name);

                propToMap = objectType.GetProperty("PlainTextDescription");
                elemType = Dto.AquaElementPropertyType.TextPlain;
                dressedMapping = new BaseObjectPropertyMapping(propToMap, elemType, startPositionForCustomFields+1);
                propertyMappingForCustomFields.Add(dressedMapping);
                queryBuilder.Append(", aquaObject.");
                queryBuilder.Append(propToMap.Name);
            }

            // A null or empty _customFields list adds no columns.
            if (_customFields != null)
            {
                // Custom indices continue after the base and text columns: 12 base plus 2 text
                // columns start the first custom field at 14, or at 12 when _getText is false.
                int index = _dbResultPropertyMapping.Count + propertyMappingForCustomFields.Count;
                foreach (CustomField customField in _customFields)
                {
                    // CustomProperty must name a public property of T; otherwise GetProperty
                    // yields null and GetCustomAttributes throws ArgumentNullException.
                    PropertyInfo propToMap = objectType.GetProperty(customField.CustomProperty);

                    foreach (Attribute attr in Attribute.GetCustomAttributes(propToMap))
                    {
                        if (attr is aqua.Dto.Customization.PropertyAttribute)
                        {
                            aqua.Dto.Customization.PropertyAttribute customAttr = (aqua.Dto.Customization.PropertyAttribute)attr;
                            // When text is not requested, TextPlain custom fields are left out of
                            // both the select list and the mapping, so index is not advanced and
                            // later custom fields stay contiguous.
                            if (!_getText && customAttr.PropertyType == Dto.AquaElementPropertyType.TextPlain)
                            {
                                continue;
                            }
                            if (customAttr.IsCustomField)
                            {
                                // index++ hands out the current position and then advances it,
                                // matching the column appended just below.
                                BaseObjectPropertyMapping dressedMapping = new BaseObjectPropertyMapping(propToMap, customAttr.PropertyType, index++);                                                              
                                propertyMappingForCustomFields.Add(dressedMapping);
                                queryBuilder.Append(", aquaObject.");
                                queryBuilder.Append(propToMap.Name);

                                // Reference-typed custom fields select only the referenced Id. The
                                // reading loop below wraps User, RequirementId and SprintId ids in a
                                // proxy; other values are assigned as read from the row.
                                if (customAttr.PropertyType == Dto.AquaElementPropertyType.User)
                                {
                                    queryBuilder.Append(".Id");
                                }
                                else if (customAttr.PropertyType == Dto.AquaElementPropertyType.RequirementId)
                                {
                                    queryBuilder.Append(".Id");
                                }
                                //Add Sprint case
                                else if (customAttr.PropertyType == Dto.AquaElementPropertyType.SprintId)
                                {
                                    queryBuilder.Append(".Id");
                                }
                                
                            }
                        }
                    }
                }
            }

            // Builds the folder restriction for the project and folder (recursive if requested)
            // against the alias "aquaObject"; its WHERE text and parameters are added further
            // down.
            BaseObjectsInProjectFolderQuery baseObjectInProjectFolderQuery = new BaseObjectsInProjectFolderQuery(BaseObjectDataFetchManagerAccessor.PrepareDataFetchProjectInfo(_projectId, _projectFolderId, _recursive), "aquaObject");

            ISession session = NHibernateHelper.GetCurrentSession();

            // The FROM clause uses the short class name of T, so each fetched type must be mapped
            // under that entity name for the HQL to resolve.
            queryBuilder.Append(" FROM " + typeof(T).Name + " aquaObject "); 
            queryBuilder.Append(" WHERE aquaObject.InRecycleBin=:recycled "); 
            // The :archived parameter is bound only under this same condition further down, so
            // both checks must stay in step or the query fails on a missing or unknown parameter.
            if (!_includeArchived)
            {
                queryBuilder.Append(" AND aquaObject.Archived=:archived ");
            }

            //Ugly but works. We need to make sure HS does not return versions when we query for test cases
            if (typeof(T) == typeof(TestCase))
            {
                queryBuilder.Append(" AND aquaObject.HistoryParentId=null ");
            }

            // The parentheses keep any OR inside the folder clause from combining with the
            // preceding AND conditions.
            queryBuilder.Append(" AND (" + baseObjectInProjectFolderQuery.GetWhereClause() + ") ");

            // The filter text follows directly after the folder clause; _criteria is dereferenced
            // here and again for SetParameters, so a null FilterCriteria throws.
            queryBuilder.Append(_criteria.GetQuery("aquaObject", typeof(T), null, _projectId));


            // Each sort field becomes "aquaObject.<Name> ASC|DESC", wrapped in upper() when
            // CaseInsensitiveSorting is set. For example, Name descending and case-insensitive
            // gives "order by upper(aquaObject.Name) DESC"; several fields are joined with commas
            // in their given order.
            if (_sorting != null && _sorting.OrderByFields != null && _sorting.OrderByFields.Count > 0)
            {
                IEnumerable<string> sorts = _sorting.OrderByFields.ToList().ConvertAll(f => String.Format(f.CaseInsensitiveSorting ? "upper({0}.{1}) {2}" : "{0}.{1} {2}", "aquaObject", GetSafeSortFieldName(f.Name), (f.Sorting == DataAccess.Filtering.QuerySortColumnInfo.SortMode.Ascending) ? "ASC" : "DESC"));
                queryBuilder.AppendFormat(" order by {0}", String.Join(",", sorts.ToArray()));
            }
            else
            {
                // Without sort fields, rows are ordered by Id ascending, so repeated calls return
                // them in the same order.
                queryBuilder.AppendFormat(" order by Id asc", "aquaObject");
            }

            IQuery query = session.CreateQuery(queryBuilder.ToString());
            query.SetBoolean("recycled", false);
            if (!_includeArchived)
            {
                query.SetBoolean("archived", false);
            }

            // Parameters can only be bound on the IQuery after CreateQuery. The filter and the
            // folder query each bind their own named parameters, whose names must not coincide
            // with :recycled or :archived.
            _criteria.SetParameters(query);
            baseObjectInProjectFolderQuery.SetParameters(query);

            // MaxResults caps the returned rows after ordering; a null _sorting or a null
            // MaxResults fetches all rows.
            if (_sorting != null)
            {
                if (_sorting.MaxResults != null)
                {
                    query.SetMaxResults(_sorting.MaxResults.Value);
                }
            }

            // Only the database call is timed; the reflection mapping below is not part of the
            // milliseconds logged at Debug level to the "QueryPerformance" logger.
            Stopwatch stopwatch = Stopwatch.StartNew();
            IList queryResult = query.List();
            log4net.LogManager.GetLogger("QueryPerformance").DebugFormat("GetProjectFolderContentInternal took {0} ms. Query: {1}", stopwatch.ElapsedMilliseconds, query.ToString());

            // Each row is an object[] in select-list order; every row gets a fresh T, filled first
            // from the cached base mapping and then from the text and custom-field mapping.
            foreach (object[] singleResult in queryResult)
            {
                T item = new T();
                // Records on the item whether PlainTextDescription was read in this query.
                item.PlainTextDescriptionInitialized = _getText;

                foreach (BaseObjectPropertyMapping propertyMapping in _dbResultPropertyMapping)
                {
                    // Reference columns were selected as <Property>.Id, so the row holds a
                    // nullable int; a non-null id becomes a proxy carrying only that Id, and null
                    // clears the property.
                    if (propertyMapping.PropertyType == Dto.AquaElementPropertyType.User) //map id to user object
                    {
                        int? foundId = (int?)singleResult[propertyMapping.Index];
                        if (foundId != null)
                        {
                            UserLazyLoadProxy user = new UserLazyLoadProxy();
                            user.Id = (int)foundId;
                            propertyMapping.PropertyInfo.SetValue(item, user, null);
                        }
                        else
                        {
                            propertyMapping.PropertyInfo.SetValue(item, null, null);
                        }
                    }
                    else if (propertyMapping.PropertyType == Dto.AquaElementPropertyType.RequirementId) //map id to requirement object
                    {
                        int? foundId = (int?)singleResult[propertyMapping.Index];
                        if (foundId != null)
                        {
                            RequirementLazyLoadProxy req = new RequirementLazyLoadProxy();
                            req.Id = (int)foundId;
                            propertyMapping.PropertyInfo.SetValue(item, req, null);
                        }
                        else
                        {
                            propertyMapping.PropertyInfo.SetValue(item, null, null);
                        }
                    }
                    //Fix setting sprint
                    else if (propertyMapping.PropertyType == Dto.AquaElementPropertyType.SprintId) //map id to sprint object
                    {
                        int? foundId = (int?)singleResult[propertyMapping.Index];
                        if (foundId != null)
                        {
                            SprintLazyLoadProxy sprint = new SprintLazyLoadProxy();
                            sprint.Id = (int)foundId;
                            propertyMapping.PropertyInfo.SetValue(item, sprint, null);
                        }
                        else
                        {
                            propertyMapping.PropertyInfo.SetValue(item, null, null);
                        }
                    }
                    else
                    {
                        // Other values are set as the database returned them; reflection SetValue
                        // throws ArgumentException if the value's type does not fit the property.
                        propertyMapping.PropertyInfo.SetValue(item, singleResult[propertyMapping.Index], null);
                    }
                }

                // Custom field and text columns are read after the base columns. User,
                // RequirementId and SprintId are turned into proxies here; every other type is
                // assigned as read from the row.
                foreach (BaseObjectPropertyMapping propertyMapping in propertyMappingForCustomFields) //the base object properties needs to be loaded for sorting!
                {
                    if (propertyMapping.PropertyType == Dto.AquaElementPropertyType.User) //map id to user object
                    {
                        int? foundId = (int?)singleResult[propertyMapping.Index];
                        if (foundId != null)
                        {
                            UserLazyLoadProxy user = new UserLazyLoadProxy();
                            user.Id = (int)foundId;
                            propertyMapping.PropertyInfo.SetValue(item, user, null);
                        }
                        else
                        {
                            propertyMapping.PropertyInfo.SetValue(item, null, null);
                        }
                    }
                    else if (propertyMapping.PropertyType == Dto.AquaElementPropertyType.RequirementId) //map id to requirement object
                    {
                        int? foundId = (int?)singleResult[propertyMapping.Index];
                        if (foundId != null)
                        {
                            RequirementLazyLoadProxy req = new RequirementLazyLoadProxy();
                            req.Id = (int)foundId;
                            propertyMapping.PropertyInfo.SetValue(item, req, null);
                        }
                        else
                        {
                            propertyMapping.PropertyInfo.SetValue(item, null, null);
                        }
                    }
                    else if (propertyMapping.PropertyType == Dto.AquaElementPropertyType.SprintId) //map id to sprint object
                    {
                        int? foundId = (int?)singleResult[propertyMapping.Index];
                        if (foundId != null)
                        {
                            SprintLazyLoadProxy sprint = new SprintLazyLoadProxy();
                            sprint.Id = (int)foundId;
                            propertyMapping.PropertyInfo.SetValue(item, sprint, null);
                        }
                        else
                        {
                            propertyMapping.PropertyInfo.SetValue(item, null, null);
                        }
                    }
                    else
                    {
                        propertyMapping.PropertyInfo.SetValue(item, singleResult[propertyMapping.Index], null);
                    }
                }

                projectFolderContent.Add(item);
            }

            return projectFolderContent;
        }

        /// <summary>
        /// Reflects over the public properties of _type to build the select prefix and mapping for
        /// base columns. Properties without PropertyAttribute are left out, as are custom fields
        /// and TextPlain, Multiselect, Parameters and Normparameters properties. Example: A (int),
        /// B (User), C (TextPlain) give "select aquaObject.A,aquaObject.B.Id" with indices 0 and 1.
        /// </summary>
        internal static void GetQueryForObjectType(Type _type, out string objectQuery, out List<BaseObjectPropertyMapping> objectPropertyMapping)
        {
            StringBuilder queryBuilder = new StringBuilder("select ");
            bool firstCol = true;
            objectPropertyMapping = new List<BaseObjectPropertyMapping>();

            // GetProperties returns properties in no guaranteed order, but the prefix and the
            // mapping are built in the same pass, so positions and indices always agree.
            PropertyInfo[] defectProperties = _type.GetProperties();
            foreach (PropertyInfo propInfo in defectProperties)
            {
                if (propInfo == null)
                {
                    continue;
                }

                foreach (Attribute attr in Attribute.GetCustomAttributes(propInfo))
                {
                    if (attr is aqua.Dto.Customization.PropertyAttribute)
                    {
                        aqua.Dto.Customization.PropertyAttribute customAttr = (aqua.Dto.Customization.PropertyAttribute)attr;
                        if (customAttr.PropertyType == Dto.AquaElementPropertyType.TextPlain) //we need to do this manually to prevent tons of unnessary text columns during list fetches
                        {
                            continue;
                        }
                        if (customAttr.PropertyType == Dto.AquaElementPropertyType.Multiselect || //we need to do this manually to prevent tons selected options fetches
                            customAttr.PropertyType == Dto.AquaElementPropertyType.Parameters ||
                            customAttr.PropertyType == Dto.AquaElementPropertyType.Normparameters)
                        {
                            continue;
                        }
                        if (!customAttr.IsCustomField)
                        {
                            // Index is the mapping count before this property is added, which is
                            // exactly the position its column is about to take in the select list.
                            BaseObjectPropertyMapping dressedMapping = new BaseObjectPropertyMapping(propInfo, customAttr.PropertyType, objectPropertyMapping.Count);
                            // firstCol puts a comma before every column except the first; if no
                            // property qualifies, the prefix stays "select " with no columns.
                            if (firstCol)
                            {
                                firstCol = false;
                            }
                            else
                            {
                                queryBuilder.Append(",");
                            }

                            // Reference properties select only the referenced Id, matching the
                            // proxy conversion in GetProjectFolderContentInternal.
                            if (customAttr.PropertyType == Dto.AquaElementPropertyType.User || customAttr.PropertyType == Dto.AquaElementPropertyType.RequirementId || customAttr.PropertyType == Dto.AquaElementPropertyType.SprintId)
                            {
                                queryBuilder.Append("aquaObject.");
                                queryBuilder.Append(propInfo.Name);
                                queryBuilder.Append(".Id");
                            }
                            else
                            {
                                queryBuilder.Append("aquaObject.");
                                queryBuilder.Append(propInfo.Name);
                            }
                            objectPropertyMapping.Add(dressedMapping);
                        }
                    }
                }
            }

            objectQuery = queryBuilder.ToString();
        }

        /// <summary>
        /// Returns id, type, project, folder, version and operation numbers for all non-recycled
        /// objects of one ObjectType in a folder (and its subfolders when _recursive is set). It
        /// reads the aquaThinBaseObject entity rather than full objects, and archived objects are
        /// not filtered out.
        /// </summary>
        public static List<EssentialBaseObjectInformation> GetEssentialBaseObjectInformationForProjectFolder(ObjectType _objectType, int _projectId, int _projectFolderId, bool _recursive)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            StringBuilder queryBuilder = new StringBuilder();

            BaseObjectsInProjectFolderQuery baseObjectInProjectFolderQuery = new BaseObjectsInProjectFolderQuery(BaseObjectDataFetchManagerAccessor.PrepareDataFetchProjectInfo(_projectId, _projectFolderId, _recursive), "aquaObject");

            // "select new" makes NHibernate call the EssentialBaseObjectInformation constructor
            // with these seven values in this order, so its parameters must match them.
            queryBuilder.Append(" select new EssentialBaseObjectInformation(aquaObject.Id, aquaObject.ObjectType, aquaObject.ProjectId, aquaObject.ProjectFolderId, aquaObject.Version, aquaObject.OperationNumber, aquaObject.SubOperationNumber) ");
            queryBuilder.Append(" from aquaThinBaseObject aquaObject ");
            queryBuilder.Append(" where aquaObject.InRecycleBin=:recycled ");
            queryBuilder.Append(" and aquaObject.ObjectType=:objectType ");
            queryBuilder.AppendFormat(" and ({0})", baseObjectInProjectFolderQuery.GetWhereClause());

            IQuery query = session.CreateQuery(queryBuilder.ToString());
            query.SetBoolean("recycled", false);
            query.SetEnum("objectType", _objectType);

            baseObjectInProjectFolderQuery.SetParameters(query);

            return new List<EssentialBaseObjectInformation>(query.List<EssentialBaseObjectInformation>());
        }

        /// <summary>
        /// Looks up essential information for the given ids, skipping recycled objects; ids that
        /// are not found simply produce no entry. Reassigning _ids below only changes the local
        /// variable, so the caller's list is not modified. An empty list runs no query and returns
        /// an empty list.
        /// </summary>
        static public List<EssentialBaseObjectInformation> GetEssentialBaseObjectInformation(List<int> _ids)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            StringBuilder queryBuilder = new StringBuilder();

            queryBuilder.Append(" select new EssentialBaseObjectInformation(aquaObject.Id, aquaObject.ObjectType, aquaObject.ProjectId, aquaObject.ProjectFolderId, aquaObject.Version, aquaObject.OperationNumber, aquaObject.SubOperationNumber) ");
            queryBuilder.Append(" from aquaThinBaseObject aquaObject"); 
            queryBuilder.Append(" where aquaObject.InRecycleBin = :inRecycleBin ");
            queryBuilder.Append(" and aquaObject.Id in (:ids)");
            
            List<EssentialBaseObjectInformation> resultGlobal = new List<EssentialBaseObjectInformation>();
            int maxInClause = SafeInClauseWrapper.DefaultMaxElementCountInClause;
            while (_ids.Count > 0)
            {
                int[] curPart = _ids.Take(maxInClause).ToArray();
                _ids = new List<int>(_ids.Skip(maxInClause));

                // A new IQuery is created for each chunk, and SetParameterList binds that chunk's
                // array; the HQL text is the same every time.
                IQuery query = session.CreateQuery(queryBuilder.ToString());
                query.SetParameterList("ids", curPart);
                query.SetParameter<bool>(name: "inRecycleBin", val: false);
           
                resultGlobal.AddRange(query.List<EssentialBaseObjectInformation>());
            }

            return resultGlobal;
        }
        /// <summary>
        /// Fetches base data for known ids in one folder in IN-clause-sized chunks, without text
        /// and without the lookup used by the multi-project path. Ids that are outside the folder,
        /// recycled, or archived (unless _includeArchived) are simply absent from the result, and
        /// nothing reports them.
        /// </summary>
        public static List<aquaBaseObject> GetProjectFolderContentBaseDataByIdsLoopingNoConsistencyCheck(ObjectType _objectType, IList<int> _objectIdsToFetch, IList<CustomField> _customFields, int _projectId, int _folderId, bool _recursive, bool _includeArchived)
        {
            List<aquaBaseObject> projectFolderBaseObject = new List<aquaBaseObject>(); 
            int[] idArray = _objectIdsToFetch.ToArray();
            
            int maxInClause = SafeInClauseWrapper.DefaultMaxElementCountInClause;
            while (idArray.Length != 0)
            {
                int[] curPart = idArray.Take(maxInClause).ToArray();
                idArray = idArray.Skip(maxInClause).ToArray();

                
                DevExpress.Data.Filtering.CriteriaOperator filterIds = new DevExpress.Data.Filtering.InOperator("Id", curPart);
                // Unlike the multi-project path, no extra filter is combined with the ids, and the
                // given folder and _recursive flag limit the results.
                List<aquaBaseObject> result = GetProjectFolderContentBaseData(_objectType, _customFields, _projectId, _folderId, _recursive, _includeArchived, new FilterCriteria(filterIds), false);

                projectFolderBaseObject.AddRange(result);
            }

            return projectFolderBaseObject;
        }
    }
}
