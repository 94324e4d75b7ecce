/*
 * Comment link that adds a long aqua date, written as the ADate attribute. The constructors set it
 * to 0 or to the given value, with or without the Jira id and date.
 */
using System;
using System.Xml.Serialization;

namespace aqua.SyncJira.Dto.SyncDataXml
{
    [System.SerializableAttribute()]
    public class EnclosureLink : CommentLink
    {
        public EnclosureLink()
            : base()
        {
            AquaDate = (long)0;
        }

        public EnclosureLink(int _aquaId, long _aquaDate)
            : base(_aquaId)
        {
            this.AquaDate = _aquaDate;
        }
        public EnclosureLink(int _aquaId, long _aquaDate, string _jiraId, string _jiraDate)
            : base(_aquaId, _jiraId, _jiraDate)
        {
            this.AquaDate = _aquaDate;
        }

        [XmlAttribute(AttributeName = "ADate")]
        public long AquaDate { get; set; }
    }
}
