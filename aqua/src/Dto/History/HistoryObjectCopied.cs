using System;

namespace aqua.Dto.History
{
    /// <summary>
    /// The item was created as a copy of another one.
    /// </summary>
    [Serializable]
    public class HistoryObjectCopied : HistoryEntryElement
    {
        public virtual int SourceObjectId { get; set; }

        public virtual string SourceObjectName { get; set; }
    }
}
