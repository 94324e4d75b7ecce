/*
 * Server-side remoting entry point for the project-bound dashboards and the shared chart gallery.
 * Every public method gets the caller's rights from ServerRightsManager and uses them for an
 * access check, for the user id, or for both, before DashboardDataManager reads or writes any
 * dashboard data. Reads run inside a ReadOnlySessionScope. Writes run inside a
 * ReadWriteSessionScope and persist only when its Commit is reached. Chart data is built only for
 * content projects, and any other project type raises InvalidOperationException. Dashboard
 * definitions belong to one user and one project. Gallery charts are either public or owned by the
 * user who saved them, and favourite marks are stored apart from the charts.
 */
using System;
using System.Collections.Generic;
using aqua.Dto;
using aqua.Dto.Dashboard;
using aqua.Dto.RightsManagement;
using aqua.Dto.Tree;
using aqua.Exceptions;
using aqua.BusinessLogic.ServerSide;
using aqua.DataAccess;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess.DataFetch;
using aqua.Interfaces;
using aqua.Remoting;
using aqua.Dto.UserView;
using aqua.BusinessLogic.ServerSide.Objects;

namespace aqua.BusinessLogic {
	/// <summary>
	/// Publishes the manager over remoting at this SOAP URL. Deriving from MarshalByRefObject means
	/// remote callers talk to this server instance through a proxy instead of receiving a copy.
	/// </summary>
	[ExposeRemoting(SoapUrl="DashboardManager.soap")]
	public class DashboardManager : MarshalByRefObject, IDashboardManager {
		/// <summary>
		/// Computes one chart for a folder of a content project. The project type is read in its
		/// own read-only session before rights are checked. A project the user cannot access raises
		/// PermissionException, while a missing view right on the chart's object type only yields
		/// an EmptyChartData. The fetch info built from the object type, project, folder and
		/// recursion flag defines which objects DashboardDataManager evaluates.
		/// </summary>
		public ChartData GetChartData(ChartDefinition _definition, int _projectId, int _folderId, RecursiveOperation _recursive) {

			// Validation oin Permissions
			ProjectType projectType;
			using (new ReadOnlySessionScope())
				projectType = ProjectDataManager.GetProjectById(_projectId, false).ProjectType;
			UserRightsInCustomer rightsInCustomer = ServerRightsManager.GetUserRightsInCustomer();

			if (!rightsInCustomer.AllowProjectAccess(_projectId))
				throw new PermissionException("Project " + _projectId.ToString() + " is not accessible for user " + rightsInCustomer.UserId.ToString(), PermissionCheckResult.PermissionDenied);

			// Permissions OK, get data

			switch (projectType) {
				case ProjectType.ProjectTypeContent:
						if (rightsInCustomer.AllowViewContentAnySubfolder(_projectId, _folderId, _definition.ObjectType) != PermissionCheckResult.Allowed)
						return new EmptyChartData(EmptyChartDataReason.Unknown);

						using (new ReadOnlySessionScope()) {
							bool considerRights = true;
							IDataFetchProjectInfo dataFetchProjectInfo = BaseObjectDataFetchManagerAccessor.PrepareDataFetchProjectInfo(_definition.ObjectType,
									_projectId,
									_folderId,
									_recursive == RecursiveOperation.Recursively,
									rightsInCustomer
								);
							return DashboardDataManager.GetChartData(_definition, rightsInCustomer.UserId, dataFetchProjectInfo, considerRights);
					}
				default:
					throw new InvalidOperationException("ProjectType " + projectType.ToString() + "is not supported!");
			}
		}

		/// <summary>
		/// Saves the given DashboardDefinition.
		/// </summary>
		public DashboardDefinition SaveDashboardDefinition(DashboardDefinition _dd) {
			// The owner is always taken from the caller's rights and overwrites any UserId sent by
			// the client, so a definition is saved only for the current user.
			UserRightsInProject rightsInProject = ServerRightsManager.GetUserRightsInProject(_dd.ProjectId);
			_dd.UserId = rightsInProject.UserId;
			// A zero ProjectId is rejected. A zero Id, by contrast, skips the ownership check
			// below.
			if (_dd.ProjectId == 0) {
				throw new ArgumentException("ProjectId must not be zero");
			}

			using (ReadWriteSessionScope session = new ReadWriteSessionScope()) {
				if (_dd.Id != 0) {
					DashboardDefinition retrieved = DashboardDataManager.GetDashboardDefinition(_dd.Id);
					// The stored row must match both the project and the caller. Example: a client
					// that sends Id 7 belonging to another user's dashboard gets a
					// PermissionException, because retrieved.UserId differs from the id set above.
					if (retrieved.ProjectId != _dd.ProjectId || retrieved.UserId != _dd.UserId) {
						throw new PermissionException("Not allowed to change dashboard definitions", PermissionExceptionType.PermissionError);
					}
					// Evicts the instance just loaded, so SaveOrUpdate on the client's object with
					// the same Id does not clash with a second copy already held by the session.
					session.Session.Clear();
				}
				session.SaveOrUpdate(_dd);
				session.Commit();
				return _dd;
			}
		}

		/// <summary>
		/// Returns the caller's dashboard for a project, creating and storing a default one on
		/// first access to a content project. It can also fill ChartData for the visible chart
		/// cells. A read-write session is used because the default may be inserted, and it is
		/// committed even when nothing was created.
		/// </summary>
		public DashboardDefinition GetDashboardDefinitionForProject(int _projectId, int _folderId, RecursiveOperation _recursive, bool _fetchChartData) {
			// Validation on Permissions
			UserRightsInCustomer rightsInCustomer = ServerRightsManager.GetUserRightsInCustomer();
			if (!rightsInCustomer.AllowProjectAccess(_projectId))
				throw new PermissionException("Project " + _projectId.ToString() + " is not accessible for user " + rightsInCustomer.UserId.ToString(), PermissionCheckResult.PermissionDenied);

			// check if given project has been of type that corresponds to the received request object
			ProjectType projectType;
			using (new ReadOnlySessionScope())
				projectType = ProjectDataManager.GetProjectById(_projectId, false).ProjectType;

			bool considerRights = true;

			using (ReadWriteSessionScope session = new ReadWriteSessionScope()) {
				DashboardDefinition dashboardDefinition = DashboardDataManager.GetDashboardDefinitionForUserProject(rightsInCustomer.UserId, _projectId);
				if (dashboardDefinition == null) {
					switch (projectType) {
						case ProjectType.ProjectTypeContent:
							dashboardDefinition = DashboardDefinition.CreateDefault();
							dashboardDefinition.ProjectId = _projectId;
							dashboardDefinition.UserId = rightsInCustomer.UserId;
							session.SaveOrUpdate(dashboardDefinition);
							// The new definition is read back through the same lookup used for
							// existing dashboards, so both paths return an object obtained the
							// same way.
							dashboardDefinition = DashboardDataManager.GetDashboardDefinitionForUserProject(rightsInCustomer.UserId, _projectId);
							break;
						default:
							throw new InvalidOperationException("ProjectType " + projectType.ToString() + "is not supported!");
					}
				}
				if (_fetchChartData) {
					// ChartData is indexed [column, row] and sized to the full configured grid.
					// The loops stop at the smaller of the configured and visible counts, so cells
					// outside the visible area stay null. Example: with 3 columns configured and 2
					// visible, columns 0 and 1 are filled and column 2 stays null.
					dashboardDefinition.ChartData = new ChartData[dashboardDefinition.ChartsColumns, dashboardDefinition.ChartsRows];
					for (int column = 0; column < dashboardDefinition.ChartsColumns && column < dashboardDefinition.GetVisibleColumnCount(); column++) {
						for (int row = 0; row < dashboardDefinition.ChartsRows && row < dashboardDefinition.GetVisibleRowCount(); row++) {
							// Empty slots get no entry. A slot whose object type the user may not
							// view gets an EmptyChartData, so one forbidden chart does not make
							// the whole dashboard fail.
							if (dashboardDefinition.Charts[column, row] != null) {
								switch (projectType) {                                    
									case ProjectType.ProjectTypeContent:
										if (rightsInCustomer.AllowViewContentAnySubfolder(_projectId, _folderId, dashboardDefinition.Charts[column, row].ObjectType) != PermissionCheckResult.Allowed)
											dashboardDefinition.ChartData[column, row] = new EmptyChartData(EmptyChartDataReason.Unknown);
										else {
											IDataFetchProjectInfo dataFetchProjectInfo = BaseObjectDataFetchManagerAccessor.PrepareDataFetchProjectInfo(dashboardDefinition.Charts[column, row].ObjectType,
													_projectId,
													_folderId,
													_recursive == RecursiveOperation.Recursively,
													rightsInCustomer
												);
											dashboardDefinition.ChartData[column, row] = DashboardDataManager.GetChartData(dashboardDefinition.Charts[column, row], rightsInCustomer.UserId, dataFetchProjectInfo, considerRights);
										}
										break;
									default:
										throw new InvalidOperationException("ProjectType " + projectType.ToString() + "is not supported!");
								}
							}
						}
					}
				}
				session.Commit();
				return dashboardDefinition;
			}
		}

		/// <summary>
		/// Lists the project's gallery charts for the caller and flags those in the caller's
		/// favourites. Matching is a nested scan, so its cost grows with favourites times charts. A
		/// favourite whose chart is not in the list is ignored.
		/// </summary>
		public System.Collections.Generic.IList<GalleryChartDefinition> GetGalleryChartsForProject(Int32 _projectId) {
			UserRightsInProject userRights = ServerRightsManager.GetUserRightsInProject(_projectId);

			using (new ReadOnlySessionScope()) {
				IList<GalleryChartDefinition> charts = DashboardDataManager.GetGalleryChartsForProject(_projectId, userRights.UserId);

				foreach (var favoriteChart in DashboardDataManager.GetFavoriteChartsPerProject(_projectId, userRights.UserId)) {
					foreach (var chart in charts) {
						if (chart.Id == favoriteChart.GalleryChartDefinitionId) {
							chart.IsFavorite = true;
						}
					}
				}
				return charts;
			}
		}

		public int SaveChartInGallery(GalleryChartDefinition _chartDefinition) {
			UserRightsInProject rightsInProject;
			// ServerPublishableManager decides whether the caller may save this chart, using the
			// stored chart from GetChartById and the publish and edit-public rights given as
			// lambdas. The rights returned through out are not used further here.
			ServerPublishableManager.CheckIfAllowedToSavePublishableElement(
				_chartDefinition,
				DashboardDataManager.GetChartById,
				rights => rights.AllowDAChartPublish(),
				rights => rights.AllowDAChartEditPublic(),
				out rightsInProject);

			using (ReadWriteSessionScope session = new ReadWriteSessionScope()) {
				// A public chart must not depend on a private user view. If it references one, the
				// caller must own that view. The view's filter expression and display text are
				// then copied into the chart and the reference is dropped, so other users see the
				// same filter without access to the view.
				if (_chartDefinition.IsPublic && _chartDefinition.UserViewId.HasValue) {
					var filter = UserViewDataManager.GetUserViewById(_chartDefinition.UserViewId.Value);
					if (filter != null && !filter.IsPublic) {
						if (filter.OwnerId != ServerRightsManager.GetCurrentUserID()) {
							throw new PermissionException("Not allowed to use user view " + _chartDefinition.UserViewId.Value.ToString(), PermissionExceptionType.PermissionError);
						}
						var filterData = UserViewFilterData.FromXml(filter.FilterXml);

						_chartDefinition.UserViewId = null;
						_chartDefinition.FilterExpression = filterData.Expression;
						_chartDefinition.FilterDisplay = filterData.DisplayText;
					}
				}

				// Private charts are always stamped with the current user as owner. Public charts
				// keep the OwnerId sent by the client.
				if (!_chartDefinition.IsPublic) {
					_chartDefinition.OwnerId = ServerRightsManager.GetCurrentUserID();
				}
				int id = DashboardDataManager.SaveChart(_chartDefinition);
				session.Commit();
				return id;

			}
		}

		/// <summary>
		/// Needs only view rights on the chart. The favourite mark is per user and uses the chart's
		/// stored ProjectId, not a value sent by the client.
		/// </summary>
		public void SetAsFavorite(Int32 _chartId, Boolean _isFavorite) {
			UserRightsInProject rightsInProject;
			ServerPublishableManager.CheckIfAllowedToViewPublishableElement(_chartId,
				DashboardDataManager.GetChartById,
				out rightsInProject);

			using (ReadWriteSessionScope session = new ReadWriteSessionScope()) {
				GalleryChartDefinition chart = DashboardDataManager.GetChartById(_chartId);
				if (_isFavorite) {
					DashboardDataManager.EnsureChartFavorite(chart.ProjectId, ServerRightsManager.GetCurrentUserID(), chart.Id);
				}
				else {
					DashboardDataManager.EnsureChartNotFavorite(chart.ProjectId, ServerRightsManager.GetCurrentUserID(), chart.Id);
				}
				session.Commit();
			}
		}

		public void DeleteChartInGallery(Int32 _chartId) {
			UserRightsInProject rightsInProject;
			ServerPublishableManager.CheckIfAllowedToDeletePublishableElement(_chartId,
				DashboardDataManager.GetChartById,
				rights => rights.AllowDAChartEditPublic(),
				out rightsInProject);

			// References to the chart and favourites pointing to it are removed before the chart
			// itself, all in one committed session, so no favourite row is left pointing to a
			// deleted chart.
			using (ReadWriteSessionScope session = new ReadWriteSessionScope()) {
				DashboardDataManager.ClearGalleryChartReferences(_chartId);
				DashboardDataManager.DeleteGalleryChartFavoritesByChart(_chartId);
				DashboardDataManager.DeleteChartInGallery(_chartId);
				session.Commit();
			}
		}
	}
}
