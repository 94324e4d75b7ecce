using System;

namespace aqua.Cache.Folders
{
    /// <summary>
    /// A diff command as sent to the clients: the command and the tree hashes before and after it (null for a full
    /// resync, which clients apply by reloading the tree).
    /// </summary>
    [Serializable]
    public class AppliedCachedProjectTreeDiffCommand
    {
        public CachedProjectTree.CachedProjectTreeDiffCommand Command { get; set; }

        public string HashBefore { get; set; }

        public string HashAfter { get; set; }
    }
}
