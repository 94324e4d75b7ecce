using System;

namespace aqua.Dto.History
{
    /// <summary>
    /// A file (or the text) of an automation script changed.
    /// </summary>
    [Serializable]
    public class HistoryScriptFileChanged : HistoryEntryElement
    {
        public virtual string FileName { get; set; }

        public virtual string ValueBefore { get; set; }

        public virtual string ValueAfter { get; set; }
    }
}
