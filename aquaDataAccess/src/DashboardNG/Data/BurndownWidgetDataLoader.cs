/*
 * Builds burndown chart data for the sprint named in the widget's specification, from the sprint's
 * simple history items and the current time.
 */
using System;
using System.Collections.Generic;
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
    public class BurndownWidgetDataLoader : IWidgetDataLoader
    {

        public BaseWidgetData GetWidgetData(int widgetId, UserRightsInCustomer userRights, int? projectId, int? folderId, bool recursive, BaseWidgetDataSpecification widgetDataSpecification)
        {
            
            // A direct cast, so a specification of another type throws InvalidCastException.
            var specification = (BurndownWidgetDataSpecification)widgetDataSpecification;

            var agile = ServiceLocator.ServiceProvider.GetRequiredService<IAgileDataManager>();
            var chartManager = ServiceLocator.ServiceProvider.GetRequiredService<IBurndownChartManager>();
            // The sprint comes from a static lookup, while the item history comes from the
            // service-resolved data manager.
            var sprint = AgileDataManager.GetSprintById(specification.SprintId);
            IList<ItemSimpleHistory> items = agile.GetSimpleHistoryItemsForSprint(sprint);
            // Computed as of DateTime.Now, so the same widget yields different data on later
            // calls.
            BurndownChartData burnDownChartData = chartManager.GetBurnDownChartData(sprint, DateTime.Now, items);

            burnDownChartData.WidgetId = widgetId;
            return burnDownChartData;

        }
    }
}
