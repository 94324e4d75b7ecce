using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using aqua.Dto.DashboardNG;
using aqua.DataAccess.NHibernateSupport;
using aqua.Exceptions;
using aqua.DataAccess.Util;

namespace aqua.DataAccess {
    public class DashboardNGDataManager {
        /// <summary>
        /// A simple log4net logger for use by this class
        /// </summary>
        private static log4net.ILog _Log = log4net.LogManager.GetLogger ( typeof ( DashboardNGDataManager ) );


        /// <summary>
        /// Retrieves a DashboardNG by its unique id.
        /// </summary>
        /// <param name="dashboardId"></param>
        /// <returns></returns>
        public static aqua.Dto.DashboardNG.DashboardNG GetDashboardById ( int dashboardId ) {
            // Returns null when no dashboard has this id; NHibernate throws if the query yields
            // more than one row.
            return NHibernateHelper
                .GetCurrentSession ()
                .QueryOver<aqua.Dto.DashboardNG.DashboardNG> ()
                .Where ( dash => dash.Id == dashboardId )
                .SingleOrDefault ();
        }

        /// <summary>
        /// Retrieves a DashboardNGWidget by its unique id.
        /// This widget is used as instance widget in a concrete dashboard.
        /// </summary>
        /// <param name="widgetId"></param>
        /// <returns></returns>
        public static DashboardNGWidget GetDashboardWidgetById ( int widgetId ) {
            // Returns null when no widget has this id.
            return NHibernateHelper
                .GetCurrentSession ()
                .QueryOver<DashboardNGWidget> ()
                .Where ( w => w.Id == widgetId )
                .SingleOrDefault ();
        }

        /// <summary>
        /// Retrieves all DashboardNGs that a user owns.
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public static IList<aqua.Dto.DashboardNG.DashboardNG> GetOwnDashboards ( int userId ) {
            // Filters on the owner's id through the Owner reference; returns an empty list, never
            // null, when the user owns no dashboards.
            return NHibernateHelper
                .GetCurrentSession ()
                .QueryOver<aqua.Dto.DashboardNG.DashboardNG> ()
                .Where ( dash => dash.Owner.Id == userId )
                .List ();
        }

        /// <summary>
        /// Retrieves true if user marked dashboard as favourite.
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="dashboardId"></param>
        /// <returns></returns>
        public static bool CheckDashboardIsFavourite ( int userId, int dashboardId ) {
            // Lists every match rather than using SingleOrDefault, so duplicate favourite rows do
            // not throw here.
            IList<DashboardNGFavourite> favourites = NHibernateHelper
                .GetCurrentSession ()
                .QueryOver<DashboardNGFavourite> ()
                .Where ( fav => ( fav.UserId == userId) && ( fav.DashboardNGId == dashboardId ) )
                .List ();

            // Only exactly one row counts as favourite: zero rows or duplicate rows for the same
            // user and dashboard both give false.
            return favourites.Count == 1;
        }

        /// <summary>
        /// Retrieves all DashboardNGFavourite items belonging to a specific user.
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public static IList<DashboardNGFavourite> GetUserDashboardFavourites ( int userId ) {
            // Returns an empty list when the user has no favourites.
            return NHibernateHelper
                .GetCurrentSession ()
                .QueryOver<DashboardNGFavourite> ()
                .Where ( fav => ( fav.UserId == userId ) )
                .List ();
        }

        /// <summary>
        /// Retrieves all DashboardNGFavourite items belonging to a specific dashboard.
        /// </summary>
        /// <param name="dashboardId"></param>
        /// <returns></returns>
        public static IList<DashboardNGFavourite> GetDashboardFavouritesByDashboardId ( int dashboardId ) {
            // Returns an empty list when nobody has marked the dashboard as favourite.
            return NHibernateHelper
                .GetCurrentSession ()
                .QueryOver<DashboardNGFavourite> ()
                .Where ( fav => ( fav.DashboardNGId == dashboardId ) )
                .List ();
        }

        /// <summary>
        /// Marks or unmark a dashboard as favourite for the user.
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="dashboardId"></param>
        /// <param name="isFavourite"></param>
        public static void SetDashboardFavourite ( int userId, int dashboardId, bool isFavourite ) {
            // One session serves both the lookup and the save or delete, so the change is tracked
            // in the same unit of work.
            ISession session = NHibernateHelper.GetCurrentSession ();

            // SingleOrDefault throws if duplicate rows already exist for this user and dashboard.
            var favourite = session
                .QueryOver<DashboardNGFavourite> ()
                .Where ( fav => ( fav.UserId == userId ) && ( fav.DashboardNGId == dashboardId ) )
                .SingleOrDefault ();

            // Calling with the state already in place does nothing, so repeated calls never add a
            // second row.
            if ( isFavourite ) {
                if ( favourite == null ) {
                    // mark as favourite if necessary
                    DashboardNGFavourite newFavourite = new DashboardNGFavourite {
                        DashboardNGId = dashboardId,
                        UserId = userId,
                        Id = 0
                    };

                    // Id 0 marks the object as new for SaveOrUpdate, so it is inserted rather than
                    // updated.
                    session.SaveOrUpdate ( newFavourite );
                }
            }
            else {
                // Unmarking a dashboard that is not a favourite is a no-op.
                if ( favourite != null ) {
                    // unmark as favourite if necessary
                    session.Delete ( favourite );
                }
            }
        }

        /// <summary>
        /// Retrieves all dashboards shared with the given projects.
        /// </summary>
        /// <param name="projectIds"></param>
        /// <returns></returns>
        public static IList<aqua.Dto.DashboardNG.DashboardNG> GetDashboardsSharedInProjects ( IList<int> projectIds ) {
            // Both queries below run on this one session.
            ISession session = NHibernateHelper.GetCurrentSession ();

            // Query all DashboardNGShareProjects with the given ProjectIds and select the DashboardNGIds from them
            IList<DashboardNGShareProject> shareProjectConnections = InClauseHelper.RetrieveWithInClause (
                projectIds,
                ( IList<int> partialIds ) => session.QueryOver<DashboardNGShareProject> ()
                    .AndRestrictionOn ( ps => ps.ProjectId ).IsInG ( partialIds )
                        .List ()
                );
            // Distinct stops a dashboard shared with several of the given projects from being
            // loaded twice; for example links (7,p1) and (7,p2) give the single id 7.
            IList<int> dashboardIds = shareProjectConnections
                .Select ( ps => ps.DashboardNGId )
                .Distinct ()
                .ToList ();

            // Query all DashboardNGs with the Id being in the list of DashboardNGIds from above
            return InClauseHelper.RetrieveWithInClause ( dashboardIds, ( IList<int> partialIds ) =>
                session
                .QueryOver<aqua.Dto.DashboardNG.DashboardNG> ()
                .AndRestrictionOn ( d => d.Id ).IsInG ( partialIds )
                    .List () );
        }

        /// <summary>
        /// Retrieves all dashboards shared with all projects; this applies if a user specifies "All projects" in the dashboard settings.
        /// </summary>
        /// <returns></returns>
        public static IList<aqua.Dto.DashboardNG.DashboardNG> GetDashboardsSharedGlobally () {
            // A share link with a null ProjectId stands for sharing with all projects.
            ISession session = NHibernateHelper.GetCurrentSession ();

            // Query all DashboardNGShareProjects without a pairedProjectId and select the DashboardNGIds from them
            IList<DashboardNGShareProject> shareProjectConnections = session.QueryOver<DashboardNGShareProject> ().AndRestrictionOn ( ps => ps.ProjectId ).IsNull ().List ();
            // Distinct removes repeated ids when a dashboard has more than one global share link.
            var dashboardIds = shareProjectConnections
                .Select ( ps => ps.DashboardNGId )
                .Distinct ()
                .ToList ();

            // When no global share links exist, the id list is empty.
            return InClauseHelper.RetrieveWithInClause (
                dashboardIds,
                ( IList<int> partialIds )
                => session.QueryOver<aqua.Dto.DashboardNG.DashboardNG> ()
                    .AndRestrictionOn ( d => d.Id ).IsInG ( partialIds )
                        .List () );
        }
    }
} // namespace aqua.DataAccess
