using System.Collections.Generic;
using NHibernate;
using NHibernate.Criterion;
using aqua.Dto;

namespace aqua.DataAccess {
    public class DefectDataManager {
        /// <summary>
        /// A simple log4net logger for use by this class
        /// </summary>
        private static log4net.ILog _Log = log4net.LogManager.GetLogger ( typeof ( DefectDataManager ) );

        #region Constructors

        /// <summary>
        /// private constructor; this class has only static members.
        /// </summary>
        private DefectDataManager () {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets a Defect by id
        /// </summary>
        /// <param name="_id">The Id of the Defect to find</param>
        /// <returns>The found Defect or null if no Defect with the given Id is found</returns>
        public static Defect GetDefectById ( int _id ) {
            // Eagerly fetches Owner in the same query, so it can be read without a second round
            // trip.
            Defect defect = NHibernateHelper.GetCurrentSession ()
                .CreateCriteria ( typeof ( Defect ) )
                .Add ( Restrictions.Eq ( nameof ( Defect.Id ), _id ) )
                .Fetch ( SelectMode.Fetch, "Owner" ).UniqueResult<Defect> ();

            // Mind maps are only initialised for a found defect; a missing defect returns null.
            if ( defect != null ) {
                MindMapDataManager.InitializeMindMaps ( defect );
            }

            return defect;
        }

        /// <summary>
        /// Gets a Defect by field value
        /// </summary>
        /// <param name="_projectId">The Id of the Project containing the Defect to find</param>
        /// <param name="_fieldName">The name of the Defect field to test</param>
        /// <param name="_fieldValue">The value of the Defect field being searched for</param>
        /// <returns>The found Defect or null if no Defect is found for the given filter criteria.</returns>
        public static Defect GetDefectByFieldValue ( int _projectId, string _fieldName, object _fieldValue ) {
            // Build a statement accordingly
            IList<Defect> defects = NHibernateHelper.GetCurrentSession ()
                .CreateCriteria <Defect> ()
                .Add ( Restrictions.Eq ( _fieldName, _fieldValue ) )
                .Add ( Restrictions.Eq ( "ProjectId", _projectId ) )
                .Add ( Restrictions.Eq ( "InRecycleBin", false ) )
                .AddOrder ( Order.Asc ( "Id" ) )
                .Fetch ( SelectMode.Fetch, "Owner" )
                .List<Defect> ();

            // In case duplicates are found, log a warning
            if ( defects.Count > 1 ) {
                // Duplicates are only logged; the lowest-id match is still returned.
                _Log.WarnFormat ( "More than one defect found for {0}={1} in project {2}", _fieldName, _fieldValue, _projectId );
            }

            // If any leftover, return the first of them
            if ( defects.Count > 0 ) {
                // The ascending order on Id makes this the oldest matching defect, for example id
                // 12 ahead of id 40.
                return defects [ 0 ];
            }

            // No match returns null; defects in the recycle bin never match.
            return null;
        }

        #endregion Public Methods
    }
}
