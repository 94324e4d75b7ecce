/*
 * Pages a mixed-type list of base objects in two stages. First, an ID query over the object types
 * the caller may see supplies the sort order, the paging window and the total count. Then full
 * objects are loaded per type through the data fetch manager accessor and placed back in page
 * order. A CustomOrder rank computed over the whole filtered query is then written onto each
 * loaded object. A type is queried only when the accessor returns project info for the request's
 * project and folder.
 */
using aqua.DataFetch;
using aqua.Dto;
using aqua.Dto.Interfaces;
using aqua.Fields;
using aqua.Glossary;
using DevExpress.Data.Filtering;
using Newtonsoft.Json;
using NHibernate;
using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Exceptions;
using aqua.Utils;
using aqua.Utils.Touples;
using NHibernate.Criterion;
using NHibernate.SqlCommand;

namespace aqua.DataAccess.DataFetch
{
    /// <summary>
    /// Holds the names and the fetch flag describing one outer join: the backend property, the
    /// generated object and its generated property name.
    /// </summary>
    internal class OuterJoinInfo
    {
        public OuterJoinInfo()
        {
        }

        /// <summary>
        /// Backend object property name - e.g. <code>Folder</code> in case of Request
        /// </summary>
        public string BOPropertyName { get; set; }

        /// <summary>
        /// Generated object name
        /// </summary>
        public string OuterObjectName { get; set; }

        /// <summary>
        /// Generated object property name
        /// </summary>
        public string GeneratedName { get; set; }

        /// <summary>
        ///  Write result
        /// </summary>
        public bool Fetch { get; set; }
    }


    /// <summary>
    /// Groups a project id, a field and a sort direction; the properties only read and write the
    /// three backing fields.
    /// </summary>
    internal class ProjectFieldInfo
    {
        private int _ProjectId;
        private AbstractField _AbstractField;
        private bool _Ascending;

        public ProjectFieldInfo(int _projectId, AbstractField _abstractField, bool _ascending)
        {
            _ProjectId = _projectId;
            _AbstractField = _abstractField;
            _Ascending = _ascending;
        }

        public int ProjectId { get => _ProjectId; set => _ProjectId = value; }
        public AbstractField AbstractField { get => _AbstractField; set => _AbstractField = value; }
        public bool Ascending { get => _Ascending; set => _Ascending = value; }
    }



    /// <summary>
    /// BaseObjectReader
    /// </summary>
    public partial class BaseObjectReader: IBaseObjectReader
    {
        private readonly IBaseObjectDataFetchManagerAccessor _baseObjectDataFetchManagerAccessor;

        /// <summary>
        /// BaseObjectReader
        /// </summary>
        /// <param name="baseObjectDataFetchManagerAccessor"></param>
        public BaseObjectReader(IBaseObjectDataFetchManagerAccessor baseObjectDataFetchManagerAccessor)
        {
            _baseObjectDataFetchManagerAccessor = baseObjectDataFetchManagerAccessor;
        }

        /// <inheritdoc />
        public BaseObjectDataFetchResult GetItems(ISession session, IUserRightsInCustomer rights, BaseObjectDataFetchRequest request, int[] statusIds = null)
        {
            // Keeps only requested types for which the accessor yields project info; a null answer
            // drops the type from both the ID query and the later full load.
            var objectTypes = new List<ObjectType>();
        
            foreach (var objectType in request.ObjectTypes)
            {
                var projectInfo = _baseObjectDataFetchManagerAccessor.PrepareDataFetchProjectInfo(objectType, request.ProjectId, request.FolderId, request.Recursive, rights);
                if (projectInfo != null)
                {
                    objectTypes.Add(objectType);
                }
            }

            // With no usable type, no query runs and the result reports a total of zero but keeps
            // the requested paging window.
            if (!objectTypes.Any())
            {
                return new BaseObjectDataFetchResult(request.FirstResult, request.MaxResults, 0, new List<aquaBaseObject>());
            }

            var query = CreateQuery(session, request, objectTypes);

            // Statuses listed in statusIds are excluded, not selected.
            if (statusIds != null)
            {
                query = query.Where(x => !statusIds.Contains(x.Status));
            }

            // Ranks every matching ID by CustomOrder starting at 1: IDs ordered 7, 3, 9 map to
            // 7→1, 3→2, 9→3. The rank covers the whole query, not just the page, and ToDictionary
            // throws if an ID appears twice.
            int uiCustomOrder = 1;
            var keyValues = query.OrderBy(p => p.CustomOrder).Select(p => p.Id).ToDictionary(p => p, p => uiCustomOrder++);

            var list = request.Sort.Select(p => (p.PropertyName, p.Ascending)).ToList();
            // Appends Id as the final sort key so rows with equal sort values keep a fixed order
            // between pages. It takes the direction of the last requested key, or ascending when
            // no sort is given.
            if (!list.Any(p => p.Item1 == GlobalValues.IdFieldName))
            {
                list.Add((GlobalValues.IdFieldName, request.Sort.Count == 0 || request.Sort.Last().Ascending));
            }

            IQueryable<aquaBaseObject> filteredQuery = null;
            filteredQuery = query.OrderBy(list);

            // Paging applies only when both FirstResult and MaxResults are set; otherwise every
            // matching row is read.
            var pagedQuery = request.FirstResult.HasValue && request.MaxResults.HasValue
                ? filteredQuery.Skip(request.FirstResult.Value).Take(request.MaxResults.Value) : filteredQuery;
                
            var selectedQuery1 = pagedQuery.Select(p => new { Id=0, ItemId = p.Id, ObjectType = p.ObjectType });
            var selectedQuery = selectedQuery1.ToList();
            // count only works without paging query
            var count = query.Count();

            int cnt = 0;
            // Maps each ID in the page to its slot, so loaded objects land in sorted order
            // whichever per-type query returns them.
            var orderedIdsFetchKeys = selectedQuery.ToDictionary(p => p.ItemId, p => cnt++);

            // Pre-sized with null slots that the per-type loops fill by index.
            var orderedResult = new List<aquaBaseObject>(new aquaBaseObject[selectedQuery.Count]);

            // One SQL for each ObjectType found
            foreach (var group in selectedQuery.GroupBy(p => p.ObjectType))
            {
                // Builds an In filter on the formatted ID field, limited to this page's IDs of one
                // type and using the ID form aquaThinBaseObject produces.
                var criteriaOperatorStr = CriteriaOperator.And( new InOperator(GlobalValues.FormattedIdFieldName,
                        @group.Select(s => aquaThinBaseObject.FormatId(s.ItemId, group.Key)).ToList())).ToString();
                                
                foreach (var bo in _baseObjectDataFetchManagerAccessor.GetItemsInProject(group.Key,  request.CultureInfo, rights, 
                           request.ProjectId,  request.FolderId, 
                           request.Recursive,  request.IncludeArchived, 
                           criteriaOperatorStr,  
                           null, null, null).Items)
                {
                    orderedResult[orderedIdsFetchKeys[bo.Id]] = bo;

                }
            }

            // Overwrites each loaded object's CustomOrder with the whole-query rank computed
            // earlier.
            foreach (var item in orderedResult)
            {
                item.CustomOrder = keyValues[item.Id];
            }

            return new BaseObjectDataFetchResult(request.FirstResult, request.MaxResults, count, orderedResult);
        }
    }
}
