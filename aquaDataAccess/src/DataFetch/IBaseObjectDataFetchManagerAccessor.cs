/*
 * Declares how items of one type are fetched from a project folder with filter, sort and paging,
 * and how the project part that limits such a fetch is prepared.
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
    /// Fetches the items of a project folder with filter, sort and paging.
    /// </summary>
    public interface IBaseObjectDataFetchManagerAccessor
    {
        /// <summary>
        /// Rights and culture come with each call rather than with the accessor; both paging bounds
        /// are nullable ints.
        /// </summary>
        BaseObjectDataFetchResult GetItemsInProject( ObjectType objectType, CultureInfo cultureInfo, IUserRightsInCustomer userRightsInCustomer, int projectId, int folderId, bool recursive, bool includeArchived, string filter, IList<DataFetchSortInfo> sort, int? firstResult, int? maxResults );
        /// <summary>
        /// The returned project part supplies the HQL condition on project and folders for a fetch.
        /// </summary>
        IDataFetchProjectInfo PrepareDataFetchProjectInfo( ObjectType objectType, int projectId, int folderId, bool recursive, IUserRightsInCustomer userRightsInCustomer);
    }
}
