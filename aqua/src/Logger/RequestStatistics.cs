/*
 * Counts remoting requests in a sliding time window held in a queue of (UTC time, session hash)
 * pairs. It warns when the overall count or one session's count passes its limit. LogRequestBegin
 * adds each request and drops entries older than the window before counting. LogRequestEnd only
 * logs the duration when logAll is set. Both do nothing while disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;

namespace aqua.Logger
{
    /// <summary>
    /// Watches the remoting requests of the last <c>windowSize</c> milliseconds: warns when all sessions together
    /// make more than <c>overallLimit</c> requests in the window or one session more than <c>requestLimit</c>, and
    /// with <c>logAll</c> logs every finished request with its duration.
    /// </summary>
    public class RequestStatistics
    {
        private static readonly ILog _DefaultLog = LogManager.GetLogger(typeof(RequestStatistics));

        private readonly ILog _log;
        private readonly long _windowSize;
        private readonly long _overallLimit;
        private readonly long _requestLimit;
        private readonly bool _logAll;
        /// <summary>
        /// Entries are appended in call order, and pruning stops at the first head entry that is
        /// inside the window. Every access is guarded by locking the queue itself.
        /// </summary>
        private readonly Queue<KeyValuePair<DateTime, string>> _requests = new Queue<KeyValuePair<DateTime, string>>();

        public RequestStatistics(ILog _log, bool _enabled, long _windowSize, long _overallLimit, long _requestLimit, bool _logAll)
        {
            this._log = _log ?? _DefaultLog;
            Enabled = _enabled;
            this._windowSize = _windowSize;
            this._overallLimit = _overallLimit;
            this._requestLimit = _requestLimit;
            this._logAll = _logAll;
        }

        public bool Enabled { get; private set; }

        public void LogRequestBegin(string _sessionHash, string _requestGuid, string _operation)
        {
            if (!Enabled)
                return;
            DateTime now = DateTime.UtcNow;
            int overall, perSession;
            lock (_requests)
            {
                _requests.Enqueue(new KeyValuePair<DateTime, string>(now, _sessionHash));
                // Example: with a 1000 ms window, an entry 1200 ms older than now is dequeued,
                // while one exactly 1000 ms old stays, because only ages strictly greater than the
                // window are removed.
                while (_requests.Count > 0 && (now - _requests.Peek().Key).TotalMilliseconds > _windowSize)
                    _requests.Dequeue();
                overall = _requests.Count;
                perSession = _requests.Count(r => r.Value == _sessionHash);
            }
            // A limit of zero or less turns its warning off. The counts are taken inside the lock
            // but logged outside it.
            if (_overallLimit > 0 && overall > _overallLimit)
                _log.WarnFormat("{0} requests within {1} ms (limit {2}); latest: {3} [{4}]", overall, _windowSize, _overallLimit, _operation, _requestGuid);
            if (_requestLimit > 0 && perSession > _requestLimit)
                _log.WarnFormat("Session {0} made {1} requests within {2} ms (limit {3}); latest: {4} [{5}]", _sessionHash, perSession, _windowSize, _requestLimit, _operation, _requestGuid);
        }

        public void LogRequestEnd(string _sessionHash, string _requestGuid, string _operation, long _durationMilliseconds)
        {
            if (Enabled && _logAll)
                _log.InfoFormat("Request {0} of session {1} took {2} ms: {3}", _requestGuid, _sessionHash, _durationMilliseconds, _operation);
        }
    }
}
