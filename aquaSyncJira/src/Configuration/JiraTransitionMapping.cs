using System;
using System.Xml;
using System.Xml.Serialization;

namespace aqua.SyncJira.Configuration
{
    /// <summary>
    /// Maps one aqua status change, identified by source and target name and id, to the Jira
    /// transition that gives the same change in Jira.
    /// </summary>
    [Serializable()]
    public class JiraTransitionMapping
    {
        /// <summary>
        /// The Aqua Status Name
        /// </summary>
        [XmlAttribute]
        public string AquaStatusFrom { get; set; }

        /// <summary>
        /// The Aqua Status Id
        /// </summary>
        [XmlAttribute]
        public Int32 AquaStatusFromId { get; set; }

        /// <summary>
        /// The target Aqua Status Name
        /// </summary>
        [XmlAttribute]
        public string AquaStatusTo { get; set; }

        /// <summary>
        /// The target Aqua Status Id
        /// </summary>
        [XmlAttribute]
        public Int32 AquaStatusToId { get; set; }

        /// <summary>
        /// The Jira Transition Id that should be executed in order to change the status to the desired one in Jira
        /// </summary>
        [XmlAttribute]
        public string JiraTransitionId { get; set; }
    }
}
