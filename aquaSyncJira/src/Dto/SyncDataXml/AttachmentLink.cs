/*
 * Links an aqua id to a Jira attachment id. It keeps two checksum lists, written as ARawImgChkSum
 * and AScrShotChkSum items, that grow by set union.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace aqua.SyncJira.Dto.SyncDataXml
{
    [System.SerializableAttribute()]
    public class AttachmentLink : Link
    {
        public AttachmentLink() : base()
        {
            AquaRawImageChecksums = new List<string>();
            AquaScreenShotChecksums = new List<string>();
        }
        public AttachmentLink(int _aquaId, string _jiraId) : base(_aquaId, _jiraId)
        {
            AquaRawImageChecksums = new List<string>();
            AquaScreenShotChecksums = new List<string>();
        }

        /// <summary>
        /// Used when only the Jira side is known, so AquaId is set to 0.
        /// </summary>
        public AttachmentLink(string _jiraId)
            : this(0, _jiraId)
        { }

        [System.Xml.Serialization.XmlArrayAttribute()]
        [System.Xml.Serialization.XmlArrayItem("ARawImgChkSum")]
        public List<string> AquaRawImageChecksums { get; set; }

        [System.Xml.Serialization.XmlArrayAttribute()]
        [System.Xml.Serialization.XmlArrayItem("AScrShotChkSum")]
        public List<string> AquaScreenShotChecksums { get; set; }

        /// <summary>
        /// Enumerable.Union keeps the existing order, drops duplicates and appends new values: {a,
        /// b} with {b, c} gives {a, b, c}. Each list is replaced by a new one, and a null argument
        /// throws ArgumentNullException.
        /// </summary>
        public void UnionWith(IList<string> _otherRawImageChecksums, IList<string> _otherScreenshotChecksum)
        {
            this.AquaRawImageChecksums = this.AquaRawImageChecksums.Union(_otherRawImageChecksums).ToList();
            this.AquaScreenShotChecksums = this.AquaScreenShotChecksums.Union(_otherScreenshotChecksum).ToList();
        }
    }
}
