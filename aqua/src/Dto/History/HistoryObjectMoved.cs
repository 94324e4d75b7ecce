using System;

namespace aqua.Dto.History
{
    /// <summary>
    /// The item was moved to another folder; the paths are the folder paths.
    /// </summary>
    [Serializable]
    public class HistoryObjectMoved : HistoryEntryElement
    {
        public virtual string SourcePath { get; set; }

        public virtual string TargetPath { get; set; }
    }
}
