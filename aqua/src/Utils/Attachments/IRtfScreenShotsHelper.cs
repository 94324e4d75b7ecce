using System.Collections.Generic;

namespace aqua.Utils.Attachments
{
    /// <summary>
    /// Screenshot references inside rich texts.
    /// </summary>
    public interface IRtfScreenShotsHelper
    {
        /// <summary>
        /// Ids of the stored screenshots a rich text (RTF or HTML) refers to.
        /// </summary>
        IEnumerable<int> ExtractRequiredScreenShotIds(string _richText);
    }
}
