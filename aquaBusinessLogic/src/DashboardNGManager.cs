/*
 * Server-side remoting facade for the newer dashboards and their widgets. Every method follows the
 * same pattern. It fetches the caller's customer-wide rights and requires AllowDAViewAnyProject to
 * be Allowed, otherwise it throws a PermissionException carrying that result. It then opens a
 * session scope and hands the rights and arguments to ServerDashboardNGManager, which does the
 * actual work. Reads run in a ReadOnlySessionScope. Changes run in a ReadWriteSessionScope and
 * call Commit only after the delegated call returns, so an exception skips the Commit.
 */
using System;
using System.Collections.Generic;
using aqua.BusinessLogic.ServerSide;
using aqua.DataAccess.NHibernateSupport;
using aqua.Dto.DashboardNG;
using aqua.Dto.RightsManagement;
using aqua.Exceptions;
using aqua.Interfaces;
using aqua.Remoting;
using aqua.DataAccess;
using aqua.DashboardNG.Widget.Data;

namespace aqua.BusinessLogic {
	/// <summary>
	/// Same remoting exposure as the older dashboard manager, under its own SOAP URL.
	/// </summary>
	[ExposeRemoting(SoapUrl = "DashboardNGManager.soap")]
	public class DashboardNGManager : MarshalByRefObject, IDashboardNGManager {
		#region IDashboardNGManager Members

		/// <summary>
		/// The include flags are passed straight through, so callers can skip loading widgets,
		/// shares or widget data they do not need.
		/// </summary>
		public TransferDashboardNG GetDashboard(Int32 dashboardId, Boolean includeWidgets, Boolean includeShares, Boolean includeData) {

			UserRightsInCustomer rightsInCustomer = ServerRightsManager.GetUserRightsInCustomer();

			var allowedForDashboard = rightsInCustomer.AllowDAViewAnyProject();
			if (allowedForDashboard != PermissionCheckResult.Allowed) {
				throw new PermissionException(allowedForDashboard);
			}

			using (new ReadOnlySessionScope()) {

				return ServerDashboardNGManager.GetDashboard(rightsInCustomer, dashboardId, includeWidgets, includeShares, includeData);

			}
		}

		/// <summary>
		/// Returns whatever ServerDashboardNGManager selects for the caller's rights; no further
		/// filtering happens here.
		/// </summary>
		public IList<TransferDashboardNG> GetDashboardsForUser() {

			UserRightsInCustomer rightsInCustomer = ServerRightsManager.GetUserRightsInCustomer();

			var allowedForDashboard = rightsInCustomer.AllowDAViewAnyProject();
			if (allowedForDashboard != PermissionCheckResult.Allowed) {
				throw new PermissionException(allowedForDashboard);
			}

			using (new ReadOnlySessionScope()) {
				return ServerDashboardNGManager.GetDashboardsForUser(rightsInCustomer);
			}
		}

		/// <summary>
		/// A zero Id creates a new dashboard and any other Id updates an existing one. Either way,
		/// the result is wrapped together with the caller's favourite flag for it, looked up in the
		/// same session before Commit.
		/// </summary>
		public TransferDashboardNG SaveDashboard(aqua.Dto.DashboardNG.DashboardNG dashboard) {

			UserRightsInCustomer rightsInCustomer = ServerRightsManager.GetUserRightsInCustomer();

			var allowedForDashboard = rightsInCustomer.AllowDAViewAnyProject();
			if (allowedForDashboard != PermissionCheckResult.Allowed) {
				throw new PermissionException(allowedForDashboard);
			}

			using (ReadWriteSessionScope session = new ReadWriteSessionScope()) {

				// Runs inside the write scope but before any change, so a null or empty Title
				// throws before anything is written.
				if (String.IsNullOrEmpty(dashboard.Title)) {
					throw new ArgumentConsistencyException("The Title for the dashboard is not set", "Title");
				}

				aqua.Dto.DashboardNG.DashboardNG newDashboard = null;

				if (dashboard.Id == 0) {
					newDashboard = ServerDashboardNGManager.CreateDashboard(rightsInCustomer, dashboard);
				}
				else {
					newDashboard = ServerDashboardNGManager.UpdateDashboard(rightsInCustomer, dashboard);
				}

				// Uses the Id of the returned dashboard, not of the argument, which is zero for a
				// new dashboard.
				Boolean isDashboardFavourite = DashboardNGDataManager.CheckDashboardIsFavourite(rightsInCustomer.UserId, newDashboard.Id);
				session.Commit();
				var transferDashboard = new TransferDashboardNG() { Dashboard = newDashboard, IsFavourite = isDashboardFavourite };

				return transferDashboard;

			}
		}

		public void DeleteDashboard(Int32 dashboardId) {

			UserRightsInCustomer rightsInCustomer = ServerRightsManager.GetUserRightsInCustomer();

			var allowedForDashboard = rightsInCustomer.AllowDAViewAnyProject();
			if (allowedForDashboard != PermissionCheckResult.Allowed) {
				throw new PermissionException(allowedForDashboard);
			}

			using (ReadWriteSessionScope session = new ReadWriteSessionScope()) {
				ServerDashboardNGManager.DeleteDashboard(rightsInCustomer, dashboardId);
				session.Commit();
			}
		}

		/// <summary>
		/// Takes the widget object itself rather than an id, so data is computed from the widget
		/// settings the client supplies, in a read-only session.
		/// </summary>
		public BaseWidgetData GetWidgetData(DashboardNGWidget widget) {
			UserRightsInCustomer rightsInCustomer = ServerRightsManager.GetUserRightsInCustomer();

			var allowedForDashboard = rightsInCustomer.AllowDAViewAnyProject();
			if (allowedForDashboard != PermissionCheckResult.Allowed) {
				throw new PermissionException(allowedForDashboard);
			}
			
			using (new ReadOnlySessionScope()) {

				return ServerDashboardNGManager.GetWidgetData(rightsInCustomer, widget);
			}	

		}

		/// <summary>
		/// The widget is addressed by both dashboard id and widget id. includeData is passed on to
		/// decide whether its data is loaded too.
		/// </summary>
		public TransferDashboardNGWidget GetWidget(Int32 dashboardId, Int32 widgetId, Boolean includeData) {

			UserRightsInCustomer rightsInCustomer = ServerRightsManager.GetUserRightsInCustomer();

			var allowedForDashboard = rightsInCustomer.AllowDAViewAnyProject();
			if (allowedForDashboard != PermissionCheckResult.Allowed) {
				throw new PermissionException(allowedForDashboard);
			}

			using (new ReadOnlySessionScope()) {
				return ServerDashboardNGManager.GetWidget(rightsInCustomer, dashboardId, widgetId, includeData);
			}
		}

		/// <summary>
		/// Returns the widget as ServerDashboardNGManager produced it, and only after the Commit
		/// has succeeded.
		/// </summary>
		public DashboardNGWidget AddWidgetInDashboard(DashboardNGWidget widget) {
			UserRightsInCustomer rightsInCustomer = ServerRightsManager.GetUserRightsInCustomer();

			var allowedForDashboard = rightsInCustomer.AllowDAViewAnyProject();
			if (allowedForDashboard != PermissionCheckResult.Allowed) {
				throw new PermissionException(allowedForDashboard);
			}

			using (ReadWriteSessionScope session = new ReadWriteSessionScope()) {
				DashboardNGWidget newWidget = ServerDashboardNGManager.AddWidgetInDashboard(rightsInCustomer, widget);
				session.Commit();
				return newWidget;
			}
		}

		public DashboardNGWidget UpdateWidget(DashboardNGWidget widget) {
			UserRightsInCustomer rightsInCustomer = ServerRightsManager.GetUserRightsInCustomer();

			var allowedForDashboard = rightsInCustomer.AllowDAViewAnyProject();
			if (allowedForDashboard != PermissionCheckResult.Allowed) {
				throw new PermissionException(allowedForDashboard);
			}

			using (ReadWriteSessionScope session = new ReadWriteSessionScope()) {
				DashboardNGWidget updatedWidget = ServerDashboardNGManager.UpdateWidget(rightsInCustomer, widget);
				session.Commit();
				return updatedWidget;
			}

		}

		/// <summary>
		/// Deletion by id only; any check that the widget may be removed by this user is left to
		/// ServerDashboardNGManager, which receives the rights.
		/// </summary>
		public void DeleteWidget(int widgetId) {
			UserRightsInCustomer rightsInCustomer = ServerRightsManager.GetUserRightsInCustomer();

			var allowedForDashboard = rightsInCustomer.AllowDAViewAnyProject();
			if (allowedForDashboard != PermissionCheckResult.Allowed) {
				throw new PermissionException(allowedForDashboard);
			}

			using (ReadWriteSessionScope session = new ReadWriteSessionScope()) {
				ServerDashboardNGManager.DeleteWidget(rightsInCustomer, widgetId);
				session.Commit();
			}
		}

		/// <summary>
		/// The favourite flag is set or cleared for the caller identified by the rights object.
		/// </summary>
		public void SetDashboardFavourite(int dashboardId, bool isFavourite) {
			UserRightsInCustomer rightsInCustomer = ServerRightsManager.GetUserRightsInCustomer();

			var allowedForDashboard = rightsInCustomer.AllowDAViewAnyProject();
			if (allowedForDashboard != PermissionCheckResult.Allowed) {
				throw new PermissionException(allowedForDashboard);
			}

			using (ReadWriteSessionScope session = new ReadWriteSessionScope()) {
				ServerDashboardNGManager.SetDashboardFavourite(rightsInCustomer, dashboardId, isFavourite);
				session.Commit();
			}
		}

		/// <summary>
		/// All new positions are applied in one write session. Either the whole reorder is
		/// committed, or an exception skips the Commit for every position.
		/// </summary>
		public void ReorderWidgets(Int32 dashboardId, IList<DashboardNGReorderWidget> reorderWidgets) {
			UserRightsInCustomer rightsInCustomer = ServerRightsManager.GetUserRightsInCustomer();

			var allowedForDashboard = rightsInCustomer.AllowDAViewAnyProject();
			if (allowedForDashboard != PermissionCheckResult.Allowed) {
				throw new PermissionException(allowedForDashboard);
			}

			using (ReadWriteSessionScope session = new ReadWriteSessionScope()) {
				ServerDashboardNGManager.ReorderWidgets(rightsInCustomer, dashboardId, reorderWidgets);
				session.Commit();
			}
		}

		#endregion
	}
}
