using System;

namespace aqua.Dto.Notification
{
    /// <summary>
    /// Subject and body of the e-mails of one event type in a project, with placeholders such as
    /// &lt;item_name&gt; that the notification builders replace.
    /// </summary>
    [Serializable]
    public class NotificationTemplate
    {
        public virtual int Id { get; set; }

        public virtual NotificationEventTypes EventType { get; set; }

        public virtual string CultureName { get; set; }

        public virtual string Subject { get; set; }

        public virtual string Body { get; set; }

        /// <summary>
        /// Longest item name put into the subject; 0 for no limit.
        /// </summary>
        public virtual int MaxNameLength { get; set; }

        /// <summary>
        /// An unsaved copy.
        /// </summary>
        public virtual NotificationTemplate Clone()
        {
            return new NotificationTemplate
            {
                EventType = EventType,
                CultureName = CultureName,
                Subject = Subject,
                Body = Body,
                MaxNameLength = MaxNameLength,
            };
        }
    }
}
