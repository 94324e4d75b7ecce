/*
 * Produces chart data for a project, optionally narrowed to a folder, after checking that the user
 * may fetch the item type there. Denied access and a deleted folder come back as empty charts with
 * a reason instead of errors.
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
    public class ChartWidgetDataLoader : IWidgetDataLoader
    {
        public BaseWidgetData GetWidgetData(int widgetId, UserRightsInCustomer userRights, int? projectId, int? folderId, bool recursive, BaseWidgetDataSpecification widgetDataSpecification)
        {
            
            // With as, a specification of another type gives null and fails at the first call that
            // uses it.
            var specification = widgetDataSpecification as ChartWidgetDataSpecification;

            // projectId must have a value; Value throws InvalidOperationException otherwise.
            var setting = new ReferenceFieldSet(ProjectCache.Instance.GetCompleteProjectTemplateByProject(projectId.Value));
            var chartDataSpecification = specification.ToChartDataSpecification(setting);
            // A missing folder is passed as 0; a null result is read as no access.
            var dataFetchProjectInfo = BaseObjectDataFetchManagerAccessor.PrepareDataFetchProjectInfo(specification.ItemTypeAsObjectType, projectId.Value, folderId ?? default(int), recursive, userRights);
            if (dataFetchProjectInfo == null)
            {
                return new ChartWidgetData() { ChartData = new EmptyChartData(EmptyChartDataReason.NoAccess), WidgetId = widgetId};
            }


            // Checked only after access, so a user without access sees NoAccess even for a deleted
            // folder.
            if (projectId.HasValue && folderId.HasValue)
            {
                var tree = ProjectTreeCache.Instance.GetCachedProjectTree(projectId.Value);
                var folder = tree.GetFolderById(folderId.Value);
                if (folder == null)
                {
                    return new ChartWidgetData() { ChartData = new EmptyChartData(EmptyChartDataReason.ItemsDeleted), WidgetId = widgetId };
                }
            }
            var compareWithPreviousVersion = false;
            var data = DashboardDataManager.GetChartData(chartDataSpecification, userRights.UserId, dataFetchProjectInfo, compareWithPreviousVersion);
            return new ChartWidgetData() { ChartData = data, WidgetId = widgetId };

        }
    }
}
