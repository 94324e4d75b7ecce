/*
 * Base for background tasks. Each instance gets a random Guid, a task info object created through
 * the overridable PrepareLongRunningTaskInfo, and the stack trace of its creation. Subclasses
 * implement Execute and TaskType, and an abort request is kept as a lock-protected flag.
 */
using aqua.BusinessLogic.ServerSide.Util;
using aqua.LongRunningTask;
using System.Diagnostics;

namespace aqua.BusinessLogic.ServerSide.LongRunningTask
{
    public abstract class LongRunningTask
    {
        private string _Guid;
        private bool _IsAbortRequested;
        private LongRunningTaskInfo _LongRunningTaskInfo;

        private StackTrace _CreatedAt; 

        public LongRunningTask()
        {
            _Guid = System.Guid.NewGuid().ToString();
            _IsAbortRequested = false;
            // Guid must already be set, because PrepareLongRunningTaskInfo and its overrides read
            // it, and an override runs here before any derived constructor body.
            _LongRunningTaskInfo = PrepareLongRunningTaskInfo();
            _CreatedAt = new StackTrace();
        }

        protected virtual LongRunningTaskInfo PrepareLongRunningTaskInfo()
        {
            return new LongRunningTaskInfo(Guid, TaskType);
        }

        public string Guid => _Guid;

        public StackTrace CreatedAt
        {
            get { return _CreatedAt; }
            set { _CreatedAt = value; }
        }

        /// <summary>
        /// Perform the long running task.
        /// </summary>
        public abstract void Execute();

        public LongRunningTaskInfo GetTaskInfo()
        {
            return _LongRunningTaskInfo;
        }

        public void Abort()
        {
            // Locking on the instance pairs this write with the locked read in IsAbortRequested.
            lock (this)
            {
                _IsAbortRequested = true;
            }
        }

        /// <summary>
        /// Indicates whether a cancel was requested for this LRT.
        /// </summary>
        /// <returns> True if the cancel was requested. </returns>
        protected bool IsAbortRequested()
        {
            lock (this)
            {
                return _IsAbortRequested;
            }
        }

        protected bool IsFinished()
        {
            // Delegates to the task info, so the result reflects whatever status Execute last
            // reported there.
            return _LongRunningTaskInfo.IsFinished();
        }

        public abstract LongRunningTaskType TaskType { get; }
    }
}
