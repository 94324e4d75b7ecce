using System;

namespace aqua.Dto.Notification
{
    /// <summary>
    /// An e-mail waiting to be sent to a user.
    /// </summary>
    [Serializable]
    public class Notification
    {
        public virtual int Id { get; set; }

        public virtual NotificationType NotificationType { get; set; }

        public virtual User Recipient { get; set; }

        public virtual string Subject { get; set; }

        public virtual string Body { get; set; }

        /// <summary>
        /// Not sent before this time (later again after a failed try).
        /// </summary>
        public virtual DateTime ValidFrom { get; set; } = DateTime.Now;

        /// <summary>
        /// Number of failed tries to send it.
        /// </summary>
        public virtual int RetryCount { get; set; }
    }
}
