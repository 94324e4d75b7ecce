/*
 * Comment link that adds an int aqua version, written as the AVer attribute. It is 0 from the
 * empty constructor and the given value otherwise, with or without the Jira id and date.
 */
using System;
using System.Xml.Serialization;

namespace aqua.SyncJira.Dto.SyncDataXml
{
    [System.SerializableAttribute()]
    public class PostLink : CommentLink
    {
        public PostLink()
            : base()
        {
            this.AquaVersion = 0;
        }

        public PostLink(int _aquaId, int _aquaVersion)
            : base(_aquaId)
        {
            this.AquaVersion = _aquaVersion;
        }
        public PostLink(int _aquaId, int _aquaVersion, string _jiraId, String _jiraDate)
            : base(_aquaId, _jiraId, _jiraDate)
        {
            this.AquaVersion = _aquaVersion;
        }

        [XmlAttribute(AttributeName = "AVer")]
        public int AquaVersion { get; set; }
    }
}
