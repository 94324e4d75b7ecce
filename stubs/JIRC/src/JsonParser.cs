// Small stand-in for the JIRC library (Jira REST client), written from this project's callers.
using System.Globalization;
using JIRC.Domain;
using Newtonsoft.Json.Linq;

namespace JIRC
{
    /// <summary>
    /// Reads the Jira JSON shapes shared by several resources.
    /// </summary>
    internal static class JsonParser
    {
        /// <summary>
        /// Jira sends ids as strings ("10000") in most resources and as numbers in some.
        /// </summary>
        public static long? GetLong(JToken json, string name)
        {
            JToken value = json[name];
            if (value == null || value.Type == JTokenType.Null)
            {
                return null;
            }
            long result;
            return long.TryParse(value.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : (long?)null;
        }

        public static IssueType ParseIssueType(JToken json)
        {
            return new IssueType(GetLong(json, "id"), (string)json["name"], json["subtask"] != null && (bool)json["subtask"], (string)json["description"]);
        }

        public static BasicComponent ParseComponent(JToken json)
        {
            return new BasicComponent(GetLong(json, "id") ?? 0, (string)json["name"]);
        }

        public static JiraVersion ParseVersion(JToken json)
        {
            return new JiraVersion(GetLong(json, "id"), (string)json["name"]);
        }
    }
}
