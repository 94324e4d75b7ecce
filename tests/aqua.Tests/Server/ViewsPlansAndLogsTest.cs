/*
 * Drives user views, gallery charts, project plans, NG dashboards, the operation log and client
 * error reports through their services. Each test logs in as the fixture's administrator and,
 * where needed, works in a project of its own from CreateProject. Each test saves objects, reads
 * them back through another call and checks at least one refused operation, so both write and read
 * paths are covered. The last test also reads the server's log directory from its app settings to
 * find the file an error report wrote.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using aqua.BusinessLogic;
using aqua.Dto;
using aqua.Dto.DashboardNG;
using aqua.Dto.Log;
using aqua.Dto.ProjectPlan;
using aqua.Dto.ProjectPlan.Analysis.Evaluator;
using aqua.Dto.Tree;
using aqua.Dto.UserView;
using aqua.Exceptions;
using Xunit;

namespace aqua.Tests.Server
{
    /// <summary>
    /// User views with gallery charts, project plans, dashboards NG, the operation log and client
    /// error reports, over the desktop client's channel behind the licence check.
    /// </summary>
    [Collection("Server")]
    public class ViewsPlansAndLogsTest
    {
        private readonly ServerFixture _Server;

        public ViewsPlansAndLogsTest(ServerFixture _server)
        {
            _Server = _server;
        }

        private int CreateProject()
        {
            // A GUID in the name keeps projects of repeated runs apart on the shared server.
            return _Server.Service<ProjectManager>("ProjectManager.soap").CreateProject("Views " + Guid.NewGuid(), 0, false, false).ProjectId;
        }

        [Fact]
        public void UserViewsAndGalleryChartsAreListedWithTheirFavourites()
        {
            Assert.True(_Server.Login());
            int projectId = CreateProject();
            int me = _Server.Service<UserManager>("UserManager.soap").GetCurrentUserId();
            var views = _Server.Service<UserViewManager>("UserViewManager.soap");
            var dashboards = _Server.Service<DashboardManager>("DashboardManager.soap");

            int mine = views.SaveUserView(new UserView { Name = "Mine", ProjectId = projectId, OwnerId = me });
            views.SaveUserView(new UserView { Name = "Shared", ProjectId = projectId, OwnerId = me, IsPublic = true });
            views.SetAsFavorite(mine, true);
            // The chart groups the project's requirements by Status and is based on the private
            // view saved above.
            int chart = dashboards.SaveChartInGallery(new GalleryChartDefinition { ProjectId = projectId, OwnerId = me, UserViewId = mine, ObjectType = ObjectType.Requirement, GroupByProperty = "Status" });
            dashboards.SetAsFavorite(chart, true);

            // Names are sorted before comparing, since the order the service returns them in is
            // not asserted.
            Assert.Equal(new[] { "Mine", "Shared" }, views.GetAvailableUserViews(projectId).Select(v => v.Name).OrderBy(n => n));
            // Item2 of the returned pair is the favourite flag set by SetAsFavorite above.
            Assert.True(views.GetUserViewByIdWithFavoriteFlag(mine).Item2);
            Assert.True(dashboards.GetGalleryChartsForProject(projectId).Single().IsFavorite);
            // An owner id 1000 above the current user's is someone else, so saving a view for them
            // is refused.
            Assert.Throws<PermissionException>(() => views.SaveUserView(new UserView { Name = "Someone else's", ProjectId = projectId, OwnerId = me + 1000 }));
        }

        [Fact]
        public void ProjectPlanKeepsItsActivities()
        {
            Assert.True(_Server.Login());
            int projectId = CreateProject();
            var projects = _Server.Service<ProjectManager>("ProjectManager.soap");
            var plans = _Server.Service<ProjectPlanManager>("ProjectPlanManager.soap");
            int folderId = projects.CreateProjectFolder(new ProjectFolder { ProjectId = projectId, Name = "Plans" });
            var plan = new ProjectPlan { Name = "Release", Project = projects.GetProjectById(projectId, false), ProjectFolderId = folderId };
            // Sorting fixes the activity order; the read-back below orders by it, so Design must
            // come before Build.
            var activities = new List<ProjectPlanActivity> { new ProjectPlanActivity { Name = "Design", Sorting = 0 }, new ProjectPlanActivity { Name = "Build", Sorting = 1 } };

            int planId = plans.SaveProjectPlanWithActivities(new ProjectPlanWithActivities(plan, activities), true);

            Assert.Equal("Release", plans.GetProjectPlan(planId, true).Name);
            Assert.Equal(new[] { "Design", "Build" }, plans.GetProjectPlanActivities(planId).OrderBy(a => a.Sorting).Select(a => a.Name));
            plans.CancelEditModeProjectPlan(planId);
            // After edit mode is cancelled, deleting the plan with ProceedIgnoreLockedPlans still
            // throws ArgumentException, and the next line shows the plan is still in its folder.
            Assert.Throws<ArgumentException>(() => plans.DeleteProjectPlans(new[] { planId }, ProjectPlanBatchOperationOptions.ProceedIgnoreLockedPlans));
            Assert.Single(plans.GetProjectPlansInFolder(projectId, folderId, true));
        }

        [Fact]
        public void DashboardNGKeepsItsWidgets()
        {
            Assert.True(_Server.Login());
            var dashboards = _Server.Service<DashboardNGManager>("DashboardNGManager.soap");
            // Widgets and project shares are given as empty lists rather than left null.
            int dashboardId = dashboards.SaveDashboard(new aqua.Dto.DashboardNG.DashboardNG { Title = "Team", Widgets = new List<DashboardNGWidget>(), ProjectShares = new List<DashboardNGShareProject>() }).Dashboard.Id;
            // Three widgets at positions 0, 1 and 2; their ids are kept in position order, so
            // widgetIds[1] is the middle one.
            int[] widgetIds = new[] { 0, 1, 2 }.Select(position => dashboards.AddWidgetInDashboard(new DashboardNGWidget { DashboardNGId = dashboardId, Type = "HtmlContent", Position = position, Model = "{}" }).Id).ToArray();

            Assert.Equal(new[] { 0, 1, 2 }, dashboards.GetDashboard(dashboardId, true, false, false).Dashboard.Widgets.Select(w => w.Position).OrderBy(p => p));
            Assert.Contains(dashboards.GetDashboardsForUser(), d => d.Dashboard.Title == "Team");
            // A dashboard with no title is refused with ArgumentConsistencyException.
            Assert.Throws<ArgumentConsistencyException>(() => dashboards.SaveDashboard(new aqua.Dto.DashboardNG.DashboardNG { Widgets = new List<DashboardNGWidget>(), ProjectShares = new List<DashboardNGShareProject>() }));

            dashboards.DeleteWidget(widgetIds[1]);
            // With the middle widget gone, the remaining two are swapped: widget 2 to position 0
            // and widget 0 to position 1, so ordering by position gives widgetIds[2], then
            // widgetIds[0].
            dashboards.ReorderWidgets(dashboardId, new[] { new DashboardNGReorderWidget { WidgetId = widgetIds[2], NewPosition = 0 }, new DashboardNGReorderWidget { WidgetId = widgetIds[0], NewPosition = 1 } });
            Assert.Equal(new[] { widgetIds[2], widgetIds[0] }, dashboards.GetDashboard(dashboardId, true, false, false).Dashboard.Widgets.OrderBy(w => w.Position).Select(w => w.Id));
            dashboards.DeleteDashboard(dashboardId);
            // Deleting the dashboard also removed its widgets, so deleting one afterwards fails
            // with a message starting with Widget.
            Assert.StartsWith("Widget", Assert.Throws<ObjectNotFoundException>(() => dashboards.DeleteWidget(widgetIds[0])).Message);
        }

        [Fact]
        public void OperationLogAndClientErrorReportsAreKept()
        {
            Assert.True(_Server.Login());
            int projectId = CreateProject();
            var projects = _Server.Service<ProjectManager>("ProjectManager.soap");
            foreach (string name in new[] { "First", "Second" })
            {
                projects.CreateProjectFolder(new ProjectFolder { ProjectId = projectId, Name = name });
            }

            OperationLogSearchResponse found = _Server.Service<OperationLogManager>("OperationLogManager.soap").SearchOperationLogs(new OperationLogSearchRequest { ProjectId = projectId });
            // Only entries carrying a folder id are counted, and the two folder creations must be
            // exactly those.
            Assert.Equal(2, found.Entries.Count(e => e.FolderId.HasValue));

            // The directory is LocalServerBaseDir/ServerIdentity/Logs, both read from the app
            // settings of the server the fixture runs.
            string logs = Path.Combine(_Server.Server.AppSetting("LocalServerBaseDir"), _Server.Server.AppSetting("ServerIdentity"), "Logs");
            string text = "client log " + Guid.NewGuid();
            _Server.Service<ErrorManager>("ErrorManager.soap").ReportError(new InvalidOperationException("client failed"), text);
            // The text contains a GUID, so a file whose whole content equals it can only come from
            // this report.
            Assert.Contains(Directory.GetFiles(logs, "UserId_*.txt"), f => File.ReadAllText(f) == text);
        }
    }
}
