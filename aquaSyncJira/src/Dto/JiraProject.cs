/*
 * A project's id, key and name with its issue types. JiraCreateMeta.GetIssueType searches these by
 * key.
 */
using System.Collections.Generic;

namespace aqua.SyncJira.Dto
{
    public class JiraProject
    {
        public string id { get; set; }
        public string key { get; set; }
        public string name { get; set; }
        public List<JiraIssuetype> issuetypes { get; set; }
    }
}
