/*
 * User data read from loosely typed JSON maps. FromJson handles one map and FromJsonArray an
 * array, and JiraComment uses FromJson for its author fields.
 */
using RestSharp;
using System;
using System.Collections.Generic;

namespace aqua.SyncJira.Dto
{
    public class JiraUser
    {
        public string accountId { get; set; }

        public string name { get; set; }

        public string emailAddress { get; set; }

        public string displayName { get; set; }

        /// <summary>
        /// Returns null unless the input is a Dictionary&lt;string,object&gt;. Each of the four
        /// keys is optional, and a missing key or a non-string value leaves that property null.
        /// </summary>
        public static JiraUser FromJson(Object _json)
        {
            Dictionary<String, Object> jObject = _json as Dictionary<String, Object>;
            if (jObject != null)
            {
                JiraUser _result = new JiraUser();
                if (jObject.ContainsKey("accountId"))
                    _result.accountId = jObject["accountId"] as string;

                if (jObject.ContainsKey("name"))
                    _result.name = jObject["name"] as string;

                if (jObject.ContainsKey("emailAddress"))
                    _result.emailAddress = jObject["emailAddress"] as string;

                if (jObject.ContainsKey("displayName"))
                    _result.displayName = jObject["displayName"] as string;

                return _result;
            }
            return null;
        }

        /// <summary>
        /// Never returns null: input that is not a JsonArray gives an empty list, and elements that
        /// are not maps are dropped.
        /// </summary>
        public static List<JiraUser> FromJsonArray(Object _jsonArray)
        {
            List<JiraUser> _result = new List<JiraUser>();
            JsonArray _array = _jsonArray as JsonArray;
            if (_array != null)
            {
                foreach (Object currentObject in _array)
                {
                    JiraUser _tmp = FromJson(currentObject);
                    if (_tmp != null)
                        _result.Add(_tmp);
                }
            }
            return _result;
        }
    }
}
