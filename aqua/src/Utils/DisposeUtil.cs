using System;
using log4net;

namespace aqua.Utils
{
    public class DisposeUtil
    {
        private static readonly ILog _Log = LogManager.GetLogger(typeof(DisposeUtil));

        /// <summary>
        /// Disposes the object if it is not null; an exception while disposing is logged, not thrown
        /// (used at shutdown, where one failing timer must not keep the others running).
        /// </summary>
        public static void SafeDispose(IDisposable _disposable)
        {
            if (_disposable == null)
                return;
            try
            {
                _disposable.Dispose();
            }
            catch (Exception ex)
            {
                _Log.Warn("Dispose of " + _disposable.GetType() + " failed", ex);
            }
        }
    }
}
