/*
 * Serves dashboards and their widgets on the server side: it reads, lists, creates, updates,
 * deletes, favourites and reorders them. Each public call first loads the dashboard through
 * DashboardNGDataManager and passes it to VerifyDashboardAccess in read or write mode. The owner
 * may do anything, and other users may only read through a matching project share. Changes go
 * through the current NHibernate session, and loaded entities changed in place are written when
 * that session flushes. Widget data comes from a loader class found by reflection from the
 * widget's Type.
 */
using aqua.DashboardNG.Widget.Data;
using aqua.DashboardNG.Widget.Model;
using aqua.DataAccess;
using aqua.DataAccess.DashboardNG.Data;
using aqua.Dto.DashboardNG;
using aqua.Dto.RightsManagement;
using aqua.Exceptions;
using aqua.Utils;
using aqua.Utils.Extensions;
using NHibernate;
using NHibernate.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace aqua.BusinessLogic.ServerSide
{
    using DashboardNG = aqua.Dto.DashboardNG.DashboardNG;
    using ObjectNotFoundException = aqua.Exceptions.ObjectNotFoundException;

    /// <summary>
    /// Static and stateless; every method works on the current NHibernate session.
    /// </summary>
    public class ServerDashboardNGManager
    {
        /// <summary>
        /// Throws ObjectNotFoundException for an unknown Id and PermissionException without read
        /// access; the include flags only decide which lazy collections are filled and whether
        /// widget data is computed.
        /// </summary>
        public static TransferDashboardNG GetDashboard(UserRightsInCustomer userRights, int dashboardId, bool includeWidgets, bool includeShares, bool includeData)
        {
            var dashboard = DashboardNGDataManager.GetDashboardById(dashboardId);
            if (dashboard == null) throw new ObjectNotFoundException($"Dashboard {dashboardId} has not been found.");

            VerifyDashboardAccessThrowException(dashboard, userRights, false);

            var result = new TransferDashboardNG
            {
                Dashboard = dashboard,
                IsFavourite = DashboardNGDataManager.CheckDashboardIsFavourite(userRights.UserId, dashboardId)
            };

            // Computing data walks the widgets, so asking for data implies asking for widgets.
            includeWidgets |= includeData;

            // Forces the lazy collection to load now, so callers get it filled and not as an
            // uninitialized proxy.
            if (includeWidgets)
                NHibernateUtil.Initialize(result.Dashboard.Widgets);

            if (includeShares)
                NHibernateUtil.Initialize(result.Dashboard.ProjectShares);

            if (includeData)
            {
                IList<BaseWidgetData> dataForWidgets = new List<BaseWidgetData>();
                // One data entry per widget, in collection order; a loader that throws aborts the
                // whole call.
                foreach (var dashboardNGWidget in dashboard.Widgets)
                {
                    var data = GetWidgetDataInternal(userRights, dashboardNGWidget);
                    dataForWidgets.Add(data);
                }
                result.Data = dataForWidgets;
            }

            return result;
        }

        /// <summary>
        /// Returns the user's own dashboards plus shared ones that pass the read check, each
        /// flagged with whether the user marked it favourite.
        /// </summary>
        public static IList<TransferDashboardNG> GetDashboardsForUser(UserRightsInCustomer userRights)
        {
            var session = NHibernateHelper.GetCurrentSession();
            var result = new List<DashboardNG>();

            result.AddRange(DashboardNGDataManager.GetOwnDashboards(userRights.UserId));

            // Project Ids come from every assignment, folder-level ones included, so shares of any
            // project the user touches are fetched; VerifyDashboardAccess then applies the
            // stricter rule.
            var projectIds = userRights.ProjectAssignments.Select(pa => pa.ProjectId).Distinct().ToList();

            var projectShared = DashboardNGDataManager.GetDashboardsSharedInProjects(projectIds);
            var globallyShared = DashboardNGDataManager.GetDashboardsSharedGlobally();

            var unionShared = projectShared.Union(globallyShared);
            foreach (var dash in unionShared)
                if (VerifyDashboardAccess(dash, userRights, false))
                    result.Add(dash);

            // A dashboard can be both owned and shared, so repeats are collapsed by Id; the owned
            // copy is kept because own dashboards were added first.
            result = result.GroupBy(dashboard => dashboard.Id).Select(group => group.First()).ToList();

            result.ToList().ForEach(d => NHibernateUtil.Initialize(d.ProjectShares));
            // A set of favourite dashboard Ids gives a cheap lookup per dashboard below.
            var userFavs = new HashSet<int>(DashboardNGDataManager.GetUserDashboardFavourites(userRights.UserId).Select(fav => fav.DashboardNGId));
            return result.Select(d => new TransferDashboardNG { Dashboard = d, IsFavourite = userFavs.Contains(d.Id) }).ToList();
        }

        /// <summary>
        /// Only widget.Id is taken from the argument; the stored widget is reloaded, so the
        /// caller's type and settings are not used to load data.
        /// </summary>
        public static BaseWidgetData GetWidgetData(UserRightsInCustomer userRights, DashboardNGWidget widget)
        {
            // Id 0 marks an unsaved widget, which cannot be stored yet.
            if (widget.Id == 0)
                throw new ObjectNotFoundException("Widget with Id 0 not found.");

            var existingWidget = NHibernateHelper.GetCurrentSession().Get<DashboardNGWidget>(widget.Id);
            if (existingWidget == null)
                throw new ObjectNotFoundException("Widget with Id " + widget.Id.ToString() + " not found.");
            // Access is judged on the dashboard that owns the stored widget.
            var dashboard = DashboardNGDataManager.GetDashboardById(existingWidget.DashboardNGId);
            VerifyDashboardAccessThrowException(dashboard, userRights, false);
            return GetWidgetDataInternal(userRights, existingWidget);
        }

        /// <summary>
        /// The widget must belong to the given dashboard: it is searched in that dashboard's
        /// Widgets, so a widget of another dashboard is reported as not found.
        /// </summary>
        public static TransferDashboardNGWidget GetWidget(UserRightsInCustomer userRights, int dashboardId, int widgetId, bool includeData)
        {
            if (dashboardId == 0)
                throw new ObjectNotFoundException("Dashboard with Id 0 not found.");
            if (widgetId == 0)
                throw new ObjectNotFoundException("Widget with Id 0 not found.");

            var session = NHibernateHelper.GetCurrentSession();
            var dashboardNG = DashboardNGDataManager.GetDashboardById(dashboardId);
            if (dashboardNG == null)
                throw new ObjectNotFoundException("Dashboard with Id " + dashboardId.ToString() + " not found.");

            VerifyDashboardAccessThrowException(dashboardNG, userRights, false);

            var widget = dashboardNG.Widgets.FirstOrDefault(w => w.Id == widgetId);
            if (widget == null)
                throw new ObjectNotFoundException("Widget with Id " + widgetId.ToString() + " not found.");

            // Data stays null when not requested.
            var data = includeData ? GetWidgetDataInternal(userRights, widget) : null;

            return new TransferDashboardNGWidget { Widget = widget, Data = data };
        }

        /// <summary>
        /// Builds the loader's full type name from widget.Type; for example Type "Sample" looks up
        /// "aqua.DataAccess.DashboardNG.Data.SampleWidgetDataLoader" in the assembly that defines
        /// IWidgetDataLoader. A new instance is made each call through its parameterless
        /// constructor.
        /// </summary>
        private static BaseWidgetData GetWidgetDataInternal(UserRightsInCustomer userRights, DashboardNGWidget widget)
        {
            var loaderName = string.Format("aqua.DataAccess.DashboardNG.Data.{0}WidgetDataLoader", widget.Type);
            var loaderType = typeof(IWidgetDataLoader).Assembly.GetType(loaderName);
            var loader = loaderType.GetConstructor(new System.Type[] { }).Invoke(new object[] { }) as IWidgetDataLoader;

            // The loader receives the widget's project, folder and recursive flag together with
            // the DataSpecification from its model.
            var model = widget.GetModel();
            return loader.GetWidgetData(widget.Id, userRights, widget.ProjectId, widget.FolderId, widget.Recursive, model.DataSpecification);
        }

        /// <summary>
        /// Access rule: the owner may read and write; anyone else may only read, and only if at
        /// least one project share matches the user. A share with no project matches everyone if it
        /// has no role, or users holding that role in any assignment. A share with a project needs
        /// a project-level assignment (FolderId 0) to that project, and the share role, if set,
        /// must equal the assigned role.
        /// </summary>
        private static bool VerifyDashboardAccess(DashboardNG dashboardNG, UserRightsInCustomer userRights, bool writeAccess)
        {
            if (dashboardNG.Owner.Id == userRights.UserId)
                return true; // everything allowed for dashboard owner

            if (writeAccess)
                return false; //when not dashboard owner no writes allowed

            // Only project-level assignments count for project-specific shares; ToDictionary
            // throws if a project has two such assignments.
            var projectsWithAssignedRoles = userRights.ProjectAssignments.Where(pa => pa.FolderId == 0)
                .ToDictionary(pa => pa.ProjectId, pa => pa.Role.Id);
            // For shares without a project, roles from every assignment count, folder-level ones
            // included.
            var allUserRoles = new HashSet<int>(userRights.ProjectAssignments.Select(pua => pua.Role.Id).Distinct());

            foreach (var ps in dashboardNG.ProjectShares) // iterate over shared project entries
            {
                if (!ps.ProjectId.HasValue) // share with all projects - without specific role
                {
                    if (!ps.RoleId.HasValue)
                        return true;
                    else if (allUserRoles.Contains(ps.RoleId.Value)) // if role specified - check if user have any projects with this role
                        return true;
                    // A role-limited share the user does not match does not deny access; later
                    // shares are still checked.
                    continue;
                }

                if (projectsWithAssignedRoles.ContainsKey(ps.ProjectId.Value)) // check if project with specific role assignment
                {
                    // Example: share ProjectId 5, RoleId 3; a project-level assignment to project
                    // 5 with role 3 grants access, while role 4 skips this share.
                    var assignedRoleId = projectsWithAssignedRoles[ps.ProjectId.Value];
                    if (ps.RoleId.HasValue)
                        if (ps.RoleId.Value != assignedRoleId)
                            continue;

                    return true;
                }
            }
            // Also reached when the dashboard has no shares, so a non-owner sees nothing.
            return false;
        }

        private static void VerifyDashboardAccessThrowException(DashboardNG dashboardNG, UserRightsInCustomer userRights, bool writeAccess)
        {
            if (!VerifyDashboardAccess(dashboardNG, userRights, writeAccess))
                throw new PermissionException("Not permitted to see this dashboard.");
        }

        /// <summary>
        /// Expects a wholly new dashboard: Id 0, non-null Widgets and ProjectShares, and no child
        /// with a non-zero Id. The owner is always the caller and both dates use local server time.
        /// </summary>
        public static DashboardNG CreateDashboard(UserRightsInCustomer userRights, DashboardNG dashboard)
        {
            var session = NHibernateHelper.GetCurrentSession();
            if (dashboard.Id != 0)
                throw new ArgumentException("Dashboard with Id:0 is expected here.");

            if (dashboard.Widgets == null)
                throw new ArgumentException("When creating new dashboard Widgets collection is required (even empty).");

            if (dashboard.Widgets.Any(w => w.Id != 0))
                throw new ArgumentException("Cannot create dashboard with existing widgets");

            if (dashboard.ProjectShares == null)
                throw new ArgumentException("When creating new dashboard ProjectShares collection is required (even empty)");

            if (dashboard.ProjectShares.Any(w => w.Id != 0))
                throw new PermissionException("Cannot create dashboard with existing project shares");

            // Child rows are saved before the dashboard that refers to them.
            dashboard.Widgets.ToList().ForEach(w => session.Save(w));

            dashboard.ProjectShares.ToList().ForEach(ps => session.Save(ps));

            dashboard.DateCreated = DateTime.Now;
            dashboard.LastModified = DateTime.Now;
            // Load returns a reference by Id without reading the user row.
            dashboard.Owner = session.Load<aqua.Dto.User>(userRights.UserId);

            session.Save(dashboard); // saving main object relies on cascade save.

            return dashboard;
        }

        /// <summary>
        /// Needs write access, so only the owner can update. A null Widgets or ProjectShares leaves
        /// that collection untouched, while a non-null one replaces it completely; Title and Size
        /// are always copied.
        /// </summary>
        public static DashboardNG UpdateDashboard(UserRightsInCustomer userRights, DashboardNG dashboard)
        {
            var session = NHibernateHelper.GetCurrentSession();
            if (dashboard.Id == 0)
                throw new ArgumentException("Dashboard with Id!=0 is expected here.");

            var existingDashboard = DashboardNGDataManager.GetDashboardById(dashboard.Id);
            if (existingDashboard == null)
                throw new ObjectNotFoundException(string.Format("Dashabord {0} has not been found.", dashboard.Id));
            VerifyDashboardAccessThrowException(existingDashboard, userRights, true);

            if (dashboard.Widgets != null)
            {
                // If the helper returns false, the call fails before any child is saved.
                if (!CollectionsUtil.VerifyPersistedCollectionExclusiveUpdate(existingDashboard.Widgets, dashboard.Widgets))
                    throw new ArgumentException("Found widgets not belonging to current dashboard");

                // New widgets get Ids first; existing ones are merged so the instances placed on
                // the stored dashboard are the session's own.
                dashboard.Widgets.Where(w => w.Id == 0).ToList().ForEach(w => session.Save(w));
                dashboard.Widgets = dashboard.Widgets.Select(w => w.Id == 0 ? w : session.Merge(w)).ToList();
            }

            if (dashboard.ProjectShares != null)
            {
                if (!CollectionsUtil.VerifyPersistedCollectionExclusiveUpdate(existingDashboard.ProjectShares, dashboard.ProjectShares))
                    throw new ArgumentException("Found project shares not belonging to current dashboard");

                dashboard.ProjectShares.Where(ps => ps.Id == 0).ToList().ForEach(ps => session.Save(ps));
                dashboard.ProjectShares = dashboard.ProjectShares.Select(ps => ps.Id == 0 ? ps : session.Merge(ps)).ToList();
            }

            existingDashboard.Title = dashboard.Title;
            existingDashboard.Size = dashboard.Size;


            if (dashboard.Widgets != null)
            {
                // Clearing and re-adding makes the stored collection match the request; widgets
                // left out of the request leave the dashboard.
                existingDashboard.Widgets.Clear();
                dashboard.Widgets.ToList().ForEach(w => existingDashboard.Widgets.Add(w));
            }

            if (dashboard.ProjectShares != null)
            {
                existingDashboard.ProjectShares.Clear();
                dashboard.ProjectShares.ToList().ForEach(ps => existingDashboard.ProjectShares.Add(ps));
            }

            existingDashboard.LastModified = DateTime.Now;
            session.SaveOrUpdate(existingDashboard); // saving main object relies on cascade save.

            return existingDashboard;
        }

        /// <summary>
        /// Owner only. The dashboard's favourite rows are deleted before the dashboard itself.
        /// </summary>
        public static void DeleteDashboard(UserRightsInCustomer userRights, int dashboardId)
        {
            var session = NHibernateHelper.GetCurrentSession();
            var dashboard = DashboardNGDataManager.GetDashboardById(dashboardId);
            if (dashboard == null)
                throw new ObjectNotFoundException(string.Format("Dashboard {0} has not been found.", dashboardId));
            VerifyDashboardAccessThrowException(dashboard, userRights, true);
            foreach (var fav in DashboardNGDataManager.GetDashboardFavouritesByDashboardId(dashboardId))
                session.Delete(fav);
            session.Delete(dashboard);
        }

        /// <summary>
        /// The target dashboard comes from widget.DashboardNGId. Access is checked before the Id,
        /// so a non-owner gets PermissionException whatever the widget.
        /// </summary>
        public static DashboardNGWidget AddWidgetInDashboard(UserRightsInCustomer userRights, DashboardNGWidget widget)
        {
            var session = NHibernateHelper.GetCurrentSession();
            var dashboard = DashboardNGDataManager.GetDashboardById(widget.DashboardNGId);
            if (dashboard == null)
                throw new ObjectNotFoundException(string.Format("Dashabord {0} has not been found.", widget.DashboardNGId));
            VerifyDashboardAccessThrowException(dashboard, userRights, true);

            if (widget.Id != 0)
                throw new PermissionException("Cannot add persisted widget");

            // Saved first so the widget has an Id when added to the collection.
            session.SaveOrUpdate(widget);
            dashboard.Widgets.Add(widget);
            // The dashboard is not saved here; the change is written when the session flushes.
            dashboard.LastModified = DateTime.Now;

            return widget;
        }

        /// <summary>
        /// The widget must already be in the dashboard named by its DashboardNGId. Merge copies its
        /// state onto the stored instance, and that instance is returned.
        /// </summary>
        public static DashboardNGWidget UpdateWidget(UserRightsInCustomer userRights, DashboardNGWidget widget)
        {
            var session = NHibernateHelper.GetCurrentSession();
            var dashboard = DashboardNGDataManager.GetDashboardById(widget.DashboardNGId);
            if (dashboard == null)
                throw new ObjectNotFoundException(string.Format("Dashabord {0} has not been found.", widget.DashboardNGId));
            VerifyDashboardAccessThrowException(dashboard, userRights, true);

            if (dashboard.Widgets.FirstOrDefault(w => w.Id == widget.Id) == null)
                throw new ObjectNotFoundException(string.Format("Widget {0} has not been found.", widget.Id));

            var result = session.Merge(widget);
            dashboard.LastModified = DateTime.Now;

            return result;
        }

        /// <summary>
        /// The widget is looked up first, and its DashboardNGId selects the dashboard whose owner
        /// may delete it.
        /// </summary>
        public static void DeleteWidget(UserRightsInCustomer userRights, int widgetId)
        {
            var session = NHibernateHelper.GetCurrentSession();
            var widget = DashboardNGDataManager.GetDashboardWidgetById(widgetId);
            if (widget == null)
                throw new ObjectNotFoundException(string.Format("Widget {0} has not been found.", widgetId));
            var dashboard = DashboardNGDataManager.GetDashboardById(widget.DashboardNGId);
            if (dashboard == null)
                throw new ObjectNotFoundException(string.Format("Dashabord {0} has not been found.", widget.DashboardNGId));
            VerifyDashboardAccessThrowException(dashboard, userRights, true);

            dashboard.Widgets.Remove(widget);
            dashboard.LastModified = DateTime.Now;
            session.SaveOrUpdate(dashboard);
        }

        /// <summary>
        /// Read access is enough to mark or unmark a favourite.
        /// </summary>
        public static void SetDashboardFavourite(UserRightsInCustomer userRights, int dashboardId, bool isFavourite)
        {
            var dashboard = DashboardNGDataManager.GetDashboardById(dashboardId);
            if (dashboard == null)
                throw new ObjectNotFoundException(string.Format("Dashabord {0} has not been found.", dashboardId));
            VerifyDashboardAccessThrowException(dashboard, userRights, false);
            DashboardNGDataManager.SetDashboardFavourite(userRights.UserId, dashboardId, isFavourite);
        }

        /// <summary>
        /// Takes a bare user Id and performs no rights check; favourites of every owned dashboard
        /// go before the dashboard.
        /// </summary>
        public static void DeleteUserDashboards(int userId)
        {
            var session = NHibernateHelper.GetCurrentSession();
            var ownDashboards = DashboardNGDataManager.GetOwnDashboards(userId);
            if (ownDashboards.Count == 0)
                return;
            foreach (var dashboard in ownDashboards)
            {
                DashboardNGDataManager.GetDashboardFavouritesByDashboardId(dashboard.Id).ToList()
                    .ForEach(fav => session.Delete(fav));
                session.Delete(dashboard);
            }
        }

        /// <summary>
        /// Requires at least as many entries as widgets, unique Ids that each exist in the
        /// dashboard, and unique positions at most count - 1. Together these mean one entry per
        /// widget. Example: widgets 10, 11, 12 with [(12,0),(10,1),(11,2)] end up ordered 12, 10,
        /// 11.
        /// </summary>
        public static void ReorderWidgets(UserRightsInCustomer userRights, int dashboardId, IList<DashboardNGReorderWidget> reorderWidgets )
        {
            var session = NHibernateHelper.GetCurrentSession();
            var dashboard = DashboardNGDataManager.GetDashboardById(dashboardId);
            if (dashboard == null)
                throw new ObjectNotFoundException(string.Format("Dashabord {0} has not been found.", dashboardId));
            VerifyDashboardAccessThrowException(dashboard, userRights, true);

            if (reorderWidgets.Count < dashboard.Widgets.Count)
                throw new ReorderWidgetsException(ReorderWidgetsExceptionType.NewPositionsOnList, null);

            var widgetIds = reorderWidgets.Select(w => w.WidgetId).ToList();
            var newPositions = reorderWidgets.Select(w => w.NewPosition).ToList();

            // Positions are compared with the list's own length, so 3 entries allow positions up
            // to 2.
            if (newPositions.Max() > newPositions.Count - 1)
                throw new ReorderWidgetsException(ReorderWidgetsExceptionType.InvalidPositionOnList, new List<int>() { newPositions.Max() });

            if (newPositions.HasDuplicate())
                throw new ReorderWidgetsException(ReorderWidgetsExceptionType.DuplicatedPositionOnList, newPositions.GetDuplicates());
            if (widgetIds.HasDuplicate())
                throw new ReorderWidgetsException(ReorderWidgetsExceptionType.DuplicatedWidgetIdOnList, widgetIds.GetDuplicates());

            // Sorting by NewPosition gives the order in which widgets are added back.
            reorderWidgets = reorderWidgets.OrderBy(wn => wn.NewPosition).ToList();

            // Copy taken before Clear, because afterwards this list is the only place to find the
            // widgets.
            var widgets = dashboard.Widgets.ToList();

            dashboard.Widgets.Clear();
            foreach (var rw in reorderWidgets)
            {
                var widget = widgets.Where(w => w.Id == rw.WidgetId).FirstOrDefault();
                if(widget == null)
                    throw new ReorderWidgetsException(ReorderWidgetsExceptionType.WidgetIdNotInDashboard, new List<int> { rw.WidgetId });
                dashboard.Widgets.Add(widget);
            }

            dashboard.LastModified = DateTime.Now;
            session.SaveOrUpdate(dashboard);
        }
    }
}
