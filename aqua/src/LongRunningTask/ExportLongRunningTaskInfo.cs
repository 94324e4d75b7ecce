using System;

namespace aqua.LongRunningTask
{
    /// <summary>
    /// Progress of an export; when it is finished, <see cref="FileUrl"/> tells where to download the file.
    /// </summary>
    [Serializable]
    public class ExportLongRunningTaskInfo : LongRunningTaskInfo
    {
        public ExportLongRunningTaskInfo(string _guid, LongRunningTaskType _taskType) : base(_guid, _taskType)
        {
        }

        public string FileUrl { get; private set; }

        public void SetFinalStatus(LongRunningTaskStatus _Status, int _TasksCompleted, int _TasksTotal, int _TasksFailed,
            string _MessageId, Exception _Exception, string _FileUrl)
        {
            FileUrl = _FileUrl;
            SetFinalStatus(_Status, _TasksCompleted, _TasksTotal, _TasksFailed, _MessageId, _Exception);
        }
    }
}
