/*
 * Attachment metadata built by hand from a loosely typed JSON map. FromJson reads one map, and
 * FromJsonArray applies it to each element of an array, dropping elements that are not maps.
 */
using RestSharp;
using RestSharp.Deserializers;
using System;
using System.Collections.Generic;

namespace aqua.SyncJira.Dto
{
    public class JiraAttachment
    {
        public string id { get; set; }
        public string filename { get; set; }
        public DateTime created { get; set; }
        public long size { get; set; }
        public string content { get; set; }


        /// <summary>
        /// Returns null unless the input is a Dictionary&lt;string,object&gt;. An absent key leaves
        /// id, filename and content null and size 0. A value of the wrong type for a string field
        /// becomes null through the as cast.
        /// </summary>
        public static JiraAttachment FromJson(Object _json)
        {
            Dictionary<String, Object> jObject = _json as Dictionary<String, Object>;
            if (jObject != null)
            {
                JiraAttachment _result = new JiraAttachment();
                if (jObject.ContainsKey("id"))
                    _result.id = jObject["id"] as string;

                if (jObject.ContainsKey("filename"))
                    _result.filename = jObject["filename"] as string;

                bool _gotValidDate = false;
                if (jObject.ContainsKey("created"))
                {
                    string _validity = jObject["created"] as string;
                    if (_validity != null)
                    {
                        // DateTime.Parse uses the current culture and throws FormatException on
                        // text it cannot read.
                        _result.created = DateTime.Parse(_validity);
                        _gotValidDate = true;
                    }
                }
                if (!_gotValidDate)
                {
                    // This fallback applies when created is missing or is not a string, so created
                    // always holds a value.
                    _result.created = new System.DateTime(1970, 1, 1);
                }

                if (jObject.ContainsKey("size"))
                    _result.size = (long)jObject["size"];

                if (jObject.ContainsKey("content"))
                    _result.content = jObject["content"] as string;
                return _result;
            }
            return null;
        }

        public static List<JiraAttachment> FromJsonArray(Object _jsonArray)
        {
            List<JiraAttachment> _result = new List<JiraAttachment>();
            JsonArray _array = _jsonArray as JsonArray;
            if (_array != null)
            {
                foreach (Object currentObject in _array)
                {
                    JiraAttachment _tmp = FromJson(currentObject);
                    if (_tmp != null)
                        _result.Add(_tmp);
                }
            }
            return _result;
        }
    }
}
