/*
 * Per-item sync record that round-trips through XML: post, enclosure and attachment links, an
 * optional description enclosure id and an optional newest post time. ToXml writes it with
 * XmlSerializer and leaves out empty lists and unset optional values. FromXml reads it back, turns
 * null or empty input into a fresh instance, and fills in missing lists so callers can add to them
 * directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace aqua.SyncJira.Dto.SyncDataXml
{
    [System.SerializableAttribute()]
    public class SyncItemData
    {
        private int? _JiraDescriptionEnclosureId;
        private DateTime? _NewestKnownPost;

        public int? JiraDescriptionEnclosureId
        {
            get { return _JiraDescriptionEnclosureId; }
            set { _JiraDescriptionEnclosureId = value; }
        }

        /// <summary>
        /// This follows XmlSerializer's ShouldSerialize convention: the element is written only
        /// when the value is set, so an unset id produces no element.
        /// </summary>
        public Boolean ShouldSerializeJiraDescriptionEnclosureId()
        {
            return JiraDescriptionEnclosureId.HasValue;
        }

        public DateTime? NewestKnownPost
        {
            set
            {
                _NewestKnownPost = value;
            }
            get
            {
                return _NewestKnownPost;

            }
        }

        /// <summary>
        /// The same rule applies to NewestKnownPost.
        /// </summary>
        public Boolean ShouldSerializeNewestKnownPost()
        {
            return NewestKnownPost.HasValue;
        }

        [System.Xml.Serialization.XmlArrayAttribute()]
        [System.Xml.Serialization.XmlArrayItem("PstLnk")]
        public List<PostLink> PostLinks { get; set; }

        [System.Xml.Serialization.XmlArrayAttribute()]
        [System.Xml.Serialization.XmlArrayItem("EncLnk")]
        public List<EnclosureLink> EnclosureLinks { get; set; }

        [System.Xml.Serialization.XmlArrayAttribute()]
        [System.Xml.Serialization.XmlArrayItem("AttLnk")]
        public List<AttachmentLink> Attachments { get; set; }

        /// <summary>
        /// XmlSerializer runs this constructor before reading, so the lists start out empty.
        /// </summary>
        public SyncItemData()
        {
            this.PostLinks = new List<PostLink>();
            this.EnclosureLinks = new List<EnclosureLink>();
            this.Attachments = new List<AttachmentLink>();
        }

        public string ToXml()
        {
            // The original references are saved so the lists can be put back after writing, and
            // callers keep seeing the same list objects.
            List<EnclosureLink> _originalEnclosures = this.EnclosureLinks;
            List<PostLink> _originalEntries = this.PostLinks;
            List<AttachmentLink> _originalAttachments = this.Attachments;

            // Empty lists are set to null during the write because XmlSerializer writes an empty
            // element for an empty list but nothing for null.
            if (this.EnclosureLinks != null && this.EnclosureLinks.Count == 0)
                this.EnclosureLinks = null;

            if (this.PostLinks != null && this.PostLinks.Count == 0)
                this.PostLinks = null;

            if (this.Attachments != null && this.Attachments.Count == 0)
                this.Attachments = null;

            XmlSerializer _xmlSerializer = new XmlSerializer(typeof(SyncItemData));

            StringBuilder _sb = new StringBuilder();
            StringWriter _writer = new StringWriter(_sb);
            XmlSerializerNamespaces _namespace = new System.Xml.Serialization.XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace stops the serializer from adding xsi
            // and xsd namespace declarations to the root element.
            _namespace.Add("", "");
            _xmlSerializer.Serialize(_writer, this, _namespace);
            string result = _sb.ToString();

            // Only the lists nulled above need restoring. A list that was null on entry gets its
            // original null back.
            if (this.EnclosureLinks == null)
                this.EnclosureLinks = _originalEnclosures;
            if (this.PostLinks == null)
                this.PostLinks = _originalEntries;
            if (this.Attachments == null)
                this.Attachments = _originalAttachments;

            return result;
        }

        public static SyncItemData FromXml(string _xml)
        {
            // Null or empty text gives a new instance with empty lists instead of a parse error.
            if (_xml == null || _xml.Length == 0)
            {
                return new SyncItemData();
            }

            using (StringReader _reader = new StringReader(_xml))
            {
                XmlSerializer _xmlSerializer = new XmlSerializer(typeof(SyncItemData));
                var result = (SyncItemData)_xmlSerializer.Deserialize(_reader);
                // The post and enclosure lists are filled in only when both are null.
                if (result.EnclosureLinks == null && result.PostLinks == null)
                {
                    result.EnclosureLinks = new List<EnclosureLink>();
                    result.PostLinks = new List<PostLink>();
                }

                if (result.Attachments == null)
                {
                    result.Attachments = new List<AttachmentLink>();
                }
                // Each attachment's checksum lists are made non-null, so UnionWith and callers can
                // use them without checks.
                foreach (var att in result.Attachments)
                {
                    if (att.AquaScreenShotChecksums == null)
                    {
                        att.AquaScreenShotChecksums = new List<string>();
                    }
                    if (att.AquaRawImageChecksums == null)
                    {
                        att.AquaRawImageChecksums = new List<string>();
                    }
                }

                return result;
            }
        }
    }
}
