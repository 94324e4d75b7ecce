/*
 * Turns a chart specification into counted data: it checks that the grouping properties are
 * groupable and translates the user filter. It then adds a not-in-recycle-bin condition and builds
 * an HQL query that counts objects per value of one or two grouping expressions, then optionally
 * runs a post-processor for multi-choice fields. ChartDefinition callers go through
 * PrepareChartDataSpecification first, which can take the filter from a user view. The other
 * methods read and change dashboard definitions, gallery charts and favorites through the session
 * returned by NHibernateHelper.GetCurrentSession. None of them flush or commit, so changes reach
 * the database only when that session does.
 */
using System;
using System.Collections.Generic;
using System.Text;
using aqua.Dto.Dashboard;
using NHibernate;
using log4net;
using aqua.Dto;
using DevExpress.Data.Filtering;
using NHibernate.Criterion;
using aqua.DataAccess.DataFetch;
using aqua.DataAccess.Caching;
using aqua.Fields;
using aqua.Utils;
using aqua.DataAccess.Filtering;
using aqua.Dto.Dashboard.PostProcessor;
using aqua.DataAccess.Filtering.FilterTranslators;
using aqua.Dto.UserView;
namespace aqua.DataAccess
{


	/// <summary>
	/// Stateless static helpers; every method assumes the caller already has a current NHibernate
	/// session.
	/// </summary>
	public class DashboardDataManager
	{
		private static ILog _Log = LogManager.GetLogger(typeof(DashboardDataManager));

		/// <summary>
		/// Bad specifications and invalid filters yield EmptyChartData carrying a reason rather
		/// than an exception; only a Dimensions value other than 1 or 2 throws, and that happens
		/// after the template and post-processor have already been built.
		/// </summary>
		public static ChartData GetChartData(ChartDataSpecification _specification, int _userId, IDataFetchProjectInfo _dataFetchProjectInfo, bool _includeArchived)
		{
			if (!CheckChartDataSpecificationIsCorrect(_specification))
			{
				_Log.Error("Trying to retrieve invalid data for chart");
				return new EmptyChartData(EmptyChartDataReason.InvalidChartDefinition);
			}

			// The project template is needed only to resolve the grouping properties to fields, so
			// the post-processor factories can tell multi-choice and string-list fields apart.
			ReferenceFieldSet projectTemplate = new ReferenceFieldSet(ProjectCache.Instance.GetCompleteProjectTemplateByProject(_dataFetchProjectInfo.ProjectId));

			IOneDimensionalChartDataPostProcessor oneDimensionalChartDataPostProcessor = null;
			ITwoDimensionalChartDataPostProcessor twoDimensionalChartDataPostProcessor = null;

			// A null property yields a null field, which the factories treat as not multi-choice
			// through their null-conditional checks.
			AbstractField groupByField =
				_specification.GroupByProperty != null ?
				projectTemplate.GetFieldByBaseObjectPropertyName(_specification.GroupByProperty, _specification.ObjectType) :
				null;

			AbstractField xAxisField =
				_specification.XAxisProperty != null ?
				projectTemplate.GetFieldByBaseObjectPropertyName(_specification.XAxisProperty, _specification.ObjectType) :
				null;

			if (_specification.Dimensions == 1)
			{
				oneDimensionalChartDataPostProcessor = GetOneDimensionalChartDataPostProcessor(_specification, groupByField);
			}
			else
			{
				twoDimensionalChartDataPostProcessor = GetTwoDimensionalChartDataPostProcessor(_specification, groupByField, xAxisField);
			}

			// The alias must match the "aquaObject" alias used in the FROM clause, the archived
			// condition and every group-by expression built later.
			BaseObjectsInProjectFolderQuery projectFolderQuery = new BaseObjectsInProjectFolderQuery(_dataFetchProjectInfo, "aquaObject");

			TitleFilterTranslator titleFilterTranslator = new TitleFilterTranslator(_specification.FilterExpression, _dataFetchProjectInfo.ProjectId, _specification.ObjectType, _userId);
			// The filter is validated before any query text is built, so an invalid filter never
			// reaches the database.
			if (!titleFilterTranslator.IsFilterValid())
			{
				return new EmptyChartData(EmptyChartDataReason.InvalidFilter);
			}
			// The user's filter is ANDed with InRecycleBin = false, so recycled objects are
			// excluded whatever the filter says.
			CriteriaOperator userFilters = AddRecycledElementsQuery(titleFilterTranslator.Convert());
			FilterCriteria filters = new FilterCriteria(userFilters);

			if (_specification.Dimensions == 1)
			{
				return GetOneDimensionalChartData(_specification, _dataFetchProjectInfo, _includeArchived, oneDimensionalChartDataPostProcessor, projectFolderQuery, filters);
			}
			else if (_specification.Dimensions == 2)
			{
				return GetTwoDimensionalChartData(_specification, _dataFetchProjectInfo, _includeArchived, twoDimensionalChartDataPostProcessor, projectFolderQuery, filters);
			}
			else
			{
				throw new ArgumentException("Invalid dimensions: " + _specification.Dimensions);
			}
		}

		public static ChartData GetChartData(ChartDefinition _definition, int _userId, IDataFetchProjectInfo _dataFetchProjectInfo, bool includeArchived)
		{
			return GetChartData(PrepareChartDataSpecification(_definition), _userId, _dataFetchProjectInfo, includeArchived);
		}

		/// <summary>
		/// Example with a DateTime x-axis "Created" on scale "Week" and a plain group-by
		/// "Priority": SELECT new TwoDimensionalDataElement(week(aquaObject.Created),
		/// aquaObject.Priority, count(*)) … GROUP BY week(aquaObject.Created), aquaObject.Priority;
		/// the same two expressions are reused so select and group-by stay identical.
		/// </summary>
		private static ChartData GetTwoDimensionalChartData(ChartDataSpecification specification, IDataFetchProjectInfo dataFetchProjectInfo, bool includeArchived, ITwoDimensionalChartDataPostProcessor twoDimensionalChartDataPostProcessor, BaseObjectsInProjectFolderQuery projectFolderCriteria, FilterCriteria filters)
		{
			StringBuilder queryStringBuilder = new StringBuilder();

			string groupByXAxisDimensionClause = GetGroupByClause(specification.ObjectType, specification.XAxisProperty, specification.XAxisScale);
			string groupByGroupByDimensionClause = GetGroupByClause(specification.ObjectType, specification.GroupByProperty, specification.GroupByScale);

			string projectFolderCriteriaClause = projectFolderCriteria.GetWhereClause();
			// The filter text is appended verbatim after the folder clause and the optional
			// archived condition, so it has to read as a continuation of the WHERE clause.
			string filterClause = filters.GetQuery("aquaObject", ObjectTypeHelper.GetTypeForObjectType(specification.ObjectType), null, dataFetchProjectInfo.ProjectId);

			queryStringBuilder.AppendFormat("SELECT new TwoDimensionalDataElement({0}, {1}, count(*)) ", groupByXAxisDimensionClause, groupByGroupByDimensionClause)
				.AppendLine()
				.AppendFormat("FROM {0} aquaObject", GetObjectNameForObjectType(specification.ObjectType))
				.AppendLine()
				.Append("WHERE ").Append(projectFolderCriteriaClause).Append(' ')
			;

			if (!includeArchived)
			{
				// The ":archived" placeholder and the SetBoolean call below are guarded by the
				// same flag; adding one without the other would leave the query with an unbound or
				// unknown parameter.
				queryStringBuilder.Append("AND aquaObject.Archived=:archived ");
			}

			queryStringBuilder.AppendLine(filterClause)
				.AppendFormat("GROUP BY {0}, {1}", groupByXAxisDimensionClause, groupByGroupByDimensionClause)
			;

			// Parameters are bound after the query is created, by the same folder-query and filter
			// objects whose clause text introduced them.
			IQuery query = NHibernateHelper.GetCurrentSession().CreateQuery(queryStringBuilder.ToString());
			projectFolderCriteria.SetParameters(query);
			filters.SetParameters(query);
			if (!includeArchived)
			{
				query.SetBoolean("archived", false);
			}

			var data = new TwoDimensionalChartData();

			// Each result row is built through the constructor expression in the SELECT clause.
			data.Data = query.List<TwoDimensionalDataElement>();
			// The post-processor is null when neither grouping field is multi-choice, in which
			// case the grouped rows are returned unchanged.
			if (twoDimensionalChartDataPostProcessor != null)
			{
				twoDimensionalChartDataPostProcessor.PostProcess(data);
			}

			return data;
		}

		/// <summary>
		/// Same pipeline as the two-dimensional case with a single grouping expression, e.g. SELECT
		/// new OneDimensionalDataElement(aquaObject.Priority, count(*)) … GROUP BY
		/// aquaObject.Priority.
		/// </summary>
		private static OneDimensionalChartData GetOneDimensionalChartData(ChartDataSpecification specification, IDataFetchProjectInfo dataFetchProjectInfo, bool includeArchived, IOneDimensionalChartDataPostProcessor oneDimensionalChartDataPostProcessor, BaseObjectsInProjectFolderQuery projectFolderCriteria, FilterCriteria filters)
		{
			StringBuilder queryStringBuilder = new StringBuilder();

			string groupByClause = GetGroupByClause(specification.ObjectType, specification.GroupByProperty, specification.GroupByScale);
			string objectNameForObjectType = GetObjectNameForObjectType(specification.ObjectType);
			string filterClause = filters.GetQuery("aquaObject", ObjectTypeHelper.GetTypeForObjectType(specification.ObjectType), null, dataFetchProjectInfo.ProjectId);

			queryStringBuilder.AppendFormat("SELECT new OneDimensionalDataElement({0}, count(*))", groupByClause)
				.AppendLine()
				.AppendFormat("FROM {0} aquaObject", objectNameForObjectType)
				.AppendLine()
				.Append("WHERE ").Append(projectFolderCriteria.GetWhereClause()).Append(' ')
			;

			if (!includeArchived)
			{
				queryStringBuilder.Append("AND aquaObject.Archived=:archived ");
			}

			queryStringBuilder.AppendLine(filterClause)
				.Append("GROUP BY ").Append(groupByClause)
			;

			IQuery query = NHibernateHelper.GetCurrentSession().CreateQuery(queryStringBuilder.ToString());
			projectFolderCriteria.SetParameters(query);
			filters.SetParameters(query);
			if (!includeArchived)
			{
				query.SetBoolean("archived", false);
			}

			var data = new OneDimensionalChartData();
			data.Data = query.List<OneDimensionalDataElement>();
			if (oneDimensionalChartDataPostProcessor != null)
			{
				oneDimensionalChartDataPostProcessor.PostProcess(data);
			}
			return data;
		}

		private static ITwoDimensionalChartDataPostProcessor GetTwoDimensionalChartDataPostProcessor(ChartDataSpecification specification, AbstractField groupByField, AbstractField xAxisField)
		{
			// Each separate flag is true only when its field is multi-choice and the specification
			// asks for separation; PrepareChartDataSpecification always asks.
			bool separateSplitGroupByList = (groupByField?.IsMultiChoice ?? false) && specification.GroupBySeparateMultiList;
			bool separateSplitXAxisList = (xAxisField?.IsMultiChoice ?? false) && specification.XAxisSeparateMultiList;

			// A processor is created whenever either field is multi-choice, even when neither
			// separate flag is set; the first type argument follows the group-by field and the
			// second the x-axis, string for FieldStringList and int for any other field, so a
			// FieldStringList group-by with any other x-axis field gives <string, int>.
			if ((groupByField?.IsMultiChoice ?? false) || (xAxisField?.IsMultiChoice ?? false))
			{
				if (groupByField is FieldStringList && !(xAxisField is FieldStringList))
				{
					return new TwoDimensionalChartDataPostProcessor<string, int>(separateSplitGroupByList, separateSplitXAxisList);
				}
				if (!(groupByField is FieldStringList) && xAxisField is FieldStringList)
				{
					return new TwoDimensionalChartDataPostProcessor<int, string>(separateSplitGroupByList, separateSplitXAxisList);
				}
				if (groupByField is FieldStringList && xAxisField is FieldStringList)
				{
					return new TwoDimensionalChartDataPostProcessor<string, string>(separateSplitGroupByList, separateSplitXAxisList);
				}
				// Reached when at least one field is multi-choice and neither is a
				// FieldStringList.
				return new TwoDimensionalChartDataPostProcessor<int, int>(separateSplitGroupByList, separateSplitXAxisList);
			}

			return null;
		}

		/// <summary>
		/// Unlike the two-dimensional factory, a processor is returned only when separation is
		/// requested, choosing the string-list or id-array variant by the field's type.
		/// </summary>
		private static IOneDimensionalChartDataPostProcessor GetOneDimensionalChartDataPostProcessor(ChartDataSpecification specification, AbstractField groupByField)
		{
			bool separateSplitGroupByList = (groupByField?.IsMultiChoice ?? false) && specification.GroupBySeparateMultiList;

			if (separateSplitGroupByList)
			{
				if (groupByField is FieldStringList)
				{
					return new StringListOneDimensionalChartDataPostProcessor();
				}
				return new IdArrayOneDimensionalChartDataPostProcessor();
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Maps a property to the HQL expression used both in SELECT and in GROUP BY; the property
		/// name is spliced in as text, after GetChartData has checked it in
		/// CheckChartDataSpecificationIsCorrect.
		/// </summary>
		private static string GetGroupByClause(ObjectType objectType, string _property, string _scale)
		{
			GroupableProperty groupableProperty = GroupableProperty.GetGroupableProperty(ObjectTypeHelper.GetTypeForObjectType(objectType), _property);

			// Scale matching compares against the enum member names with case-sensitive Equals:
			// "Week" gives week(aquaObject.X), "Month" gives monthonly(aquaObject.X), and any
			// other value, including null, falls back to dateonly(aquaObject.X).
			if (groupableProperty.Type == GroupableType.DateTime)
			{
				if (ChartScaleDateTime.Week.ToString().Equals(_scale))
				{
					return "week(aquaObject." + _property + ")";
				}
				else if (ChartScaleDateTime.Month.ToString().Equals(_scale))
				{
					return "monthonly(aquaObject." + _property + ")";
				}
				else
				{
					return "dateonly(aquaObject." + _property + ")";
				}
			}
			else if (groupableProperty.Type == GroupableType.Component)
			{
				// Component and user references group by the referenced entity's Id rather than by
				// the entity itself.
				return "aquaObject." + _property + ".Id";
			}
			else if (groupableProperty.Type == GroupableType.User)
			{
				return "aquaObject." + _property + ".Id";
			}
			else
			{
				return "aquaObject." + _property;
			}
		}

		/// <summary>
		/// Wraps the translated filter so the recycle-bin condition always applies together with
		/// it.
		/// </summary>
		private static CriteriaOperator AddRecycledElementsQuery(CriteriaOperator _op)
		{
			var recycledOp = new DevExpress.Data.Filtering.BinaryOperator("InRecycleBin", false, BinaryOperatorType.Equal);
			return new DevExpress.Data.Filtering.GroupOperator(GroupOperatorType.And, new CriteriaOperator[] { recycledOp, _op });
		}

		/// <summary>
		/// The CLR type's short name serves as the HQL entity name in the FROM clause.
		/// </summary>
		private static string GetObjectNameForObjectType(ObjectType _type)
		{
			return ObjectTypeHelper.GetTypeForObjectType(_type).Name;
		}

		/// <summary>
		/// The group-by property must always be groupable for the object type, while the x-axis is
		/// checked only when present, as one-dimensional charts leave it null.
		/// </summary>
		private static bool CheckChartDataSpecificationIsCorrect(ChartDataSpecification _specification)
		{
			if (!GroupableProperty.IsGroupableProperty(ObjectTypeHelper.GetTypeForObjectType(_specification.ObjectType), _specification.GroupByProperty))
			{
				return false;
			}

			if (_specification.XAxisProperty != null && !GroupableProperty.IsGroupableProperty(ObjectTypeHelper.GetTypeForObjectType(_specification.ObjectType), _specification.XAxisProperty))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// An explicit filter expression wins; only when it is null is the filter read from the
		/// referenced user view's XML, and a missing view or view id leaves the filter null.
		/// </summary>
		private static ChartDataSpecification PrepareChartDataSpecification(ChartDefinition _definition)
		{
			string filterExpression = _definition.FilterExpression;
			if (filterExpression == null)
			{
				if (_definition.UserViewId != null)
				{
					UserView view = UserViewDataManager.GetUserViewById(_definition.UserViewId.Value);
					if (view != null)
					{
						filterExpression = UserViewFilterData.FromXml(view.FilterXml).Expression;
					}
				}
			}

			// Dimensions is only ever 1 or 2 on this path, and the scales come from the
			// definition's additional options keyed by the ChartSwitch member names.
			return new ChartDataSpecification
			{
				Dimensions = _definition.IsOneDimensional() ? 1 : 2,
				ObjectType = _definition.ObjectType,
				XAxisProperty = _definition.XAxisProperty,
				XAxisScale = _definition.GetAdditionalOptionValue(ChartSwitch.XAxisScale.ToString()),
				XAxisSeparateMultiList = true,
				GroupByProperty = _definition.GroupByProperty,
				GroupByScale = _definition.GetAdditionalOptionValue(ChartSwitch.GroupByScale.ToString()),
				GroupBySeparateMultiList = true,
				FilterExpression = filterExpression,
			};
		}

		/// <summary>
		/// UniqueResult returns null when the user has no dashboard for the project and throws if
		/// more than one matches.
		/// </summary>
		public static DashboardDefinition GetDashboardDefinitionForUserProject(int _userId, int _projectId)
		{
			ICriteria c = NHibernateHelper.GetCurrentSession().CreateCriteria<DashboardDefinition>();
			c.Add(Restrictions.And(Restrictions.Eq("UserId", _userId), Restrictions.Eq("ProjectId", _projectId)));
			return c.UniqueResult<DashboardDefinition>();
		}

		/// <summary>
		/// Get returns null when no definition has this id.
		/// </summary>
		public static DashboardDefinition GetDashboardDefinition(int _id)
		{
			return NHibernateHelper.GetCurrentSession().Get<DashboardDefinition>(_id);
		}

		public static IList<DashboardDefinition> GetDashboardDefinitionsForProject(int _projectId)
		{
			ICriteria c = NHibernateHelper.GetCurrentSession().CreateCriteria<DashboardDefinition>();
			c.Add(Restrictions.Eq("ProjectId", _projectId));
			return c.List<DashboardDefinition>();
		}

		/// <summary>
		/// With no user id every gallery chart of the project is returned; otherwise only public
		/// charts plus the user's own non-public ones.
		/// </summary>
		public static IList<GalleryChartDefinition> GetGalleryChartsForProject(int _projectId, int? _userId)
		{
			ICriteria c = NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(GalleryChartDefinition))
				.Add(Restrictions.Eq("ProjectId", _projectId));

			if (_userId != null)
			{
				c.Add(
					Restrictions.Or(
						Restrictions.Eq("IsPublic", true),
						Restrictions.And(Restrictions.Eq("IsPublic", false), Restrictions.Eq("OwnerId", _userId))
					)
				);
			}

			return c.List<GalleryChartDefinition>();
		}

		/// <summary>
		/// Returns null when no chart has this id.
		/// </summary>
		public static GalleryChartDefinition GetChartById(int _chartId)
		{
			return NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(GalleryChartDefinition))
				.Add(Restrictions.Eq("Id", _chartId)).UniqueResult<GalleryChartDefinition>();
		}

		/// <summary>
		/// Returns the Id as it stands right after SaveOrUpdate, so a new chart's value depends on
		/// when its id generator assigns one.
		/// </summary>
		public static int SaveChart(GalleryChartDefinition _chart)
		{
			NHibernateHelper.GetCurrentSession().SaveOrUpdate(_chart);
			return _chart.Id;
		}

		/// <summary>
		/// Removes only the chart itself; its favorites and dashboard references are handled by
		/// DeleteGalleryChartFavoritesByChart and ClearGalleryChartReferences.
		/// </summary>
		public static void DeleteChartInGallery(int _chartId)
		{
			ISession session = NHibernateHelper.GetCurrentSession();
			GalleryChartDefinition chart = session.Get<GalleryChartDefinition>(_chartId);
			session.Delete(chart);
		}

		/// <summary>
		/// The loaded dashboard charts are changed in place without a save call, relying on the
		/// session tracking changes to persistent objects; the title is cleared along with the
		/// link.
		/// </summary>
		public static void ClearGalleryChartReferences(int _galleryChartId)
		{
			ICriteria c = NHibernateHelper.GetCurrentSession().CreateCriteria<DashboardChartDefinition>();
			c.Add(Restrictions.Eq("BasedOnGalleryChartDefinition.Id", _galleryChartId));

			foreach (DashboardChartDefinition chart in c.List<DashboardChartDefinition>())
			{
				chart.Title = null;
				chart.BasedOnGalleryChartDefinition = null;
			}
		}

		/// <summary>
		/// Lists charts whose filter may come from this user view, as PrepareChartDataSpecification
		/// reads it when a chart has no filter of its own.
		/// </summary>
		public static IList<ChartDefinition> GetChartsForUserViewId(int _userViewId)
		{
			ICriteria c = NHibernateHelper.GetCurrentSession().CreateCriteria<ChartDefinition>();
			c.Add(Restrictions.Eq("UserViewId", _userViewId));
			return c.List<ChartDefinition>();
		}

		/// <summary>
		/// Idempotent: an existing favorite for the project, user and chart is left alone, so
		/// repeated calls keep a single row.
		/// </summary>
		public static void EnsureChartFavorite(int _projectId, int _userId, int _chartId)
		{
			GalleryChartDefinitionFavorite favorite = GetGalleryChartDefinitionFavorite(_projectId, _userId, _chartId);
			if (favorite != null)
			{
				// already favorite
				return;
			}

			favorite = new GalleryChartDefinitionFavorite();
			favorite.OwnerId = _userId;
			favorite.ProjectId = _projectId;
			favorite.GalleryChartDefinitionId = _chartId;

			NHibernateHelper.GetCurrentSession().SaveOrUpdate(favorite);
		}

		/// <summary>
		/// Idempotent counterpart: does nothing when no favorite exists.
		/// </summary>
		public static void EnsureChartNotFavorite(int _projectId, int _userId, int _chartId)
		{
			GalleryChartDefinitionFavorite favorite = GetGalleryChartDefinitionFavorite(_projectId, _userId, _chartId);
			if (favorite == null)
			{
				// already not favorite
				return;
			}

			NHibernateHelper.GetCurrentSession().Delete(favorite);
		}

		/// <summary>
		/// Null when no favorite matches all three keys; UniqueResult throws if duplicates exist.
		/// </summary>
		public static GalleryChartDefinitionFavorite GetGalleryChartDefinitionFavorite(int _projectId, int _userId, int _chartId)
		{
			return
				NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(GalleryChartDefinitionFavorite))
				.Add(Restrictions.Eq("ProjectId", _projectId))
				.Add(Restrictions.Eq("OwnerId", _userId))
				.Add(Restrictions.Eq("GalleryChartDefinitionId", _chartId))
				.UniqueResult<GalleryChartDefinitionFavorite>()
			;
		}

		/// <summary>
		/// With no user id the favorites of all users in the project are returned.
		/// </summary>
		public static IList<GalleryChartDefinitionFavorite> GetFavoriteChartsPerProject(int _projectId, int? _userId)
		{
			ICriteria c = NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(GalleryChartDefinitionFavorite))
				.Add(Restrictions.Eq("ProjectId", _projectId))
			;

			if (_userId != null)
			{
				c.Add(Restrictions.Eq("OwnerId", _userId.Value));
			}

			return c.List<GalleryChartDefinitionFavorite>();
		}

		/// <summary>
		/// Favorites are loaded and deleted one at a time through the session rather than by a bulk
		/// statement.
		/// </summary>
		public static void DeleteGalleryChartFavoritesByChart(int _chartId)
		{
			ISession session = NHibernateHelper.GetCurrentSession();

			ICriteria c = session.CreateCriteria<GalleryChartDefinitionFavorite>();
			c.Add(Restrictions.Eq("GalleryChartDefinitionId", _chartId));

			foreach (GalleryChartDefinitionFavorite fav in c.List<GalleryChartDefinitionFavorite>())
			{
				session.Delete(fav);
			}
		}
	}
}
