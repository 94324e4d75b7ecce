/*
 * Runs the report, report-definition and dashboard services end to end. Each test logs in through
 * the shared server fixture, builds a project with one folder and some requirements through the
 * project and requirement services, and only then fetches service proxies, since Service puts the
 * client's session into the call context. Every project name carries a new Guid because the
 * database outlives a test run, so items from earlier runs never match a check. Results are
 * compared after ordering by name wherever the server's order is not part of what is tested.
 */
using System;
using System.Linq;
using aqua.BusinessLogic;
using aqua.Dto;
using aqua.Dto.Dashboard;
using aqua.Dto.Dashboard.PostProcessor;
using aqua.Dto.Reports;
using aqua.Dto.Reports.Plugins;
using aqua.Dto.Reports.Store;
using aqua.Dto.Requirements;
using aqua.Dto.Tree;
using aqua.Dto.UserView;
using aqua.Exceptions;
using Xunit;

namespace aqua.Tests.Server
{
    /// <summary>
    /// Reports, report definitions under edit lock and dashboards with charts, on items the test
    /// makes through the services, over the desktop client's channel behind the licence check.
    /// </summary>
    [Collection("Server")]
    public class ReportsAndDashboardsTest
    {
        /// <summary>
        /// One fixture instance serves every class in the Server collection, so all these tests
        /// share one server and one database.
        /// </summary>
        private readonly ServerFixture _Server;

        public ReportsAndDashboardsTest(ServerFixture _server)
        {
            _Server = _server;
        }

        /// <summary>A new project with a folder and a requirement per name; returns project and folder id.</summary>
        private Tuple<int, int> CreateProjectWithRequirements(string _projectName, params string[] _names)
        {
            var projects = _Server.Service<ProjectManager>("ProjectManager.soap");
            var requirements = _Server.Service<RequirementManager>("RequirementManager.soap");
            int projectId = projects.CreateProject(_projectName, 0, false, false).ProjectId;
            int folderId = projects.CreateProjectFolder(new ProjectFolder { ProjectId = projectId, Name = "Folder" });
            // With no names the project holds only its empty folder, as the report-definition test
            // uses it.
            foreach (string name in _names)
            {
                // Every requirement goes into the same folder, so a recursive read from the
                // project or folder reaches all of them.
                requirements.SaveRequirement(new Requirement { Name = name, ProjectId = projectId, ProjectFolderId = folderId }, true);
            }
            return Tuple.Create(projectId, folderId);
        }

        [Fact]
        public void ReportListsTheItemsOfTheProjects()
        {
            Assert.True(_Server.Login());
            // Two projects are needed so the report has to combine ProjectId with the extra
            // ProjectIds list.
            int first = CreateProjectWithRequirements("Report A " + Guid.NewGuid(), "Login works", "Logout works").Item1;
            int second = CreateProjectWithRequirements("Report B " + Guid.NewGuid(), "Search works").Item1;
            var reports = _Server.Service<ReportManager>("ReportManager.soap");

            // Recursive with a RequirementOptions instance asks for a requirement section, which
            // must hold both requirements of the first project and the one of the second.
            var options = new ReportOptions { ProjectId = first, ProjectIds = new[] { second }, Recursive = true, RequirementOptions = new RequirementReportOptions() };
            Report report = reports.GetReport(options);

            Assert.Equal(new[] { "Login works", "Logout works", "Search works" }, report.RequirementReport.Requirements.Select(r => r.Requirement.Name).OrderBy(n => n));
            // The report's author must be the fixture's user, who made the login.
            Assert.Equal(ServerFixture.UserName, report.CreatedBy.UserName);
            // Adding a folder id to options that span several projects must make GetReport throw
            // ArgumentException.
            options.FolderId = 1;
            Assert.Throws<ArgumentException>(() => reports.GetReport(options));
        }

        [Fact]
        public void ReportDefinitionEditedUnderLockShowsWhoLockedIt()
        {
            Assert.True(_Server.Login());
            int projectId = CreateProjectWithRequirements("Report definitions " + Guid.NewGuid()).Item1;
            var reports = _Server.Service<ReportManager>("ReportManager.soap");
            foreach (string name in new[] { "Weekly", "Monthly" })
            {
                // Two definitions are made so the final list shows the edit renamed only one of
                // them.
                reports.SaveReportDefinition(new ReportDefinition { ProjectId = projectId, Name = name, Definition = new byte[] { 1, 2 } }, false);
            }
            ReportDefinitionInfo weekly = reports.GetReportDefinitions(projectId).Single(d => d.Name == "Weekly");

            // Entering edit mode takes the lock. The locking user's full name is built from the
            // FirstName and Surname that HostedServer.AddUser writes, Test and User.
            reports.StartReportDefinitionEditMode(weekly.Id);
            ReportDefinitionLockingStatus status = reports.GetReportDefinitionLockingStatus(weekly.Id);
            Assert.True(status.LockedForEdit);
            Assert.Equal("Test User", status.LockingUserFullName);
            // The lock blocks deletion even for the user who holds it.
            Assert.Throws<ObjectLockedException>(() => reports.DeleteReportDefinition(weekly.Id));

            ReportDefinition edited = reports.GetReportDefinition(weekly.Id);
            edited.Name = "Weekly, edited";
            edited.Definition = new byte[] { 3 };
            // Saving with true must release the lock, as the next check shows.
            reports.SaveReportDefinition(edited, true);

            Assert.False(reports.GetReportDefinitionLockingStatus(weekly.Id).LockedForEdit);
            // The stored definition bytes are replaced by the new ones, not merged with the old.
            Assert.Equal(new byte[] { 3 }, reports.GetReportDefinition(weekly.Id).Definition);
            Assert.Equal(new[] { "Monthly", "Weekly, edited" }, reports.GetReportDefinitions(projectId).Select(d => d.Name).OrderBy(n => n));
        }

        [Fact]
        public void DashboardKeepsItsChartsInTheirCells()
        {
            Assert.True(_Server.Login());
            var created = CreateProjectWithRequirements("Dashboard " + Guid.NewGuid(), "Export works", "Import works");
            var dashboards = _Server.Service<DashboardManager>("DashboardManager.soap");

            // The last argument is false here and true in the second read below, which is the read
            // whose ChartData the test inspects.
            DashboardDefinition dashboard = dashboards.GetDashboardDefinitionForProject(created.Item1, created.Item2, RecursiveOperation.Recursively, false);
            // Charts is a two-dimensional grid. Filling cells (0,0) and (1,1) leaves (0,1) empty,
            // which lets the test show that an unset cell reads back as null.
            dashboard.Charts[0, 0] = new DashboardChartDefinition { Title = "By status", ObjectType = ObjectType.Requirement, GroupByProperty = "Status" };
            dashboard.Charts[1, 1] = new DashboardChartDefinition { Title = "By owner", ObjectType = ObjectType.Requirement, GroupByProperty = "Owner" };
            dashboards.SaveDashboardDefinition(dashboard);

            DashboardDefinition read = dashboards.GetDashboardDefinitionForProject(created.Item1, created.Item2, RecursiveOperation.Recursively, true);
            Assert.Equal("By status", read.Charts[0, 0].Title);
            Assert.Equal("By owner", read.Charts[1, 1].Title);
            Assert.Null(read.Charts[0, 1]);
            foreach (ChartData data in new[] { read.ChartData[0, 0], read.ChartData[1, 1] })
            {
                // Each chart groups the same two requirements, so whatever the status or owner
                // grouping yields, its counts must add up to 2.
                Assert.Equal(2, ((OneDimensionalChartData)data).Data.Sum(e => e.Count));
            }

            // A chart is removed by nulling its cell and saving the whole dashboard again.
            // ChartData is cleared first.
            read.Charts[1, 1] = null;
            read.ChartData = null;
            dashboards.SaveDashboardDefinition(read);
            Assert.Null(dashboards.GetDashboardDefinitionForProject(created.Item1, created.Item2, RecursiveOperation.Recursively, false).Charts[1, 1]);

            // The earlier dashboard object is reused with project id 0, and any exception type
            // counts as the expected refusal.
            dashboard.ProjectId = 0;
            Assert.ThrowsAny<Exception>(() => dashboards.SaveDashboardDefinition(dashboard));
        }

        [Fact]
        public void GalleryChartByMonthKeepsItsScale()
        {
            Assert.True(_Server.Login());
            var created = CreateProjectWithRequirements("Month chart " + Guid.NewGuid(), "Created A", "Created B");
            var dashboards = _Server.Service<DashboardManager>("DashboardManager.soap");
            // The chart groups requirements by their creation date and belongs to the logged-in
            // user.
            var chart = new GalleryChartDefinition { ProjectId = created.Item1, OwnerId = _Server.Service<UserManager>("UserManager.soap").GetCurrentUserId(), ObjectType = ObjectType.Requirement, GroupByProperty = "DateCreatedDateTime" };
            // The scale is stored as a string, keyed by the enum member's name, in
            // AdditionalOptions.
            chart.AdditionalOptions[ChartSwitch.GroupByScale.ToString()] = ChartScaleDateTime.Month.ToString();
            dashboards.SaveChartInGallery(chart);

            GalleryChartDefinition read = dashboards.GetGalleryChartsForProject(created.Item1).Single();
            Assert.Equal("Month", read.GetAdditionalOptionValue(ChartSwitch.GroupByScale.ToString()));
            // Both requirements were created during this run, so grouping by month yields a single
            // bucket that holds both of them.
            OneDimensionalDataElement month = ((OneDimensionalChartData)dashboards.GetChartData(read, created.Item1, created.Item2, RecursiveOperation.Recursively)).Data.Single();
            // A month bucket's value is the first day of that month, here computed from today's
            // date.
            Assert.Equal(new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1), month.Value);
            Assert.Equal(2, month.Count);
        }
    }
}
