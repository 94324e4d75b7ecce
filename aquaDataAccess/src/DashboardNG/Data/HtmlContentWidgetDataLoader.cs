/*
 * Returns a new HtmlContentWidgetData stamped with the widget id, the only value this loader sets
 * on it.
 */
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
    public class HtmlContentWidgetDataLoader : IWidgetDataLoader
    {

        public BaseWidgetData GetWidgetData(int widgetId, UserRightsInCustomer userRights, int? projectId, int? folderId, bool recursive, BaseWidgetDataSpecification widgetDataSpecification)
        {
            var data = new HtmlContentWidgetData();
            data.WidgetId = widgetId;
            return data;
        }
    }
}
