using System;

namespace aqua.Dto.History
{
    /// <summary>
    /// The automation script of a step was set, replaced or removed.
    /// </summary>
    [Serializable]
    public class HistoryScriptChanged : HistoryEntryElement
    {
        public virtual HistoryScriptChangedEvent EventType { get; set; }

        /// <summary>
        /// The kind of automation of the new script.
        /// </summary>
        public virtual AquaAgentJobTypes Technology { get; set; }

        /// <summary>
        /// Name of the script from the library the step uses; null for a script of its own.
        /// </summary>
        public virtual string ScriptFromLibraryName { get; set; }
    }
}
