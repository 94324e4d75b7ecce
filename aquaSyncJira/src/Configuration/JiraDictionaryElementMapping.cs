/*
 * One value pair of a dictionary mapping, held as four XML attributes: a name and an int id on the
 * aqua side, and a name and a string id on the Jira side.
 */
using System.Xml.Serialization;

namespace aqua.SyncJira.Configuration
{

    [System.SerializableAttribute()]
    public class JiraDictionaryElementMapping
    {
        public const int AQUA_NULL_ID = -1;
        public const string JIRA_NULL_ID = "-1";

        [XmlAttribute()]
        public string AquaFieldValueName { get; set; }

        [XmlAttribute()]
        public int AquaFieldValueId { get; set; }

        [XmlAttribute()]
        public string JiraFieldValueName { get; set; }

        [XmlAttribute()]
        public string JiraFieldValueId { get; set; }
    }
}
