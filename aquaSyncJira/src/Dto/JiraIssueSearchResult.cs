/*
 * One page of an issue search: the issues, a schema map, and startAt, maxResults and total as
 * paging counters. The list and the map stay null unless set.
 */
using System.Collections.Generic;

namespace aqua.SyncJira.Dto
{
    public class JiraIssueSearchResult
    {
        private List<JiraIssue> _Issues;
        private Dictionary<string,JiraFieldSchema> _Schema;
        public int startAt { get; set; }
        public int maxResults { get; set; }

        public int total { get; set; }

        public List<JiraIssue> issues
        {
            get { return _Issues; }
            set { _Issues = value; }
        }

        public Dictionary<string, JiraFieldSchema> schema
        {
            get { return _Schema; }
            set { _Schema = value; }
        }
    }
}
