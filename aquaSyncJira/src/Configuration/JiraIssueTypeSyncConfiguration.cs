/*
 * Holds the XML-serialized settings that tie one Aqua object type to one Jira issue type: which
 * Aqua fields store the Jira id, version, sync time and parent issue, a filtering condition, and
 * the lists of field and status transition mappings. The derived properties are marked XmlIgnore,
 * so they never round-trip through the XML and are recomputed from FieldMappings on each read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace aqua.SyncJira.Configuration
{
    [Serializable]
    public class JiraIssueTypeSyncConfiguration
    {
        [XmlElement()]
        public aqua.Dto.ObjectType aquaObjectType { get; set; }

        [XmlElement()]
        public string JiraIdFieldInAqua { get; set; }

        [XmlElement()]
        public string JiraVersionFieldInAqua { get; set; }

        /// <summary>
        /// IsNullable lets a missing issue type id be written as an explicit nil element rather
        /// than omitted.
        /// </summary>
        [XmlElement(IsNullable=true)]
        public long? JiraIssueTypeId { get; set; }

        [XmlAttribute()]
        public string JiraIssueTypeName { get; set; }

        [XmlElement()]
        public string SyncTimeFieldInAqua { get; set; }

        [XmlElement()]
        public String JiraLinkField { get; set; }

        [XmlElement()]
        public bool JiraIssueTypeIsSubTask { get; set; }

        [XmlElement()]
        public String ParentIssueFieldInAqua { get; set; }

        [XmlElement()]
        public String ConditionFieldInAqua { get; set; }

        [XmlElement()]
        public int ConditionValueInAqua { get; set; }


        /// <summary>
        /// A list of field mappings
        /// </summary>
        [XmlArray()]
        public List<JiraFieldMapping> FieldMappings { get; set; }

        /// <summary>
        /// A list of status transitions
        /// </summary>
        [XmlArray]
        public List<JiraTransitionMapping> TransitionMappings { get; set; }

        [XmlIgnore]
        public IEnumerable<JiraFieldMapping> UnidirectionalFieldMappingsToJira
        {
            get
            {
                // The query is deferred, so it yields the mappings whose ToJiraOnly holds and
                // re-reads FieldMappings each time it is enumerated.
                return (from a in this.FieldMappings
                        where (a.ToJiraOnly)
                        select a);
            }
        }

        [XmlIgnore]
        public bool ExistsUnidirectionalFieldMappingToJira
        {
            get
            {
                IEnumerable<JiraFieldMapping> a = this.UnidirectionalFieldMappingsToJira;
                if (a == null)
                    return false;
                // Any stops at the first ToJiraOnly mapping; an empty list gives false.
                return a.Any<JiraFieldMapping>();
            }
        }

        public JiraIssueTypeSyncConfiguration()
        {
            // The defaults describe a Bug issue type with id 1 mapped to Aqua issues;
            // deserialization replaces them only for elements present in the XML.
            this.JiraIssueTypeId = new long?(1L);
            this.JiraIssueTypeName = "Bug";
            this.aquaObjectType = aqua.Dto.ObjectType.Issue;
            this.FieldMappings = new List<JiraFieldMapping>();
            this.TransitionMappings = new List<JiraTransitionMapping>();
        }
    }
}
