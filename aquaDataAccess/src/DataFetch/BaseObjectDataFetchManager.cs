/*
 * Builds and runs NHibernate HQL queries that return project base objects of one object type
 * across several projects, either as populated DTOs, as a total count, or as a tree of group
 * counts. The constructor does all setup up front: it loads each project's template and reference
 * field set, checks the filter against each template, and assembles the select clause and the
 * column-to-property mappings. GetItems, GetCount and GetGroupInfo each rebuild the shared where
 * clause and its parameter lists, then bind those parameters to the query they create. Grouped
 * results are turned into captions, sorted level by level, and given a filter string per group.
 */
using aqua.DataFetch;
using aqua.DataAccess.Util;
using aqua.Dto;
using aqua.Fields;
using aqua.Utils;
using aqua.Variables;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using System.Globalization;
using aqua.Utils.Touples;
using System.Collections.ObjectModel;
using NHibernate.Transform;
using System.Text;
using aqua.DataAccess.Caching;
using aqua.Dto.Customization;
using System.Reflection;
using log4net;
using aqua.Glossary;
using Newtonsoft.Json;
using aqua.Exceptions;
using aqua.DataAccess.Filtering;
using DevExpress.Data.Filtering;
using aqua.DataAccess.Filtering.FilterTranslators;
using aqua.DI;
using aqua.Services.Lookup;
using System.Diagnostics;
using aqua.Fields.Filter;
using Microsoft.Extensions.DependencyInjection;

namespace aqua.DataAccess.DataFetch
{
	public partial class BaseObjectDataFetchManager
	{
		/// <summary>
		/// Fields marked JsonProperty are included when Json.NET serializes this manager;
		/// _CultureInfo, _ObjectTypeAsType and the logger are not.
		/// </summary>
		[JsonProperty]
		private ObjectType _ObjectType;
		
		private CultureInfo _CultureInfo;
		/// <summary>
		/// CLR type resolved from _ObjectType; its Name is used as the HQL entity name in every
		/// from clause, and PrepareResults creates one instance of it per result row.
		/// </summary>
		private Type _ObjectTypeAsType;
		
		[JsonProperty]
		private int _UserId;
		
		[JsonProperty]
		private IList<IDataFetchProjectInfo> _Projects;

		[JsonProperty]
		private String _Filter;

		[JsonProperty]
		private IList<DataFetchSortInfo> _Sort;

		[JsonProperty]
		private int? _FirstResult;

		[JsonProperty]
		private int? _MaxResults;
		
		/// <summary>
		/// The constructor never assigns this, so it stays false unless set through JSON
		/// deserialization; GenerateWhereClause binds it to the recycled parameter.
		/// </summary>
		[JsonProperty]
		private bool _IncludeRecycled;

		[JsonProperty]
		private bool _IncludeArchived;

		/// <summary>
		/// Keyed by project id; GenerateOuterJoins, GetGroupInfo and ComputeFilterStrings use it to
		/// resolve sort and group titles to fields of that project.
		/// </summary>
		[JsonProperty]
		private IDictionary<int, ReferenceFieldSet> _RFSByProjectId;

		[JsonProperty]
		private IDictionary<int, ProjectTemplate> _TemplateByProjectId;

		[JsonProperty]
		private string _RegularFieldsSelectClause;

		[JsonProperty]
		private string _CustomFieldsSelectClause;

		/// <summary>
		/// Each mapping's Index is the position of its column in a result row: regular fields come
		/// first, then custom fields in the order they were appended to _CustomFieldsSelectClause.
		/// </summary>
		[JsonProperty]
		private IList<BaseObjectPropertyMapping> _RegularFieldsProperyMapping;

		[JsonProperty]
		private IList<BaseObjectPropertyMapping> _CustomFieldsProperyMapping;

		/// <summary>
		/// Replaced with a new list on every GenerateWhereClause call; each query method then binds
		/// these criteria's parameters to the query it just created.
		/// </summary>
		[JsonProperty]
		private IList<FilterCriteria> _FilterCriteriaList;

		/// <summary>
		/// Named parameter values collected while building the where clause, e.g. recycled,
		/// archived and the project folder parameters.
		/// </summary>
		[JsonProperty]
		private IList<Pair<string, object>> _AdditionalFilterParameterValues;

		private static ILog _Log = LogManager.GetLogger(typeof(BaseObjectDataFetchManager));

		public BaseObjectDataFetchManager(int _userId, CultureInfo _cultureInfo, ObjectType _objectType, IList<IDataFetchProjectInfo> _projects, bool _includeArchived, String _filter = null, IList<DataFetchSortInfo> _sort = null, int? _firstResult = null, int? _maxResults = null)
		{
			this._ObjectType = _objectType;
			this._CultureInfo = _cultureInfo;
			this._ObjectTypeAsType = ObjectTypeHelper.GetTypeForObjectType(_ObjectType);
			this._UserId = _userId;
			this._Projects = _projects;
			this._IncludeArchived = _includeArchived;
			this._Filter = _filter;
			
			// Copied so that appending the Id sort below never changes the caller's list.
			this._Sort = _sort == null ? new List<DataFetchSortInfo>() : new List<DataFetchSortInfo>(_sort);
			this._FirstResult = _firstResult;
			this._MaxResults = _maxResults;
			
			// Id is always appended as the last sort key so rows with equal sort values still come
			// back in a stable order; it takes the direction of the last given sort, or ascending
			// when none was given.
			this._Sort.Add(new DataFetchSortInfo()
			{
				Ascending = this._Sort.Count == 0 || this._Sort.Last().Ascending,
				PropertyTitle = GlobalValues.IdFieldName
			});

			this._RFSByProjectId = new Dictionary<int, ReferenceFieldSet>();
			this._TemplateByProjectId = new Dictionary<int, ProjectTemplate>();
			foreach (IDataFetchProjectInfo _project in _projects)
			{
				var fullTemplate = ProjectCache.Instance.GetCompleteProjectTemplateByProject(_project.ProjectId);
				var rfs = new ReferenceFieldSet(fullTemplate);

				this._TemplateByProjectId.Add(_project.ProjectId, fullTemplate);
				this._RFSByProjectId.Add(_project.ProjectId, rfs);

				// The filter is parsed once per project and checked against that project's
				// compacted fields, so a filter naming a field missing from any one project fails
				// the whole construction with InvalidFilterException.
				CriteriaOperator filterCO = CriteriaOperator.Parse(this._Filter);
				if (filterCO != null && CriteriaVerificationHelper.IsCriteriaValidForProjectTemplate(filterCO, rfs.GetCompactedFieldsForObjectType(this._ObjectType)) == false)
				{
					throw new InvalidFilterException(String.Format("Invalid filter provided for {0}s in project {1}. See DF027108 for more information.", this._ObjectType.ToString(), _project.ProjectId), filterCO.ToString());
				}
			}

			string selClause; List<BaseObjectPropertyMapping> propMapping;
			// Supplies the select clause for the regular properties of the type together with
			// their mappings.
			ProjectBaseObjectsDataManager.GetQueryForObjectType(_ObjectTypeAsType, out selClause, out propMapping);
			_RegularFieldsSelectClause = selClause;
			_RegularFieldsProperyMapping = propMapping;
			
			//assemble custom fields
			_CustomFieldsProperyMapping = new List<BaseObjectPropertyMapping>();
			StringBuilder customFieldsStrBuilder = new StringBuilder();
			foreach(int projectId in _RFSByProjectId.Keys){
				var projectFullTemplate = _TemplateByProjectId[projectId];
				// Column numbering for this project's custom fields continues after all regular
				// columns and any custom columns already added for earlier projects.
				int boPropertyIndex = _RegularFieldsProperyMapping.Count + _CustomFieldsProperyMapping.Count;
				foreach (var cf in projectFullTemplate.GetBaseObjectTemplateByType(_ObjectType).CustomFields)
				{
					PropertyInfo propInfo = _ObjectTypeAsType.GetProperty(cf.CustomProperty);
					// A custom property that is already selected as a regular field is skipped so
					// the same property does not get a second column.
					BaseObjectPropertyMapping regMapping = _RegularFieldsProperyMapping.FirstOrDefault(mapping => mapping.PropertyInfo.Name == propInfo.Name);
					if (regMapping == null)
					{
						Attribute[] customAttributes = Attribute.GetCustomAttributes(propInfo);
						foreach (Attribute at in customAttributes)
						{
							if (at is aqua.Dto.Customization.PropertyAttribute)
							{
								var cpa = (aqua.Dto.Customization.PropertyAttribute)at;
								// Collection properties and attributes not flagged as custom
								// fields get no column.
								if (cpa.PropertyType != AquaElementPropertyType.Collection && cpa.IsCustomField)
								{
									BaseObjectPropertyMapping mapping = new BaseObjectPropertyMapping(propInfo, cpa.PropertyType, boPropertyIndex++);
									_CustomFieldsProperyMapping.Add(mapping);
									// Each custom column is appended with a leading comma because
									// it follows the regular select clause directly in GetItems.
									customFieldsStrBuilder.Append(", aquaObject.");
									customFieldsStrBuilder.Append(propInfo.Name);
									// User properties select only the user's Id; PrepareResults
									// wraps that id in a UserLazyLoadProxy.
									if (cpa.PropertyType == AquaElementPropertyType.User)
									{
										customFieldsStrBuilder.Append(".Id");
									}
								}
							}
						}
					}
				}
			}
			// Stays empty when no custom column was added, so GetItems then selects only the
			// regular fields.
			_CustomFieldsSelectClause = customFieldsStrBuilder.ToString();
		}

		/// <summary>
		/// Returns the requested page of objects: builds select, joins, where and order by clauses
		/// into one HQL string, binds parameters, runs it, and maps each row onto a new DTO.
		/// </summary>
		public IList<aquaBaseObject> GetItems(ISession _session)
		{
			// Joins are needed only for sorting: the order by clause can refer to the generated
			// aliases of dictionary, user and sprint fields.
			IDictionary<string, OuterJoinInfo> outerJoinMap = GenerateOuterJoins();

			StringBuilder query = new StringBuilder();
			query.AppendFormat(" {0} {1} ", _RegularFieldsSelectClause, _CustomFieldsSelectClause);
			query.AppendFormat(" from {0} aquaObject ", _ObjectTypeAsType.Name);
			foreach (string propertyKey in outerJoinMap.Keys)
			{
				OuterJoinInfo ojInfo = outerJoinMap[propertyKey];
				query.AppendFormat(" left join aquaObject.{0} as {1} ", ojInfo.BOPropertyName, ojInfo.GeneratedName);
			}
			// GenerateWhereClause refills _FilterCriteriaList and
			// _AdditionalFilterParameterValues, so it has to run before the parameter binding
			// below.
			var whereClause = GenerateWhereClause();
			query.AppendFormat(" where {0} ", whereClause);
			// Receives the join map so it can sort on the joined aliases; an empty result leaves
			// the query without an order by clause.
			String orderByClause = GenerateOrderByClause(outerJoinMap);
			if (!String.IsNullOrEmpty(orderByClause))
			{
				query.AppendFormat(" order by {0} ", orderByClause);
			}

			IQuery sQuery = _session.CreateQuery(query.ToString());
			if (_FilterCriteriaList != null)
			{
				foreach (FilterCriteria filterCriteria in _FilterCriteriaList)
				{
					filterCriteria.SetParameters(sQuery);
				}
			}
			if (_AdditionalFilterParameterValues != null)
			{
				foreach (Pair<string, object> parameterValue in _AdditionalFilterParameterValues)
				{
					SetParameterValue(sQuery, parameterValue);
				}
			}
			// Paging is applied only when the values were given; without them all matching rows
			// are returned.
			if (this._FirstResult.HasValue)
			{
				sQuery.SetFirstResult(this._FirstResult.Value);
			}
			if (this._MaxResults.HasValue)
			{
				sQuery.SetMaxResults(this._MaxResults.Value);
			}
			
			// Only the time spent in List() is measured and logged at debug level to the
			// QueryPerformance logger.
			Stopwatch sw = Stopwatch.StartNew();
			var result = sQuery.List();
			log4net.ILog logger = log4net.LogManager.GetLogger("QueryPerformance");
			logger.DebugFormat("GetItems took {0} ms. Query: {1}", sw.ElapsedMilliseconds, sQuery.ToString());

			// Rows are object arrays whose positions match the Index of the regular and custom
			// mappings.
			IList<aquaBaseObject> preparedResult = PrepareResults(result);

			// Only requirements get their linked dependencies filled in afterwards, using the same
			// session.
			if(_ObjectType == ObjectType.Requirement)
			{
				var cfm = DI.ServiceLocator.ServiceProvider.GetService<IComputedFieldsManager>();
				cfm.FillRequirementLinkedDependencies(_session, preparedResult);
			}

			return preparedResult;
		}

		/// <summary>
		/// Counts all objects that match the same where clause as GetItems; no joins are added
		/// because nothing is sorted, and paging is ignored.
		/// </summary>
		public int GetCount(ISession _session)
		{
			StringBuilder query = new StringBuilder();
			query.AppendFormat(" select count(*) ");
			query.AppendFormat(" from {0} aquaObject ", _ObjectTypeAsType.Name);
			String whereClause = GenerateWhereClause();
			query.AppendFormat(" where {0} ", whereClause);

			IQuery sQuery = _session.CreateQuery(query.ToString());
			if (_FilterCriteriaList != null)
			{
				foreach (FilterCriteria filterCriteria in _FilterCriteriaList)
				{
					filterCriteria.SetParameters(sQuery);
				}
			}
			if (_AdditionalFilterParameterValues != null)
			{
				foreach (Pair<string, object> parameterValue in _AdditionalFilterParameterValues)
				{
					SetParameterValue(sQuery, parameterValue);
				}
			}

			Stopwatch sw = Stopwatch.StartNew();
			IList result = sQuery.List();
			log4net.ILog logger = log4net.LogManager.GetLogger("QueryPerformance");
			logger.DebugFormat("GetCount took {0} ms. Query: {1}", sw.ElapsedMilliseconds, sQuery.ToString());

			// count(*) yields a single value; it is parsed via its string form into an int.
			return int.Parse(result[0].ToString());
		}

		/// <summary>
		/// Counts matching objects grouped by every sort entry marked GroupBy, resolved per
		/// project, and returns them as a nested group tree plus the total.
		/// </summary>
		public DataFetchGroupsResult GetGroupInfo(ISession _session)
		{
			StringBuilder query = new StringBuilder();
			query.AppendFormat(" select count(*) ");
			// The appended Id sort is not marked GroupBy, so it never becomes a group level here.
			var groupedSortInfos = _Sort.Where(dfsi => dfsi.GroupBy).ToList();
			var selectedFields = new List<string>();
			List<ProjectFieldInfo> absFieldsAndProjects = new List<ProjectFieldInfo>();
			// Columns are added per project and then per grouped sort, and absFieldsAndProjects is
			// filled in the same order; PrepareGroupInfoResult depends on that order to read each
			// row. Sort titles a project does not have are skipped for that project.
			foreach (IDataFetchProjectInfo dataFetchProjectInfo in _Projects)
			{
				ReferenceFieldSet rfs = _RFSByProjectId[dataFetchProjectInfo.ProjectId];
				foreach (var sort in groupedSortInfos)
				{
					AbstractField field = rfs.GetFieldForTitle(_ObjectType, sort.PropertyTitle);
					if (field == null)
					{
						continue;
					}
					absFieldsAndProjects.Add(new ProjectFieldInfo(dataFetchProjectInfo.ProjectId, field, sort.Ascending));
					// Sprint and user groups use the id only; the captions are looked up later in
					// ConvertBoValueToString.
					if (field is FieldSprint || field is FieldUser)
					{
						selectedFields.Add(String.Format("aquaObject.{0}.Id", field.BaseObjectFieldMapping.Name));
					}
					else if (field.GetType() == typeof(FieldTimeSpanWithUnit))
					{
						// A time span with unit needs two columns, unit first and amount second,
						// which is the order PrepareGroupInfoResult reads them in.
						BaseObjectTimeSpanWithUnitFieldMapping mapping = (BaseObjectTimeSpanWithUnitFieldMapping)field.BaseObjectFieldMapping;
						selectedFields.Add(String.Format("aquaObject.{0}", mapping.UnitName));
						selectedFields.Add(String.Format("aquaObject.{0}", mapping.TimeSpanName));
					}
					else if (field is FieldDateTime)
					{
						// Dates are reduced to the day so values with different times fall into
						// one group.
						selectedFields.Add(String.Format("dateonly(aquaObject.{0})", field.BaseObjectFieldMapping.Name));
					}
					else
					{
						selectedFields.Add(String.Format("aquaObject.{0}", field.BaseObjectFieldMapping.Name));
					}
				}
			}
			// With no group fields the query is a plain count(*) without group by, which
			// PrepareGroupInfoResult handles as a single unnamed group.
			if (selectedFields.Count > 0)
			{
				query.Append(", ");
				query.Append(String.Join(", ", selectedFields));
			}
			query.AppendFormat(" from {0} aquaObject ", _ObjectTypeAsType.Name);
			String whereClause = GenerateWhereClause();
			query.AppendFormat(" where {0} ", whereClause);
			if (selectedFields.Count > 0)
			{
				query.Append(" group by ");
				query.Append(String.Join(", ", selectedFields));
			}

			IQuery sQuery = _session.CreateQuery(query.ToString());
			if (_FilterCriteriaList != null)
			{
				foreach (FilterCriteria filterCriteria in _FilterCriteriaList)
				{
					filterCriteria.SetParameters(sQuery);
				}
			}
			if (_AdditionalFilterParameterValues != null)
			{
				foreach (Pair<string, object> parameterValue in _AdditionalFilterParameterValues)
				{
					SetParameterValue(sQuery, parameterValue);
				}
			}

			Stopwatch sw = Stopwatch.StartNew();
			var list = sQuery.List();
			log4net.ILog logger = log4net.LogManager.GetLogger("QueryPerformance");
			logger.DebugFormat("GetGroupInfo took {0} ms. Query: {1}", sw.ElapsedMilliseconds, sQuery.ToString());

			// The total is the sum of the top-level group counts; each row's count is added once
			// at every level, so top-level counts already include all rows.
			var result = PrepareGroupInfoResult(absFieldsAndProjects, list);
			return new DataFetchGroupsResult(result, result.Sum(gi => gi.Count));
		}

		//generate an alias for each field that is going to be sorted on
		private IDictionary<string, OuterJoinInfo> GenerateOuterJoins()
		{
			// One entry per base object property name, so a property sorted on in several projects
			// is joined only once.
			Dictionary<string, OuterJoinInfo> outerJoinMap = new Dictionary<string, OuterJoinInfo>();

			if (this._RFSByProjectId == null)
			{
				throw new NullReferenceException("Reference field set cache found to be null.");
			}
			if (this._Projects == null)
			{
				throw new NullReferenceException("Prepared projects found to be null.");
			}
			foreach (IDataFetchProjectInfo dataFetchProjectInfo in this._Projects)
			{
				ReferenceFieldSet rfs = this._RFSByProjectId[dataFetchProjectInfo.ProjectId];
				if (this._Sort != null && this._Sort.Count > 0)
				{
					foreach (DataFetchSortInfo sort in this._Sort)
					{
						if (sort != null)
						{
							AbstractField aField = rfs.GetFieldForTitle(this._ObjectType, sort.PropertyTitle);
							if (aField != null)
							{
								if (aField.BaseObjectFieldMapping == null)
								{
									throw new NullReferenceException("Field's baseObjectFieldMapping found to be null. PropertyTitle: " + sort.PropertyTitle);
								}
								String boPropertyName = aField.BaseObjectFieldMapping.Name;
								if (boPropertyName == null)
								{
									throw new NullReferenceException("Field's baseObjectFieldMapping.Name found to be null. PropertyTitle: " + sort.PropertyTitle);
								}
								if (!outerJoinMap.ContainsKey(boPropertyName))
								{ //an outer join might have been already generated by some other project ...
									OuterJoinInfo newOJInfo = null;
									// Dictionary fields are joined through their query-only field
									// value property under the alias property name plus "_fv".
									if (aField is FieldDictionary)
									{
										String fvsPropertyName = (aField as FieldDictionary).QueryOnlyFieldValueProperty;
										newOJInfo = new OuterJoinInfo()
										{
											OuterObjectName = "FieldValue",
											BOPropertyName = fvsPropertyName,
											GeneratedName = boPropertyName + "_fv"
										};
									}
									else if (aField is FieldUser)
									{
										newOJInfo = new OuterJoinInfo()
										{
											OuterObjectName = "User",
											BOPropertyName = boPropertyName,
											GeneratedName = boPropertyName + "_user"
										};
									}
									else if (aField is FieldSprint)
									{
										newOJInfo = new OuterJoinInfo()
										{
											OuterObjectName = "Sprint",
											BOPropertyName = boPropertyName,
											GeneratedName = boPropertyName + "_sprint"
										};
									}

									// Only dictionary, user and sprint fields get a join; other
									// sort fields are sorted on directly.
									if (newOJInfo != null)
									{
										outerJoinMap.Add(boPropertyName, newOJInfo);
									}
								}
							}
						}
						else
						{
							throw new NullReferenceException("Sort field is null for project id.");
						}
					}
				}
			}

			return outerJoinMap;
		}

		/// <summary>
		/// Builds the where clause shared by all three queries and, as a side effect, replaces the
		/// filter criteria and parameter lists that the callers bind afterwards.
		/// </summary>
		private string GenerateWhereClause()
		{
			_FilterCriteriaList = new List<FilterCriteria>();
			_AdditionalFilterParameterValues = new List<Pair<string, object>>();
			StringBuilder whereClauseSB = new StringBuilder();
			// The recycled parameter is always bound, so recycled and non-recycled objects are
			// never returned together.
			whereClauseSB.AppendFormat(" aquaObject.InRecycleBin=:recycled ");
			_AdditionalFilterParameterValues.Add(new Pair<string, object>("recycled", this._IncludeRecycled));
			// Archived objects are excluded only when not requested; otherwise no archived
			// condition is added.
			if(!_IncludeArchived)
			{
				whereClauseSB.AppendFormat(" AND aquaObject.Archived=:archived ");
				_AdditionalFilterParameterValues.Add(new Pair<string, object>("archived", false));
			}
			// Starting with 1=0 lets every project be appended uniformly as OR (...), and with no
			// projects the group matches nothing. Example with projects 3 and 7: ( 1=0 OR (p3
			// clauses) OR (p7 clauses) ).
			whereClauseSB.AppendFormat(" AND ( 1=0 ");
			foreach (IDataFetchProjectInfo dataFetchProjectInfo in this._Projects)
			{
				// The prefix keeps parameter names of different projects apart, e.g. project 12
				// gives "p12_".
				String paramPrefix = String.Format("p{0}_", dataFetchProjectInfo.ProjectId);

				// The title-based filter is translated separately for each project and user, so
				// the same filter can produce different criteria per project.
				var titleFilterTranslator = new TitleFilterTranslator(this._Filter, dataFetchProjectInfo.ProjectId, this._ObjectType, _UserId);
				var filterCriteria = new FilterCriteria(titleFilterTranslator.Convert());
				_FilterCriteriaList.Add(filterCriteria);

				StringBuilder projClause = new StringBuilder();
				String inclProjFoldersClause = dataFetchProjectInfo.GenerateProjectFolderWhereClauseEntry(_AdditionalFilterParameterValues, "aquaObject", paramPrefix);
				if (!string.IsNullOrWhiteSpace(inclProjFoldersClause))
				{
					projClause.AppendFormat(" {0} ", inclProjFoldersClause);
				}
				String filterCriteriaClause = filterCriteria.GetQuery("aquaObject", _ObjectTypeAsType, paramPrefix, dataFetchProjectInfo.ProjectId);
				if (!string.IsNullOrWhiteSpace(filterCriteriaClause))
				{
					projClause.AppendFormat(" {0} ", filterCriteriaClause);
				}
				whereClauseSB.AppendFormat(" OR ({0}) ", projClause.ToString());
			}

			whereClauseSB.AppendFormat(" ) ");

			// Test cases are limited to rows whose HistoryParentId is null.
			if (_ObjectTypeAsType == typeof(Dto.TestCases.TestCase))
			{
				whereClauseSB.Append(" AND aquaObject.HistoryParentId=null ");
			}

			return whereClauseSB.ToString();
		}

		/// <summary>
		/// Turns each query row into a new instance of the object type by copying each row position
		/// into the property its mapping names.
		/// </summary>
		private IList<aquaBaseObject> PrepareResults(IList _list)
		{
			List<aquaBaseObject> preparedResult = new List<aquaBaseObject>();

			foreach (object[] row in _list)
			{
				aquaBaseObject bo = Activator.CreateInstance(_ObjectTypeAsType) as aquaBaseObject;
				// Marks the plain text description as not initialized on each new object.
				bo.PlainTextDescriptionInitialized = false;

				// The combined list keeps regular mappings before custom mappings, matching the
				// column order built in the constructor.
				var totalPropsMapping = new List<BaseObjectPropertyMapping>();
				totalPropsMapping.AddRange(_RegularFieldsProperyMapping);
				totalPropsMapping.AddRange(_CustomFieldsProperyMapping);

				foreach (BaseObjectPropertyMapping boPropMapping in totalPropsMapping)
				{
					// User, requirement and sprint columns hold only an id; a non-null id becomes
					// a lazy-load proxy with just Id set, and a null id sets the property to null.
					if (boPropMapping.PropertyType == AquaElementPropertyType.User)
					{
						Int32? userId = (Int32?)row[boPropMapping.Index];
						if (userId.HasValue)
						{
							var userObj = new UserLazyLoadProxy();
							userObj.Id = userId.Value;
							boPropMapping.PropertyInfo.SetValue(bo, userObj);
						}
						else
						{
							boPropMapping.PropertyInfo.SetValue(bo, null);
						}
					}
					else if (boPropMapping.PropertyType == AquaElementPropertyType.Requirement)
					{
						Int32? requirementId = (Int32?)row[boPropMapping.Index];
						if (requirementId.HasValue)
						{
							var requirementObj = new Dto.Requirements.RequirementLazyLoadProxy();
							requirementObj.Id = requirementId.Value;
							boPropMapping.PropertyInfo.SetValue(bo, requirementObj);
						}
						else
						{
							boPropMapping.PropertyInfo.SetValue(bo, null);
						}
					}
					else if (boPropMapping.PropertyType == AquaElementPropertyType.Sprint)
					{
						Int32? sprintId = (Int32?)row[boPropMapping.Index];
						if (sprintId.HasValue)
						{
							var sprintObj = new Dto.Agile.SprintLazyLoadProxy();
							sprintObj.Id = sprintId.Value;
							boPropMapping.PropertyInfo.SetValue(bo, sprintObj);
						}
						else
						{
							boPropMapping.PropertyInfo.SetValue(bo, null);
						}
					}
					else
					{
						// All other columns are assigned as returned by the query.
						boPropMapping.PropertyInfo.SetValue(bo, row[boPropMapping.Index]);
					}
				}

				preparedResult.Add(bo);
			}

			return preparedResult;
		}

		/// <summary>
		/// Builds the group tree from the grouped count rows. Each row is a count followed by the
		/// group column values in the order of _projectFieldInfos, and each entry is one tree
		/// level.
		/// </summary>
		private IList<DataFetchGroupInfo> PrepareGroupInfoResult(IList<ProjectFieldInfo> _projectFieldInfos, IList _queryResult)
		{
			IList<DataFetchGroupInfo> result = new List<DataFetchGroupInfo>();
			// Without group fields the query returned just the total count, which becomes one
			// group with a null caption.
			if (_projectFieldInfos.Count == 0) {
				var groupInfo = new DataFetchGroupInfo(null);
				groupInfo.Count = int.Parse(_queryResult[0].ToString());
				result.Add(groupInfo);
				return result; 
			}
			foreach (object[] row in _queryResult.Cast<object[]>())
			{
				IList<DataFetchGroupInfo> currentList = result;
				int currentItemCount = int.Parse(row[0].ToString());
				// The count is skipped; i walks the remaining values and advances twice for time
				// span fields.
				List<object> projectFieldsRawValues = row.Skip(1).ToList();
				int i = 0;
				for (int j = 0; j < _projectFieldInfos.Count; j++)
				{
					int currentProjectId = _projectFieldInfos[j].ProjectId;
					var currentAbsField = _projectFieldInfos[j].AbstractField;

					var value = projectFieldsRawValues[i]; i++;
					if (currentAbsField is FieldTimeSpanWithUnit)
					{
						var timeUnit = (TimeUnit)value;
						var duration = (decimal)projectFieldsRawValues[i]; i++;
						value = new TimeSpanWithUnit(duration, timeUnit).ConvertToLargestPossibleUnit();
					}
					String caption = ConvertBoValueToString(currentProjectId, currentAbsField, value);
					// Groups are matched by caption, so different raw values with the same caption
					// share one group. Example: rows (5, Open, A) and (3, Open, B) give Open with
					// count 8 and subgroups A 5 and B 3.
					DataFetchGroupInfo group = currentList.SingleOrDefault(gi => gi.Caption == caption);
					if (group == null)
					{
						group = new DataFetchGroupInfo(caption);
						currentList.Add(group);
					}
					// Every raw value that lands in a group is kept; ordering and filter strings
					// are computed from these values, not from the caption.
					if (!group.Values.ContainsKey(this._ObjectType))
					{
						group.Values[this._ObjectType] = new List<object>();
					}
					group.Values[this._ObjectType].Add(value);
					group.Count += currentItemCount;

					currentList = group.SubGroups;
				}
			}

			// Groups are sorted recursively from the top level before the filter strings are
			// computed.
			result = OrderByValue(result, _projectFieldInfos, 0);
			ComputeFilterStrings(result, _projectFieldInfos);

			return result;
		}

		/// <summary>
		/// Sorts one level of groups by the field for that level after first sorting all their
		/// subgroups, and returns new lists.
		/// </summary>
		private IList<DataFetchGroupInfo> OrderByValue(IList<DataFetchGroupInfo> _groups, IList<ProjectFieldInfo> _abstractFields, int _level)
		{
			// Past the last group field there must be no groups left, otherwise the tree and field
			// list disagree and an exception is thrown.
			if (_level >= _abstractFields.Count)
			{
				if (_groups.Count > 0)
				{
					throw new Exception("Mismatch between groups.Count and _abstractFields!");
				}
				return new List<DataFetchGroupInfo>();
			}

			foreach (DataFetchGroupInfo group in _groups)
			{
				group.SubGroups = OrderByValue(group.SubGroups, _abstractFields, _level + 1); //reorder sub groups;
			}

			IList<DataFetchGroupInfo> ordered;
			ProjectFieldInfo projFieldInfo = _abstractFields[_level];

			if (projFieldInfo.AbstractField is FieldDictionary)
			{
				FieldDictionary fd = (FieldDictionary)projFieldInfo.AbstractField;
				FieldValueSet fvs = this._TemplateByProjectId[projFieldInfo.ProjectId].GetFieldValueSetByFVSUniqueId(fd.FieldSetUniqueId);
				// Dictionary groups are sorted by the smallest template position among their field
				// value ids; an id not found in the value set counts as -1 and sorts first.
				ordered = _groups.OrderBy(gi => gi.Values.Min(pair => pair.Value.Cast<int>().Min(fvId =>
				{
					FieldValue fv = fvs.GetValueByIdIncludeDeleted(fvId);
					if (fv == null)
					{
						return -1;
					}
					return fv.Position;
				}
				))).ToList();
			} 
			else if (projFieldInfo.AbstractField is FieldStaticDictionary)
			{
				// Static dictionary groups are sorted by the smallest integer value of their enum
				// values.
				ordered = _groups.OrderBy(gi => gi.Values.Min(pair => pair.Value.Min(enumValue => (int)enumValue))).ToList();
			}
			else if (projFieldInfo.AbstractField is FieldTimeSpanWithUnit)
			{
				// Time spans are compared in seconds, so 1 hour sorts after 50 minutes whatever
				// units were stored.
				ordered = _groups.OrderBy(gi => gi.Values.Min(pair => pair.Value.Min(timeSpanWithUnit => ((TimeSpanWithUnit)timeSpanWithUnit).GetDurationInSeconds()))).ToList();
			}
			else if (projFieldInfo.AbstractField is FieldDateTime)
			{
				ordered = _groups.OrderBy(gi => gi.Values.Min(pair => pair.Value.Min(dt => dt))).ToList();
			}
			else if (projFieldInfo.AbstractField.NaturalSorting)
			{
				var naturalSortCaption = new NaturalSortComparer<String>();
				ordered = _groups.OrderBy(gi => gi.Caption, naturalSortCaption).ToList();
			}
			else
			{
				ordered = _groups.OrderBy(gi => gi.Caption).ToList();
			}
			// Descending order reverses the ascending result, so ties come out in reversed order
			// too.
			if(!projFieldInfo.Ascending) {
				ordered = ordered.Reverse().ToList();
			}

			return ordered;
		}

		/// <summary>
		/// Walks the tree level by level and gives every group a filter string matching the values
		/// of its own level only.
		/// </summary>
		private void ComputeFilterStrings(IList<DataFetchGroupInfo> _groups, IList<ProjectFieldInfo> _abstractFields)
		{
			var colService = ServiceLocator.ServiceProvider.GetRequiredService<ILookupService>();
			IList<DataFetchGroupInfo> currentList = _groups;
			foreach (ProjectFieldInfo projFieldInfo in _abstractFields)
			{
				// One filter per level, built from that level's project field set and field.
				AbstractFieldFilter fieldFilter = AbstractFieldFilter.CreateByAbstractField(_RFSByProjectId[projFieldInfo.ProjectId], projFieldInfo.AbstractField.PropertyName, this._ObjectType, colService);
				List<DataFetchGroupInfo> newCurrentList = new List<DataFetchGroupInfo>();
				foreach (DataFetchGroupInfo group in currentList)
				{
					var boValues = group.Values[this._ObjectType];
					var opSet = boValues.Select(v => fieldFilter.ConvertToMatchingCriteriaOperator(v)).Distinct(); //we distinct because eg dates (without time) can contain more times which would lead to appearing more than once
					// The group's distinct criteria are combined with OR and stored as a string.
					group.Filter = CriteriaOperator.Or(opSet).ToString();
					newCurrentList.AddRange(group.SubGroups);
				}
				currentList = newCurrentList;
			}
		}

		/// <summary>
		/// Turns one raw group value into the caption shown for the group, according to the field
		/// type.
		/// </summary>
		private string ConvertBoValueToString(int _projectId, AbstractField _abstractField, object _value)
		{
			if (_abstractField is FieldId)
			{
				return aquaThinBaseObject.FormatId((int)_value, this._ObjectType);
			}
			else if (_abstractField is FieldUser)
			{
				// A null id or a user that is not found gives an empty caption.
				int? userId = (int?)_value;
				aqua.Dto.User user = userId.HasValue ? UserDataManager.GetUserInfo(userId.Value, false) : null;
				if (user == null)
				{
					return "";
				}
				return user.FullName;
			}
			else if (_abstractField is FieldDictionary)
			{
				int fvId = (int)_value;
				// Id 0 is treated as no value and gives an empty caption, as does an id not found
				// in the project template.
				FieldValue fv = fvId != 0 ? this._TemplateByProjectId[_projectId].GetFieldValue(fvId) : null;
				return (fv != null) ? (fv.Name ?? "") : "";
			}
			else if (_abstractField is FieldStaticDictionary)
			{
				return TypeStringHelper.GetNameByEnum(_value, _CultureInfo);
			}
			else if (_abstractField is FieldDateTime)
			{
				DateTime? val = (DateTime?)_value;
				if (!val.HasValue)
				{
					return "";
				}
				// Dates use the short date pattern of the manager's culture.
				return val.Value.ToString("d", this._CultureInfo);
			}
			else if (_abstractField is FieldDictionaryMultiChoice)
			{
				String valueStr = (String)_value;
				ProjectTemplate projectTemplate = this._TemplateByProjectId[_projectId];
				// The stored string is parsed into field value ids; unknown ids or values without
				// a name become empty entries, and names are joined with "; ".
				List<String> fvValues = MultiValuesHelper.ParseMultiValues(valueStr).Select(id => projectTemplate.GetFieldValue(id)).Select(fv => (fv != null) ? fv.Name : "").Select(fvName => (fvName == null) ? "" : fvName).ToList();
				return String.Join("; ", fvValues);
			}
			else if (_abstractField is FieldUserMultiChoice)
			{
				// Users that are not found are dropped, and the remaining full names are sorted
				// before joining.
				List<String> fvValues = MultiValuesHelper.ParseMultiValues((String)_value).Select(id => UserDataManager.GetUserInfo(id, false)).Where(u => u != null).Select(u => u.FullName).OrderBy(fn => fn).ToList();
				return String.Join("; ", fvValues);
			}
			else if (_abstractField is FieldFlag)
			{
				bool flagValue = (bool)_value;
				// Flags get the localized Yes or No text from the resources for the manager's
				// culture.
				return UtilStrings.ResourceManager.GetString(flagValue ? "CriteriaDisplayText_Yes" : "CriteriaDisplayText_No", this._CultureInfo);
			}
			else if (_abstractField is FieldSprint)
			{
				int? ssId = (int?)_value;
				Dto.Agile.Sprint sprint = ssId.HasValue ? AgileDataManager.GetSprintById(ssId.Value) : null;
				if (sprint == null)
				{
					return "";
				}
				return sprint.Name;
			}
			else if (_abstractField is FieldTimeSpanWithUnit)
			{
				// The value was already converted to a TimeSpanWithUnit in PrepareGroupInfoResult.
				return TimeSpanWithUnit.GetStringRepresentation((TimeSpanWithUnit)_value, _CultureInfo);
			}
			else if(_abstractField is FieldDecimal)
			{
				return Convert.ToDecimal(_value).ToString(_CultureInfo);
			}
			else
			{
				// Null becomes an empty caption; any other non-string value is logged as a warning
				// and then shown through ToString.
				_value = _value ?? "";
				if (!(_value is string))
				{
					_Log.WarnFormat("Found non string value after casting. boProperty={0}, fieldtype={1}, value={2}", _abstractField.BaseObjectFieldMapping.Name, _abstractField.GetType().Name, _value.ToString());
				}
				return _value.ToString();
			}
		}
	}
}
