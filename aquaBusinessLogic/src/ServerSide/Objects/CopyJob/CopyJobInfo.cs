using System;

namespace aqua.BusinessLogic.ServerSide.Objects.CopyJob
{
    /// <summary>
    /// What a client polling a folder copy learns: finished or not, failed or not, how many items
    /// are copied so far and, on failure, the error.
    /// </summary>
    [Serializable]
    public class CopyJobInfo
    {
        public CopyJobInfo(bool _finished, bool _failed, int? _copiedObjectsCount)
            : this(_finished, _failed, _copiedObjectsCount, null, null)
        {
        }

        public CopyJobInfo(bool _finished, bool _failed, int? _copiedObjectsCount, string _exceptionMessage, string _exceptionStackTrace)
        {
            Finished = _finished;
            Failed = _failed;
            CopiedObjectsCount = _copiedObjectsCount;
            ExceptionMessage = _exceptionMessage;
            ExceptionStackTrace = _exceptionStackTrace;
        }

        public bool Finished { get; private set; }

        public bool Failed { get; private set; }

        /// <summary>
        /// Null when the job no longer exists (it finished and was removed).
        /// </summary>
        public int? CopiedObjectsCount { get; private set; }

        public string ExceptionMessage { get; private set; }

        public string ExceptionStackTrace { get; private set; }
    }
}
