using System;
using System.Collections.Generic;
using System.Linq;

namespace aqua.SyncJira.Common
{
    /// <summary>
    /// Represents a link between a Jira attachment and an aqua screenshot or rawImage.
    /// </summary>
    public class ScreenShotAttachmentLink
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScreenShotAttachmentLink"/> class with default values.
        /// </summary>
        public ScreenShotAttachmentLink()
        {
            // Both lists start empty, so the Add and UnionWith methods can call Contains and Union
            // without checking for null first.
            AquaRawImageChecksums = new List<string>();
            AquaScreenShotChecksums = new List<string>();
            Required = false;
        }

        /// <summary>
        /// The id of the attachment in Jira.
        /// </summary>
        public string JiraId { get; set; }

        /// <summary>
        /// The name of the attachment in Jira.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The checksums of all aqua rawImages, which correspond to the attachment.
        /// </summary>
        public IList<string> AquaRawImageChecksums { get; set; }

        /// <summary>
        /// The checksums of all aqua screenshots, which correspond to the attachment.
        /// </summary>
        public IList<string> AquaScreenShotChecksums { get; set; }

        /// <summary>
        /// Determines if at least one rawImage or screenshot must exist that corresponds to the current attachment.
        /// </summary>
        public bool Required { get; set; }

        /// <summary>
        /// Adds a rawImageChecksum to the list of aqua rawImages, which correspond to the attachment.
        /// </summary>
        /// <remarks>Checksums already in the list won't be added again.</remarks>
        public void AddRawImage(string _rawImageChecksum)
        {
            // The lookup is a linear list search with ordinal string equality, so checksums
            // differing only in letter case are kept as separate entries.
            if (!AquaRawImageChecksums.Contains(_rawImageChecksum)) AquaRawImageChecksums.Add(_rawImageChecksum);
        }

        /// <summary>
        /// Adds a screenshotChecksum to the list of aqua screenshots, which correspond to the attachment.
        /// </summary>
        /// <remarks>Checksums already in the list won't be added again.</remarks>
        public void AddScreenshot(string _screenshotChecksum)
        {
            if (!AquaScreenShotChecksums.Contains(_screenshotChecksum)) AquaScreenShotChecksums.Add(_screenshotChecksum);
        }

        /// <summary>
        /// Combines the links of the given checksumslists to the instances checksumlists.
        /// </summary>
        /// <param name="_rawImageChecksums">The rawimage checksums.</param>
        /// <param name="_screenshotChecksums">The screenshot checksums.</param>
        public void UnionWith(IList<string> _rawImageChecksums, IList<string> _screenshotChecksums)
        {
            // Union drops duplicates and keeps the existing entries first, then new ones in order;
            // the property is reassigned to a new List, so references to the old list no longer
            // see changes.
            AquaRawImageChecksums = AquaRawImageChecksums.Union(_rawImageChecksums).ToList();
            AquaScreenShotChecksums = AquaScreenShotChecksums.Union(_screenshotChecksums).ToList();
        }
    }
}
