/*
 * Detaches charts from a user view by copying the view's filter expression and display text onto
 * each chart and clearing its view id, so the chart keeps filtering the same way without the link.
 * The two unlink methods do this either for every chart tied to a view or only for the charts the
 * given user does not keep. CopyGalleryAndDashboardsBetweenProject clones a project's gallery
 * charts, favorites and dashboards into another project through the current NHibernate session.
 * Gallery charts are copied before favorites because the id map built in the first loop is what
 * points each copied favorite at its copied chart.
 */
using System.Collections.Generic;
using NHibernate;
using aqua.DataAccess;
using aqua.Dto.Dashboard;
using aqua.Dto.UserView;

namespace aqua.BusinessLogic.ServerSide
{
    public class ServerDashboardManager
    {
        /// <summary>
        /// Detaches every chart that references the view, whatever its type or owner; the filter
        /// XML is parsed once and shared by all charts.
        /// </summary>
        public static void UnlinkAllChartsFromView(UserView _uv)
        {
            var filterData = UserViewFilterData.FromXml(_uv.FilterXml);
            var charts = DashboardDataManager.GetChartsForUserViewId(_uv.Id);
            foreach (var chart in charts)
            {
                chart.FilterExpression = filterData.Expression;
                chart.FilterDisplay = filterData.DisplayText;
                chart.UserViewId = null;
            }
        }

        /// <summary>
        /// A gallery chart is unlinked when another user owns it or it is public. A dashboard chart
        /// is unlinked unless it appears, matched by Id, in _userId's dashboard for the view's
        /// project. Charts of other types keep their link.
        /// </summary>
        public static void UnlinkChartsOwnedBySomeoneElseFromView(UserView _uv, int _userId)
        {
            IList<ChartDefinition> charts = DashboardDataManager.GetChartsForUserViewId(_uv.Id);
            DashboardDefinition dashboard =  DashboardDataManager.GetDashboardDefinitionForUserProject(_userId, _uv.ProjectId);
            UserViewFilterData filterData = UserViewFilterData.FromXml(_uv.FilterXml);

            foreach (var chart in charts)
            {
                if (chart is GalleryChartDefinition)
                {
                    GalleryChartDefinition asGallery = chart as GalleryChartDefinition;
                    if (asGallery.OwnerId != _userId || asGallery.IsPublic)
                    {
                        chart.FilterExpression = filterData.Expression;
                        chart.FilterDisplay = filterData.DisplayText;
                        chart.UserViewId = null;
                    }
                }

                if (chart is DashboardChartDefinition)
                {
                    DashboardChartDefinition asDashboard = chart as DashboardChartDefinition;
                    bool chartBelongsToDashboard = false;
                    foreach (var dashboardChart in dashboard.Charts)
                    {
                        if (dashboardChart != null && dashboardChart.Id == asDashboard.Id)
                        {
                            chartBelongsToDashboard = true;
                            break;
                        }
                    }
                    if (!chartBelongsToDashboard)
                    {
                        chart.FilterExpression = filterData.Expression;
                        chart.FilterDisplay = filterData.DisplayText;
                        chart.UserViewId = null;
                    }
                }
            }
        }

        public static void CopyGalleryAndDashboardsBetweenProject(int _sourceProjectId, int _targetProjectId)
        {
            // Maps each source gallery chart id to the id its copy holds after SaveOrUpdate; Add
            // throws if a source id repeats.
            var idDict = new Dictionary<int, int>();
            ISession session = NHibernateHelper.GetCurrentSession();

            foreach (var chart in DashboardDataManager.GetGalleryChartsForProject(_sourceProjectId, null))
            {
                GalleryChartDefinition copy = chart.GetTransientCopy() as GalleryChartDefinition;
                copy.ProjectId = _targetProjectId;
                // The copied chart loses its view link here, taking that view's filter as its own.
                UnlinkChartFromUserView(copy);
                session.SaveOrUpdate(copy);
                idDict.Add(chart.Id, copy.Id);
            }

            foreach (var favorite in DashboardDataManager.GetFavoriteChartsPerProject(_sourceProjectId, null))
            {
                GalleryChartDefinitionFavorite copy = favorite.GetTransientCopy();
                copy.ProjectId = _targetProjectId;
                // A favorite whose gallery chart was not copied in the first loop is skipped and
                // never merged.
                if (idDict.ContainsKey(copy.GalleryChartDefinitionId))
                {
                    copy.GalleryChartDefinitionId = idDict[copy.GalleryChartDefinitionId];
                    session.Merge(copy);
                }
            }

            foreach (var dashboard in DashboardDataManager.GetDashboardDefinitionsForProject(_sourceProjectId))
            {
                var copy = dashboard.GetTransientCopy();
                copy.ProjectId = _targetProjectId;
                foreach (var chart in copy.Charts)
                {
                    // Null entries in the copied chart list stay in the list but are skipped.
                    if (chart != null)
                        UnlinkChartFromUserView(chart);
                    
                }
                session.SaveOrUpdate(copy);
            }

        }

        /// <summary>
        /// Leaves the chart unchanged when it has no view id or the view cannot be found, so in the
        /// second case UserViewId stays set.
        /// </summary>
        private static void UnlinkChartFromUserView(ChartDefinition _chart)
        {
            if (!_chart.UserViewId.HasValue)
                return;
            UserView view = UserViewDataManager.GetUserViewById(_chart.UserViewId.Value);
            if (view != null)
            {
                UserViewFilterData filterData = UserViewFilterData.FromXml(view.FilterXml);
                _chart.UserViewId = null;
                _chart.FilterExpression = filterData.Expression;
                _chart.FilterDisplay = filterData.DisplayText;
            }
        }

    }
}
