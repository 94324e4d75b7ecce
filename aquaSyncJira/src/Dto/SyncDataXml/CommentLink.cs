/*
 * Abstract base that pairs an aqua id with a Jira id and a Jira date string, written as the short
 * XML attributes AId, JId and JDate. PostLink and EnclosureLink each add their own aqua-side
 * value.
 */
using System;
using System.Xml.Serialization;

namespace aqua.SyncJira.Dto.SyncDataXml
{
    [System.SerializableAttribute()]
    public abstract class CommentLink
    {
        protected CommentLink()
        {
        }

        /// <summary>
        /// Leaves JiraId and JiraDate null.
        /// </summary>
        protected CommentLink(int _aquaId)
        {
            this.AquaId = _aquaId;
        }

        protected CommentLink(int _aquaId, string _jiraId, string _jiraDate)
        {
            this.AquaId = _aquaId;
            this.JiraId = _jiraId;
            this.JiraDate = _jiraDate;
        }

        [XmlAttribute(AttributeName = "AId")]
        public int AquaId { get; set; }

        [XmlAttribute(AttributeName = "JId")]
        public string JiraId { get; set; }

        [XmlAttribute(AttributeName = "JDate")]
        public String JiraDate { get; set; }
    }
}
