/*
 * Base that pairs an int aqua id with a string Jira id, both written as XML attributes named after
 * the properties. AttachmentLink extends it.
 */
using System;

namespace aqua.SyncJira.Dto.SyncDataXml
{
    [System.SerializableAttribute()]
    public class Link
    {
        public Link()
        {
        }

        public Link(int _aquaId, string _jiraId)
        {
            AquaId = _aquaId;
            JiraId = _jiraId;
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int AquaId { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string JiraId { get; set; }
    }
}
