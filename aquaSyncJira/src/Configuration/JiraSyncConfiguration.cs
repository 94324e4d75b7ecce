/*
 * Root of the Jira sync settings, holding the Aqua user, the Jira server and project, the login,
 * optional OAuth and proxy settings, and one issue type mapping. FromXml and ToXml round-trip it
 * through XmlSerializer, so every public read-write member kept in the XML must stay serializable
 * and the class needs its parameterless constructor.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using aqua.Dto;
using aqua.Fields;
using System.IO;

namespace aqua.SyncJira.Configuration
{
    [Serializable]
    public class JiraSyncConfiguration
    {
        [XmlAttribute()]
        public string AquaUserLogin { get; set; }

        [XmlAttribute()]
        public JiraSyncType JiraSyncType { get; set; }

        [XmlAttribute()]
        public string JiraServer { get; set; }

        [XmlAttribute()]
        public string JiraProjectName { get; set; }

        [XmlAttribute()]
        public string JiraProjectKey { get; set; }

        [XmlAttribute()]
        public string JiraLogin { get; set; }

        [XmlAttribute()]
        public string JiraPassword { get; set; }

        [XmlElement()]
        public JiraOauthConfiguration JiraOauthConfiguration { get; set; }

        [XmlAttribute()]
        public bool SeparateJiraLoginForConfig { get; set; }

        /// <summary>
        /// A public field rather than a property; XmlSerializer writes it as an attribute just the
        /// same.
        /// </summary>
        [XmlAttribute()]
        public bool MatchByUserNames = false;

        [XmlAttribute]
        public string ProxyUrl { get; set; }

        [XmlAttribute]
        public string ProxyUsername { get; set; }

        [XmlAttribute]
        public string ProxyPassword { get; set; }

        [XmlAttribute]
        public string ProxyUserDomain { get; set; }

        /// <summary>
        /// The configuration for mapping a particular aqua ObjectType to a Jira Issue Type
        /// </summary>
        [XmlElement("JiraIssueTypeSyncConfiguration")]
        public JiraIssueTypeSyncConfiguration JiraIssueTypeSyncConfiguration;

        public JiraSyncConfiguration()
        {
            // Starts with a default issue type mapping and a Full sync type, so a fresh instance
            // serializes with complete content.
            this.JiraIssueTypeSyncConfiguration = new JiraIssueTypeSyncConfiguration();
            this.JiraSyncType = JiraSyncType.Full;
            MatchByUserNames = false;
        }

        public static JiraSyncConfiguration FromXml(string _xml)
        {
            using (StringReader sr = new StringReader(_xml))
            {
                // A serializer is built on each call; invalid XML makes Deserialize throw an
                // InvalidOperationException.
                XmlSerializer xmls = new XmlSerializer(typeof(JiraSyncConfiguration));
                return (JiraSyncConfiguration)xmls.Deserialize(sr);
            }
        }

        public string ToXml()
        {
            XmlSerializer xmls = new XmlSerializer(typeof(JiraSyncConfiguration));
            StringBuilder sb = new StringBuilder();
            StringWriter sw = new StringWriter(sb);
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace drops the default xsi and xsd
            // declarations from the root element.
            ns.Add("", "");
            xmls.Serialize(sw, this, ns);
            // The StringWriter reports UTF-16, so the XML declaration names utf-16 as its
            // encoding.
            return sb.ToString();
        }
    }
}
