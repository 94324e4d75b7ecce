using System;

namespace aqua.Dto.History
{
    /// <summary>
    /// The item was created as a new version of another one.
    /// </summary>
    [Serializable]
    public class HistoryObjectNewVersionCreated : HistoryEntryElement
    {
        public virtual int SourceObjectId { get; set; }

        public virtual string SourceObjectName { get; set; }
    }
}
