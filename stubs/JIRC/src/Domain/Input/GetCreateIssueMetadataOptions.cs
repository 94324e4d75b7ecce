// Small stand-in for the JIRC library (Jira REST client), written from this project's callers.
using System.Collections.Generic;

namespace JIRC.Domain.Input
{
    /// <summary>
    /// The filter of a rest/api/2/issue/createmeta request: expansions, issue type names or ids,
    /// project keys or ids.
    /// </summary>
    public class GetCreateIssueMetadataOptions
    {
        public GetCreateIssueMetadataOptions(IEnumerable<string> expandos, IEnumerable<string> issueTypeNames, IEnumerable<long> issueTypeIds,
            IEnumerable<string> projectKeys, IEnumerable<long> projectIds)
        {
            Expandos = expandos;
            IssueTypeNames = issueTypeNames;
            IssueTypeIds = issueTypeIds;
            ProjectKeys = projectKeys;
            ProjectIds = projectIds;
        }

        public IEnumerable<string> Expandos { get; }

        public IEnumerable<string> IssueTypeNames { get; }

        public IEnumerable<long> IssueTypeIds { get; }

        public IEnumerable<string> ProjectKeys { get; }

        public IEnumerable<long> ProjectIds { get; }
    }
}
