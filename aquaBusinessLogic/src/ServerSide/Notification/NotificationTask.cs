/*
 * Describes one notification to be sent: the object and event, the editing user, the rendered
 * subject and body, and a data payload. That payload holds the old and new locations, involved
 * users and target status read by NotificationRouter. The payload is exposed both as an object and
 * as a JSON string through Json.NET, so it can be stored as text. A proxy subclass lets NHibernate
 * load tasks lazily.
 */
using System.Collections.Generic;
using aqua.Dto;
using aqua.Dto.Notification;
using aqua.LazyLoadSupport;
using Newtonsoft.Json;

namespace aqua.BusinessLogic.ServerSide.Notification
{
    public class NotificationTask
    {
        private int _Id;

        private int _ObjectId;
        private ObjectType _ObjectType;
        private User _Editor;
        private NotificationEventTypes _NotificationEventType;
        private string _Subject;
        private string _Body;

        /// <summary>
        /// Payload read by the router; the constructor fills it with an empty instance so that Data
        /// is not null on a new task.
        /// </summary>
        private NotificationTaskData _TaskData;
        
        public NotificationTask()
        {
            _TaskData = new NotificationTaskData();
        }

        public int Id
        {
            get { return _Id; }
            set { _Id = value; }
        }
        public int ObjectId
        {
            get { return _ObjectId; }
            set { _ObjectId = value; }
        }
        public ObjectType ObjectType
        {
            get { return _ObjectType; }
            set { _ObjectType = value; }
        }
        public User Editor
        {
            get { return _Editor; }
            set { _Editor = value; }
        }
        public NotificationEventTypes NotificationEventType
        {
            get { return _NotificationEventType; }
            set { _NotificationEventType = value; }
        }

        public string Subject
        {
            get { return _Subject; }
            set { _Subject = value; }
        }

        public string Body
        {
            get { return _Body; }
            set { _Body = value; }
        }

        public NotificationTaskData Data
        {
            get { return _TaskData; }
            set { _TaskData = value; }
        }

        /// <summary>
        /// Each get serializes the current Data; set replaces the whole Data object, and the JSON
        /// text "null" leaves Data null.
        /// </summary>
        public string DataJSON
        {
            get { return JsonConvert.SerializeObject(Data); }
            set { Data = JsonConvert.DeserializeObject<NotificationTaskData>(value); }
        }
    }

    #region LazyLoadProxy Class
    /// <summary>
    /// Adds only the lazy initializer that NHibernate proxies expose; all task state is inherited.
    /// </summary>
    [System.Serializable]
    public class NotificationTaskLazyLoadProxy : NotificationTask, ILazyLoadProxy, NHibernate.Proxy.INHibernateProxy
    {
        public NHibernate.Proxy.ILazyInitializer HibernateLazyInitializer { get; set; }
    }
    #endregion LazyLoadProxy Class

    /// <summary>
    /// Values the router reads for a task; it treats null lists as empty and uses project and
    /// folder ids only in complete pairs.
    /// </summary>
    public class NotificationTaskData
    {
        /// <summary>
        /// Old and new locations differ when an object moves, and the router reads rules for both.
        /// </summary>
        public int? OldProjectId { get; set; }
        public int? OldFolderId { get; set; }
        public int? NewProjectId { get; set; }
        public int? NewFolderId { get; set; }
        /// <summary>
        /// Owners and assignees mark users as privileged, ChangedAssignees extends the event mask,
        /// and AdditionalRecipients are notified regardless of rules.
        /// </summary>
        public IList<int> Owners { get; set; }
        public IList<int> Assignees { get; set; }
        public IList<int> ChangedAssignees { get; set; }
        public IList<int> AdditionalRecipients { get; set; }
        /// <summary>
        /// Compared case- and whitespace-insensitively with the accepted statuses of folder rules
        /// on state changes.
        /// </summary>
        public string TargetStatus { get; set; }

        public bool DeleteRules { get; set; }
    }
}
