/*
 * Holds the options for fetching test job executions in one project: the user's rights, folder
 * scope, the archive and statistics switches, filter text, sort and paging.
 */
using aqua.DataFetch;
using aqua.Dto;
using aqua.Dto.RightsManagement;
using System.Collections.Generic;

namespace aqua.DataAccess.DataFetch
{
  public class TestJobExecutionDataFetchParameters
  {
    public UserRightsInCustomer UserRightsInCustomer { get; set; }

    public int ProjectId { get; set; }

    public int FolderId { get; set; }

    public bool Recursive { get; set; }

    public bool IncludeArchived { get; set; }

    public bool IncludeStatistics { get; set; }

    public string Filter { get; set; }

    public IList<DataFetchSortInfo> Sort { get; set; }

    public int? FirstResult { get; set; }

    public int? MaxResults { get; set; }

    public TestJobExecutionDataFetchParameters(UserRightsInCustomer _userRightsInCustomer, int _projectId)
    {
      UserRightsInCustomer = _userRightsInCustomer;
      ProjectId = _projectId;

      // Defaults are folder 0, no recursion, no archived items or statistics, and an empty filter;
      // sort and paging stay null.
      FolderId = 0;
      Recursive = false;
      IncludeArchived = false;
      IncludeStatistics = false;
      Filter = string.Empty;
      Sort = null;
      FirstResult = null;
      MaxResults = null;
    }
  }
}
