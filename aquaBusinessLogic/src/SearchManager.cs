using System;
using System.Collections.Generic;
using aqua.Dto;
using aqua.Dto.Interfaces;
using aqua.Dto.Agile;
using aqua.Dto.ProcessEngine;
using aqua.Dto.Requirements;
using aqua.Dto.RightsManagement;
using aqua.Dto.TestCases;
using aqua.Exceptions;
using aqua.Interfaces;
using aqua.BusinessLogic.ServerSide;
using aqua.DataAccess;
using aqua.DataAccess.NHibernateSupport;
using aqua.Remoting;

namespace aqua.BusinessLogic
{
    /// <summary>
    /// Bo for search actions
    /// </summary>
    [ExposeRemoting(SoapUrl = "SearchManager.soap")]
    public class SearchManager : MarshalByRefObject, ISearchManager
    {
        /// <summary>
        /// standard constructor
        /// </summary>
        public SearchManager()
        {
        }

        /// <summary>
        /// searches baseObjects in directories with ids in the array for the searchString
        /// </summary>
        /// <param name="_searchTerms">the searchterms</param>
        /// <param name="_searchIds">the IDs to search in projects / directories</param>
        /// <param name="_specifiedObjects">the specific objects to search in</param>
        /// <param name="_objectTypes">type of objects</param>
        /// <param name="_projectFolderId">search in directory with id</param>
        /// <param name="_projectId">search in project with id</param>
        /// <param name="_recursive">should we search recursive</param>
        /// <param name="_propertiesByObjectType">the properties that must exist in the result</param>
        /// <param name="_searchDiscussion">should we search in the discussions?</param>
        /// <returns>a list of baseObject</returns>
        public IList<aquaBaseObject> Search(string[] _searchTerms, int[] _searchIds, IdTypeHolder[] _specifiedObjects, ObjectType[] _objectTypes, int _projectFolderId, int _projectId, bool _recursive, Dictionary<ObjectType, List<string>> _propertiesByObjectType, bool _searchDiscussion)
        {
            // No check for search rights is required:
            // Projects where user is allowed to view Projects AND to view content
            // or directories AND view content will be found.

            // Objects of the above created types in searched projects/directories that
            // are hidden (isPublic = 0 and owner != user and user != administrator and
            // root != user and root != administrator) will not be found or shown.

            UserRightsInCustomer userRightsInCustomer = ServerRightsManager.GetUserRightsInCustomer();
            // we can only search the objectType where we have the rights to access
            _objectTypes = ServerSide.Util.ObjectTypeHelper.FilterObjectTypes(_objectTypes, userRightsInCustomer, _projectId, _projectFolderId);

            // The object types were already narrowed to those the user may access, so the query
            // only looks at permitted types.
            using (new ReadOnlySessionScope())
            {
                List<aquaBaseObject> list = SearchDataManager.Search(_searchTerms, _searchIds, _specifiedObjects, _projectFolderId, _projectId, _recursive, _objectTypes, _propertiesByObjectType, _searchDiscussion);

                // Type filtering alone does not cover each object's project and folder, so every
                // hit is checked again against that combination. The returned order is kept.
                List<aquaBaseObject> allowedObjects = new List<aquaBaseObject>();
                foreach (aquaBaseObject aquaBaseObject in list)
                {
                    if (userRightsInCustomer.AllowViewContent(aquaBaseObject.ProjectId, aquaBaseObject.ProjectFolderId, aquaBaseObject.ObjectType) == PermissionCheckResult.Allowed)
                    {
                        allowedObjects.Add(aquaBaseObject);
                    }
                }
                // Notification info is fetched only for the objects the user may see, for the
                // current user, inside the same read-only scope.
                NotificationDataManager.FetchNotificationInfo(allowedObjects, userRightsInCustomer.UserId);

                return allowedObjects;
            }
        }

    }
}
