/*
 * JiraIssuetypeInfo holds an issue type's id, name, description and subtask flag. JiraIssuetype
 * adds a map of field metadata for that type.
 */
using RestSharp;
using System.Collections.Generic;

namespace aqua.SyncJira.Dto
{
    public class JiraIssuetype : JiraIssuetypeInfo
    {
        public Dictionary<string, JiraFieldMeta> fields { get; set; }
    }

    public class JiraIssuetypeInfo
    {
        public string id { get; set; }
        public string description { get; set; }
        public string name { get; set; }
        public bool subtask { get; set; }
    }
}
