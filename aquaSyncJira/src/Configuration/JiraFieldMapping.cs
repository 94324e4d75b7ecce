using System;
using System.Xml;
using System.Xml.Serialization;

namespace aqua.SyncJira.Configuration
{
    [Serializable]
    public class JiraFieldMapping
    {
        [XmlAttribute()]
        public string AquaItemFieldProperty { get; set; }

        [XmlAttribute()]
        public string JiraItemFieldName { get; set; }

        [XmlAttribute()]
        public string JiraItemFieldId { get; set; }

        [XmlAttribute()]
        public JiraFieldSyncDirection FieldSyncDirection { get; set; }

        /// <summary>
        /// Optional element; it stays null when the XML has no DictionaryItemMappings.
        /// </summary>
        [XmlElement()]
        public JiraDictionaryMapping DictionaryItemMappings { get; set; }

        public JiraFieldMapping()
        {
            // Fields without an explicit direction sync both ways; XmlSerializer runs this
            // constructor before reading attributes, so a stored direction overrides it.
            this.FieldSyncDirection = JiraFieldSyncDirection.Bidirectional;
        }

        /// <summary>
        /// True if this mapping includes a JiraSprint mapping
        /// </summary>
        [XmlIgnore]
        public bool MapsJiraSprint
        {
            get
            {
                // A mapping without dictionary items cannot map a sprint, so a missing element
                // reads as false rather than failing.
                if (this.DictionaryItemMappings == null)
                    return false;
                return this.DictionaryItemMappings.JiraSprint;
            }
        }

        /// <summary>
        /// True if sync is Aqua -> Jira Only and Aqua field is not immutable (e.g. Aqua Owner)
        /// </summary>
        [XmlIgnore]
        public bool ToJiraOnly
        {
            // The owner field is left out even when the direction is ToJiraOnly, so an owner
            // mapping never counts as unidirectional to Jira.
            get { return this.FieldSyncDirection == JiraFieldSyncDirection.ToJiraOnly && this.AquaItemFieldProperty != aqua.Fields.ReferenceFieldSet.BaseObjectPropertyOwner; }
        }

        /// <summary>
        /// True if FieldSyncDirection is ToJiraOnly or Bidirectional (meaning there will be a mapping for updating the jira item)
        /// </summary>
        [XmlIgnore]
        public bool ToJiraOrBoth
        {
            // ToJiraOnly mappings for the owner field still count here, unlike in ToJiraOnly.
            get { return this.FieldSyncDirection == JiraFieldSyncDirection.ToJiraOnly || this.FieldSyncDirection == JiraFieldSyncDirection.Bidirectional; }
        }

        /// <summary>
        /// True if FieldSyncDirection is ToAquaOnly or Bidirectional (meaning there will be a mapping for updating the Aqua item)
        /// </summary>
        [XmlIgnore]
        public bool ToAquaOrBoth
        {
            get { return this.FieldSyncDirection == JiraFieldSyncDirection.ToAquaOnly || this.FieldSyncDirection == JiraFieldSyncDirection.Bidirectional; }
        }
    }
}
