/*
 * Fetches one page of items of the specification's type from a project, optionally from a folder
 * and its subfolders. It applies the specification's filter, sort columns and culture, and wraps
 * the result with the widget id.
 */
using System.Globalization;
using System.Linq;
using aqua.Dashboard.Burndown;
using aqua.Dto.SimpleHistory;
using aqua.DashboardNG.Widget.Model;
using aqua.DataFetch;
using aqua.Dto.RightsManagement;
using Microsoft.Extensions.DependencyInjection;
using aqua.DashboardNG.Widget.Data;
using aqua.DashboardNG.Widget;
using aqua.DataAccess.Caching;
using aqua.DataAccess.DataFetch;
using aqua.DataAccess.Databases;
using aqua.DI;
using aqua.Dto;
using aqua.Dto.Dashboard;
using aqua.Exceptions;
using aqua.Fields;
using NHibernate.Linq;

namespace aqua.DataAccess.DashboardNG.Data
{
    public class ItemListWidgetDataLoader : IWidgetDataLoader
    {
        public BaseWidgetData GetWidgetData(int widgetId, UserRightsInCustomer userRights, int? projectId, int? folderId, bool recursive, BaseWidgetDataSpecification widgetDataSpecification)
        {
            
            // With as, another specification type gives null, which fails when SortColumns is
            // read.
            var specification = widgetDataSpecification as ItemListWidgetDataSpecification;


            // Each sort column becomes a non-grouping sort on the field title, keeping the column
            // order.
            var sortInfos = specification.SortColumns
                .Select(
                    sc =>
                        new DataFetchSortInfo
                        {
                            Ascending = sc.Ascending,
                            GroupBy = false,
                            PropertyTitle = sc.FieldTitle
                        })
                .ToList();

            // GetCultureInfo throws CultureNotFoundException for an unknown culture name.
            var culture = CultureInfo.GetCultureInfo(specification.Culture);

            var prefetchLinks = false;
            // projectId must have a value; a missing folder is passed as 0, links are not
            // prefetched, and FirstResults and MaxResults select the page.
            var result = BaseObjectDataFetchManagerAccessor.GetItemsInProject(
                specification.ItemTypeAsObjectType,
                culture,
                userRights,
                projectId.Value,
                folderId ?? default(int),
                recursive,
                prefetchLinks,
                specification.FilterExpression,
                sortInfos,
                _firstResult: specification.FirstResults,
                _maxResults: specification.MaxResults);

            var data = new ItemListWidgetData();
            data.WidgetId = widgetId;
            data.DataFetchResult = result;
            return data;
            

        }
    }
}
