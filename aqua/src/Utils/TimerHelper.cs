using System;
using System.Diagnostics;
using log4net;

namespace aqua.Utils
{
    /// <summary>
    /// Marks the start of a timed sequence on the current thread; <see cref="Log"/> logs the time since then.
    /// </summary>
    public static class TimerHelper
    {
        private static readonly ILog _Log = LogManager.GetLogger(typeof(TimerHelper));

        [ThreadStatic]
        private static Stopwatch _Stopwatch;

        public static void Start(string _message)
        {
            _Stopwatch = Stopwatch.StartNew();
            _Log.Debug(_message);
        }

        public static void Log(string _message)
        {
            if (_Stopwatch == null)
                Start(_message);
            else
                _Log.DebugFormat("{0} ({1} ms)", _message, _Stopwatch.ElapsedMilliseconds);
        }
    }
}
