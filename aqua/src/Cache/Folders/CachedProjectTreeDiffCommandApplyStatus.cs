using System;

namespace aqua.Cache.Folders
{
    /// <summary>
    /// Result of applying a diff command to a <see cref="CachedProjectTree"/>.
    /// </summary>
    [Serializable]
    public class CachedProjectTreeDiffCommandApplyStatus
    {
        /// <summary>
        /// False if the command did not fit the tree (which then is unchanged).
        /// </summary>
        public bool Success { get; set; }

        public string HashBefore { get; set; }

        public string HashAfter { get; set; }
    }
}
