using System;
using System.Collections.Generic;

namespace aqua.Dto.History
{
    /// <summary>
    /// A discussion post of the item was added, edited or removed.
    /// </summary>
    [Serializable]
    public class HistoryPostChanged : HistoryEntryElement
    {
        public virtual HistoryPostChangedEvent EventType { get; set; }

        public virtual int PostNumber { get; set; }

        public virtual string Content { get; set; }

        public virtual string ShortContent { get; set; }

        public virtual List<string> MentionedUsers { get; set; } = new List<string>();
    }
}
