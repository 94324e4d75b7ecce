/*
 * Turns project and folder selections into fetch descriptors after checking what the user may
 * view, then has a BaseObjectDataFetchManager count and load matching objects, or group info,
 * through the current NHibernate session. The single-project and multi-project entry points all
 * convert their input to ProjectFolderHolder pairs, and GetItemsInProject and GetItemsInProjects
 * both run through the list overload of GetItemsInProject. Projects the user cannot see are
 * dropped rather than rejected, and if none remain an empty result comes back without any query.
 * Interface members only forward to static members of the same name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Globalization;

using aqua.Dto;
using aqua.Dto.Interfaces;
using aqua.Dto.RightsManagement;
using aqua.Utils;

using aqua.DataFetch;

namespace aqua.DataAccess.DataFetch
{
    /// <summary>
    /// The explicit interface implementations carry no logic of their own, so behaviour changes
    /// belong in the static methods they forward to.
    /// </summary>
    public class BaseObjectDataFetchManagerAccessor : IBaseObjectDataFetchManagerAccessor
    {
        BaseObjectDataFetchResult IBaseObjectDataFetchManagerAccessor.GetItemsInProject(
            ObjectType objectType,
            CultureInfo cultureInfo,
            IUserRightsInCustomer userRightsInCustomer,
            int projectId,
            int folderId,
            bool recursive,
            bool includeArchived,
            string filter,
            IList<DataFetchSortInfo> sort,
            int? firstResult,
            int? maxResults
            )
        {
            return GetItemsInProject(
                objectType,
                cultureInfo,
                userRightsInCustomer,
                projectId,
                folderId,
                recursive,
                includeArchived,
                filter, sort,
                firstResult,
                maxResults
                );
        }

        /// <summary>
        /// Wraps the single project/folder pair in a one-element array and sends it through the
        /// list overload, so the rights checks and error logging are shared with the multi-project
        /// path; folder 0 is treated as the project root by PrepareDataFetchProjectInfo.
        /// </summary>
        public static BaseObjectDataFetchResult GetItemsInProject(
            ObjectType _objectType,
            CultureInfo _cultureInfo,
            IUserRightsInCustomer _userRightsInCustomer,
            int _projectId,
            int _folderId,
            bool _recursive,
            bool _includeArchived,
            string _filter,
            IList<DataFetchSortInfo> _sort,
            int? _firstResult,
            int? _maxResults
            )
        {
            // ist mit einen Projekt im Projektholder 
            // und GetItemsInProjects sowieso schon redundant

            ProjectFolderHolder[] pfholder = new ProjectFolderHolder[]{
                new ProjectFolderHolder(_projectId, _folderId)
            };

            return GetItemsInProject(
                _objectType,
                _cultureInfo,
                _userRightsInCustomer,
                pfholder,
                _recursive,
                _includeArchived,
                _filter,
                _sort,
                _firstResult,
                _maxResults
                );
        }

        /// <summary>
        /// For each project/folder pair, builds a descriptor via PrepareDataFetchProjectInfo, keeps
        /// only the non-null ones, and if any survive, creates one manager over all of them and
        /// runs a count query and an item query. The paging values are passed into the manager and
        /// also echoed back in the result.
        /// </summary>
        public static BaseObjectDataFetchResult GetItemsInProject(
            ObjectType _objectType, 
            CultureInfo _cultureInfo,
            IUserRightsInCustomer _userRightsInCustomer,
            IList<ProjectFolderHolder> _pfHolders,
            bool _recursive,
            bool _includeArchived,
            string _filter,
            IList<DataFetchSortInfo> _sort,
            int? _firstResult,
            int? _maxResults
            )
        {
            // Declared outside the try so the catch block can still reach the manager and log its
            // state if the failure happens after construction.
            BaseObjectDataFetchManager _bofdManager = null;
            try {
                List<IDataFetchProjectInfo> pfList = new List<IDataFetchProjectInfo>();

                // Statuscheck:
                foreach (var pflistitem in _pfHolders)
                {
                    int projectId = pflistitem.ProjectId;
                    int folderId = pflistitem.FolderId;

                    // A null return means the user lacks view rights for this pair; that pair is
                    // silently skipped instead of failing the whole call.
                    IDataFetchProjectInfo dfpiItem = PrepareDataFetchProjectInfo(
                        _objectType,
                        projectId,
                        folderId,
                        _recursive,
                        _userRightsInCustomer);

                    if (dfpiItem != null)
                    {
                        pfList.Add(dfpiItem);
                    }
                }

                // For example, two projects where neither passes the rights check give an empty
                // list here, so the method returns count 0 with no objects and never touches the
                // session.
                if (pfList.Count == 0)
                {
                    return new BaseObjectDataFetchResult(_firstResult, _maxResults, 0, new List<aquaBaseObject>());
                }

                // eigentliche Action
                _bofdManager = new BaseObjectDataFetchManager(
                    _userRightsInCustomer.UserId,
                    _cultureInfo,
                    _objectType,
                    pfList,
                    _includeArchived,
                    _filter,
                    _sort,
                    _firstResult,
                    _maxResults
                    );


                // Count and items are two separate calls on the same current session, both driven
                // by the same manager configuration; the count goes into the result next to the
                // loaded objects.
                int objectCount = _bofdManager.GetCount(NHibernateHelper.GetCurrentSession());
                IList<aquaBaseObject> objects = _bofdManager.GetItems(NHibernateHelper.GetCurrentSession());

                // Result zurückgeben
                return new BaseObjectDataFetchResult(_firstResult, _maxResults, objectCount, objects);

            } catch (System.NullReferenceException _e) {

                // Fehlermeldung um den serialisierten BaseObjectDataFetchManager erweitern
                _Log.Error(_e);
                // Only a NullReferenceException is handled here; any other exception leaves the
                // method untouched. If the manager already exists, its state is written to the log
                // as JSON compressed to Base64, to help reproduce the query.
                if (_bofdManager != null)
                {
                    try
                    {
                        string compressedcontent = CompressionHelper.CompressStringToBase64(Newtonsoft.Json.JsonConvert.SerializeObject(_bofdManager));
                        _Log.Error(compressedcontent);
                    }
                    catch (Exception _e2)
                    {
                        // A failure while serializing is only logged, so it cannot replace the
                        // original exception.
                        _Log.Error("Exception serializing BaseObjectDataFetchManager", _e2);
                    }
                }

                // Rethrows the caught exception so the caller still sees the failure after
                // logging.
                throw _e;
            }
        }

        public static BaseObjectDataFetchResult GetItemsInProjects(
            ObjectType _objectType,
            CultureInfo _cultureInfo,
            IUserRightsInCustomer _userRightsInCustomer,
            IList<int> _projectIds,
            bool _includeArchived,
            string _filter,
            IList<DataFetchSortInfo> _sort,
            int? _firstResult,
            int? _maxResults
            )
        {
            // Every project id gets folder 0, and recursion is forced on below; for each id the
            // rights check then yields a WholeProjectDataFetchProjectInfo if the root is viewable,
            // otherwise a RecursiveFolderDataFetchProjectInfo limited to permitted folders, or
            // nothing.
            List<ProjectFolderHolder> _pfHolders = _projectIds.Select(id => new ProjectFolderHolder(id, 0)).ToList();
            bool _includeSubfolder = true;

            return GetItemsInProject(
                _objectType,
                _cultureInfo,
                _userRightsInCustomer,
                _pfHolders,
                _includeSubfolder,
                _includeArchived,
                _filter,
                _sort,
                _firstResult,
                _maxResults
                );
        }

        /// <summary>
        /// Repeats the per-pair rights loop for one project/folder pair instead of calling
        /// GetItemsInProject, then asks the manager for group info; no paging values are passed,
        /// and unlike the item path there is no catch block around the query.
        /// </summary>
        public static DataFetchGroupsResult GetGroupInfos(
            ObjectType _objectType,
            CultureInfo _cultureInfo,
            UserRightsInCustomer _userRightsInCustomer,
            int _projectId,
            int _folderId,
            bool _recursive,
            bool _includeArchived,
            string _filter,
            IList<DataFetchSortInfo> _sort
            )
        {
            // mit 1 Projekt

            ProjectFolderHolder[] pfholder = new ProjectFolderHolder[]{
                new ProjectFolderHolder(_projectId, _folderId)
            };

            List<IDataFetchProjectInfo> pfList = new List<IDataFetchProjectInfo>();

            // Statuscheck:
            foreach (var pflistitem in pfholder)
            {
                int projectId = pflistitem.ProjectId;
                int folderId = pflistitem.FolderId;

                IDataFetchProjectInfo tempdfpiItem = PrepareDataFetchProjectInfo(
                    _objectType,
                    projectId,
                    folderId,
                    _recursive,
                    _userRightsInCustomer);

                if (tempdfpiItem != null)
                {
                    pfList.Add(tempdfpiItem);
                }
            }

            if (pfList.Count == 0)
            {
                // Nothing visible yields an empty group list with total 0, again without a query.
                return new DataFetchGroupsResult(new List<DataFetchGroupInfo>(), 0);
            }

            // eigentliche Action
            BaseObjectDataFetchManager _bofdManager = new BaseObjectDataFetchManager(
                _userRightsInCustomer.UserId,
                _cultureInfo,
                _objectType,
                pfList,
                _includeArchived,
                _filter,
                _sort,
                null,
                null);

            return _bofdManager.GetGroupInfo(NHibernateHelper.GetCurrentSession());
        }

        IDataFetchProjectInfo IBaseObjectDataFetchManagerAccessor.PrepareDataFetchProjectInfo(
            ObjectType objectType, 
            int projectId, 
            int folderId, 
            bool recursive, 
            IUserRightsInCustomer userRightsInCustomer)
        {
            return PrepareDataFetchProjectInfo(objectType, projectId, folderId, recursive, userRightsInCustomer);
        }

        /// <summary>
        /// Only PermissionCheckResult.Self counts as granted in every check below; any other value
        /// is treated as denied. ObjectType.Undefined switches each check to its any-type variant.
        /// </summary>
        public static IDataFetchProjectInfo PrepareDataFetchProjectInfo(
            ObjectType _objectType, 
            int _projectId, 
            int _folderId, 
            bool _recursive, 
            IUserRightsInCustomer _userRightsInCustomer)
        {
            IDataFetchProjectInfo result = null;

            // True when the user may view content somewhere in the project, checked with folder 0;
            // without it the project is excluded whatever folder was asked for.
            bool hasRightsIndependentOfType = (_objectType == ObjectType.Undefined) ?
                (_userRightsInCustomer.AllowViewContentAnySubfolderAnyType(_projectId, 0) == PermissionCheckResult.Self) :
                (_userRightsInCustomer.AllowViewContentAnySubfolder(_projectId, 0, _objectType) == PermissionCheckResult.Self) ;

            // True when the user may view content in the project root itself; this decides whether
            // folder 0 can be fetched without per-folder filtering.
            bool hasRightsIndependentOfType2 = (_objectType == ObjectType.Undefined) ?
                (_userRightsInCustomer.AllowViewContentAnyType(_projectId, 0) == PermissionCheckResult.Self) :
                (_userRightsInCustomer.AllowViewContent(_projectId, 0, _objectType) == PermissionCheckResult.Self);


            if (hasRightsIndependentOfType == false)
            {
                result = null;

            } else if ((_folderId == 0) && hasRightsIndependentOfType2)
            {
                // Reached only for folder 0 with root view rights: non-recursive limits the fetch
                // to the root's direct contents, recursive covers the whole project with no folder
                // list.
                if (_recursive == false)
                {
                    // nur im aktuellen wurzolverzeichnis
                    result = new NonRecursiveFolderDataFetchProjectInfo(_projectId, 0);
                }
                else
                {
                    result = new WholeProjectDataFetchProjectInfo(_projectId);
                }

            }
            else
            {

                // Prüfung
                if (_recursive == false)
                {
                    // This branch handles a non-zero folder, or folder 0 when root rights were
                    // denied. Example: folder 0, root denied, non-recursive gives the same check
                    // as hasRightsIndependentOfType2, which was false, so the result is null.
                    bool viewAllowed = (_objectType == ObjectType.Undefined) ?
                        (_userRightsInCustomer.AllowViewContentAnyType(_projectId, _folderId) == PermissionCheckResult.Self) :
                        (_userRightsInCustomer.AllowViewContent(_projectId, _folderId, _objectType) == PermissionCheckResult.Self);

                    if (viewAllowed)
                    {
                        result = new NonRecursiveFolderDataFetchProjectInfo(
                            _projectId,
                            _folderId
                        );
                    }
                    else
                    {
                        result = null;
                    }
                }
                else
                {
                    // rekursiv, also Ordnerberechtigungen auslesen
                    IList<int> foldersHavingViewRight =
                        _userRightsInCustomer.GetFoldersViewContentPermission(_projectId, _objectType);

                    // An empty folder list means no visible folder, so the project is excluded
                    // with null.
                    if (foldersHavingViewRight.Count > 0)
                    {

                        result = new RecursiveFolderDataFetchProjectInfo(
                            _projectId,
                            _folderId,
                            foldersHavingViewRight
                        );
                    }
                    else
                    {
                        result = null;
                    }

                }
            }

            return result;
        }

        /// <summary>
        /// Builds the same descriptor shapes as the overload above but performs no rights checks,
        /// so it never returns null; callers must have checked permissions themselves.
        /// </summary>
        public static IDataFetchProjectInfo PrepareDataFetchProjectInfo(int _projectId, int _folderId, bool _recursive)
        {
            IDataFetchProjectInfo result = null;

            if (_folderId == 0)
            {
                if (_recursive == false)
                {
                    // nur im aktuellen wurzolverzeichnis
                    result = new NonRecursiveFolderDataFetchProjectInfo(_projectId, 0);
                }
                else
                {
                    result = new WholeProjectDataFetchProjectInfo(_projectId);
                }

            }
            else
            {
                if (_recursive == false)
                {
                    result = new NonRecursiveFolderDataFetchProjectInfo(
                        _projectId,
                        _folderId
                    );
                }
                else
                {
                    // The folder list passed here is a one-element int array whose single entry is
                    // 0.
                    result = new RecursiveFolderDataFetchProjectInfo(
                        _projectId,
                        _folderId,
                        new int[1]);
                }
            }

            return result;
        }


        /// <summary>
        /// Used only by the NullReferenceException handler in the list overload of
        /// GetItemsInProject.
        /// </summary>
        private static log4net.ILog _Log =
            log4net.LogManager.GetLogger(typeof(BaseObjectDataFetchManagerAccessor));

    }
}
