/*
 * A name, value and id entry read from loosely typed JSON or built from a JiraSprint. FromJson
 * fills one entry, FromJsonArray maps an array, and GetNameOrValue picks the text to show.
 */
using RestSharp;
using System;
using System.Collections.Generic;
namespace aqua.SyncJira.Dto
{
    public class JiraGenericDictionaryEntry
    {
        private string _Value;
        private string _Name;
        private string _Id;

        public string name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public string value
        {
            get { return _Value; }
            set { _Value = value; }
        }
        
        public string id
        {
            get { return _Id; }
            set { _Id = value;}
        }

        /// <summary>
        /// Returns name when it is not null, else value. An empty name is still returned, and when
        /// both are null the result is null.
        /// </summary>
        public string GetNameOrValue()
        {
            if (name == null)
                return value;
            return name;
        }

        public static JiraGenericDictionaryEntry FromJson(Object _json)
        {
            Dictionary<String, Object> jObject = _json as Dictionary<String, Object>;
            if (jObject != null)
            {
                JiraGenericDictionaryEntry _result = new JiraGenericDictionaryEntry();
                if (jObject.ContainsKey("name"))
                    _result.name = jObject["name"] as string;
                if (jObject.ContainsKey("value"))
                    _result.value = jObject["value"] as string;
                // Convert.ToString accepts numeric ids as well as string ones, so an id of 42
                // becomes "42". A null value becomes an empty string.
                if (jObject.ContainsKey("id"))
                    _result.id = Convert.ToString(jObject["id"]);
                return _result;
            }
            return null;
        }


        public static List<aqua.SyncJira.Dto.JiraGenericDictionaryEntry> FromJsonArray(Object _jsonArray)
        {
            List<aqua.SyncJira.Dto.JiraGenericDictionaryEntry> _result = new List<aqua.SyncJira.Dto.JiraGenericDictionaryEntry>();
            JsonArray _array = _jsonArray as JsonArray;
            if (_array != null)
            {
                // The loop variable's type casts each element, so an element that is not a map
                // throws InvalidCastException instead of being skipped. A null element passes the
                // cast and is then dropped when FromJson returns null.
                foreach (Dictionary<String, Object> currentObject in _array)
                {
                    aqua.SyncJira.Dto.JiraGenericDictionaryEntry _tmp = aqua.SyncJira.Dto.JiraGenericDictionaryEntry.FromJson(currentObject);
                    if (_tmp != null)
                        _result.Add(_tmp);
                }
            }
            return _result;
        }

        /// <summary>
        /// A null sprint gives null. Otherwise the int id becomes a string, so 7 becomes "7", and
        /// value stays null, which makes GetNameOrValue return the sprint name.
        /// </summary>
        public static aqua.SyncJira.Dto.JiraGenericDictionaryEntry FromJiraSprint(aqua.SyncJira.Dto.JiraSprint _jiraSprint)
        {
            if (_jiraSprint == null)
                return null;
            else
                return new aqua.SyncJira.Dto.JiraGenericDictionaryEntry() { id=_jiraSprint.id.ToString(),name=_jiraSprint.name};
        }
    }
}
