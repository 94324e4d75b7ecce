using System;

namespace aqua.LongRunningTask
{
    /// <summary>
    /// Progress and result of a long running task, as the client polls it by the task's guid.
    /// </summary>
    [Serializable]
    public class LongRunningTaskInfo
    {
        private readonly object _lock = new object();

        public LongRunningTaskInfo(string _guid, LongRunningTaskType _taskType)
        {
            Guid = _guid;
            TaskType = _taskType;
            Status = LongRunningTaskStatus.Running;
            DateStarted = DateTime.Now;
        }

        #region Properties

        public string Guid { get; private set; }

        public LongRunningTaskType TaskType { get; private set; }

        public LongRunningTaskStatus Status { get; private set; }

        public int TasksCompleted { get; private set; }

        public int TasksTotal { get; private set; }

        public int TasksFailed { get; private set; }

        /// <summary>
        /// Id of the message to show (see <see cref="LongRunningTaskMessageId"/>); null for none.
        /// </summary>
        public string MessageId { get; private set; }

        /// <summary>
        /// Message of the exception the task failed with (null if none).
        /// </summary>
        public string ExceptionMessage { get; private set; }

        public DateTime DateStarted { get; private set; }

        /// <summary>
        /// When the task ended (null while it runs).
        /// </summary>
        public DateTime? DateFinished { get; private set; }

        #endregion

        /// <summary>
        /// True once a final status has been set.
        /// </summary>
        public bool IsFinished()
        {
            lock (_lock)
            {
                return DateFinished.HasValue;
            }
        }

        /// <summary>
        /// Reports the progress of the running task.
        /// </summary>
        public void UpdateProgress(int _TasksCompleted, int _TasksTotal, int _TasksFailed, string _MessageId = null)
        {
            lock (_lock)
            {
                TasksCompleted = _TasksCompleted;
                TasksTotal = _TasksTotal;
                TasksFailed = _TasksFailed;
                MessageId = _MessageId;
            }
        }

        /// <summary>
        /// Ends the task with its result.
        /// </summary>
        public void SetFinalStatus(LongRunningTaskStatus _Status, int tasksCompleted, int tasksTotal, int _TasksFailed,
            string _MessageId = null, Exception _Exception = null)
        {
            lock (_lock)
            {
                Status = _Status;
                TasksCompleted = tasksCompleted;
                TasksTotal = tasksTotal;
                TasksFailed = _TasksFailed;
                MessageId = _MessageId;
                ExceptionMessage = _Exception?.Message;
                DateFinished = DateTime.Now;
            }
        }
    }
}
