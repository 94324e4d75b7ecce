using System;
using System.Diagnostics;
using log4net;

namespace aqua.Utils
{
    /// <summary>
    /// Measures the time of a using block and logs it (debug level) to the given logger when the block ends:
    /// <c>using (new StopwatchBlock(_Log, "what")) { ... }</c>
    /// </summary>
    public class StopwatchBlock : IDisposable
    {
        private readonly ILog _log;
        private readonly string _description;
        private readonly Stopwatch _stopwatch;

        public StopwatchBlock(ILog _log, string _description)
        {
            this._log = _log;
            this._description = _description;
            _stopwatch = Stopwatch.StartNew();
        }

        /// <summary>
        /// Time since the block started.
        /// </summary>
        public TimeSpan Elapsed
        {
            get { return _stopwatch.Elapsed; }
        }

        public void Dispose()
        {
            if (!_stopwatch.IsRunning)
                return;
            _stopwatch.Stop();
            if (_log != null && _log.IsDebugEnabled)
                _log.DebugFormat("{0} took {1} ms", _description, _stopwatch.ElapsedMilliseconds);
        }
    }
}
