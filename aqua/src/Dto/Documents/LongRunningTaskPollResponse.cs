/*
 * Poll answer pairing a task GUID with its LongRunningTaskInfo; these constructors assign only
 * TaskGuid and TaskInfo, not the inherited Guid or TimeStamp.
 */
using System;
using aqua.Dto.Polling;
using aqua.LongRunningTask;

namespace aqua.Dto.Documents
{
    [Serializable]
    public class LongRunningTaskPollResponse : ServerPollResponse
    {
        public LongRunningTaskPollResponse() { }

        public LongRunningTaskPollResponse(string _taskGuid, LongRunningTaskInfo _taskInfo)
        {
            TaskGuid = _taskGuid;
            TaskInfo = _taskInfo;
        }

        public virtual string TaskGuid { get; set; }
        public virtual LongRunningTaskInfo TaskInfo { get; set; }
    }
}
