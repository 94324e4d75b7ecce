// Small stand-in for the JIRC library (Jira REST client), written from this project's callers.
using System;
using System.Collections.Generic;
using JIRC.Domain;
using Newtonsoft.Json.Linq;

namespace JIRC
{
    /// <summary>
    /// rest/api/2/project and rest/api/2/project/{key}.
    /// </summary>
    internal class ProjectRestClient : IProjectRestClient
    {
        private readonly JiraRestConnection _connection;

        public ProjectRestClient(JiraRestConnection connection)
        {
            _connection = connection;
        }

        public IEnumerable<BasicProject> GetAllProjects()
        {
            List<BasicProject> result = new List<BasicProject>();
            foreach (JToken json in (JArray)_connection.Get("project"))
            {
                result.Add(new BasicProject((string)json["key"], JsonParser.GetLong(json, "id") ?? 0, (string)json["name"]));
            }
            return result;
        }

        public Project GetProject(string key)
        {
            JToken json = _connection.Get("project/" + Uri.EscapeDataString(key));
            List<BasicComponent> components = new List<BasicComponent>();
            if (json["components"] is JArray componentArray)
            {
                foreach (JToken component in componentArray)
                {
                    components.Add(JsonParser.ParseComponent(component));
                }
            }
            List<JiraVersion> versions = new List<JiraVersion>();
            if (json["versions"] is JArray versionArray)
            {
                foreach (JToken version in versionArray)
                {
                    versions.Add(JsonParser.ParseVersion(version));
                }
            }
            return new Project((string)json["key"], JsonParser.GetLong(json, "id") ?? 0, (string)json["name"], components, versions);
        }
    }
}
