// Small stand-in for the JIRC library (Jira REST client), written from this project's callers.
using System.Collections.Generic;
using JIRC.Domain;
using Newtonsoft.Json.Linq;

namespace JIRC
{
    /// <summary>
    /// rest/api/2/issuetype, /priority, /resolution and /field.
    /// </summary>
    internal class MetadataRestClient : IMetadataRestClient
    {
        private readonly JiraRestConnection _connection;

        public MetadataRestClient(JiraRestConnection connection)
        {
            _connection = connection;
        }

        public IEnumerable<IssueType> GetIssueTypes()
        {
            List<IssueType> result = new List<IssueType>();
            foreach (JToken json in (JArray)_connection.Get("issuetype"))
            {
                result.Add(JsonParser.ParseIssueType(json));
            }
            return result;
        }

        public IEnumerable<Priority> GetPriorities()
        {
            List<Priority> result = new List<Priority>();
            foreach (JToken json in (JArray)_connection.Get("priority"))
            {
                result.Add(new Priority(JsonParser.GetLong(json, "id") ?? 0, (string)json["name"]));
            }
            return result;
        }

        public IEnumerable<Resolution> GetResolutions()
        {
            List<Resolution> result = new List<Resolution>();
            foreach (JToken json in (JArray)_connection.Get("resolution"))
            {
                result.Add(new Resolution(JsonParser.GetLong(json, "id") ?? 0, (string)json["name"]));
            }
            return result;
        }

        public IEnumerable<Field> GetFields()
        {
            List<Field> result = new List<Field>();
            foreach (JToken json in (JArray)_connection.Get("field"))
            {
                FieldSchema schema = null;
                if (json["schema"] is JObject schemaJson)
                {
                    schema = new FieldSchema((string)schemaJson["type"], (string)schemaJson["custom"], JsonParser.GetLong(schemaJson, "customId"));
                }
                bool custom = json["custom"] != null && (bool)json["custom"];
                result.Add(new Field((string)json["id"], (string)json["name"], custom ? Field.Type.Custom : Field.Type.System, schema));
            }
            return result;
        }
    }
}
