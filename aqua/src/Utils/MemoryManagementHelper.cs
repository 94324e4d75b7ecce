/*
 * Runs a caller's action and, if it throws OutOfMemoryException, logs the exception, forces a
 * garbage collection and runs the action a second time. ForceGC exposes the same logged collection
 * on its own. Memory figures are logged in whole megabytes through integer division.
 */
using System;
using log4net;
using System.Web.Hosting;
using System.Web.Configuration;

namespace aqua.Utils
{
    public class MemoryManagementHelper
    {
        private static ILog _Log = LogManager.GetLogger(typeof(MemoryManagementHelper));

        public static void OutOfMemoryExceptionRecoveryExecutor(Action _action)
        {
            try
            {
                _action.Invoke();
            }
            catch (OutOfMemoryException e)
            {
                _Log.Warn($"Caught OutOfMemoryException when processing action.", e);

                // request GC collection, which could free some memory for us
                PerformForcedGC();

                // and retry
                _Log.Warn($"Trying to call the action again...");
                // The action can therefore run twice, so it must tolerate being re-executed after
                // partial work. An exception thrown by this retry is not caught and reaches the
                // caller.
                _action.Invoke();
                _Log.Warn($"Re-execution of action finished successfully. Current total memory {GC.GetTotalMemory(true) / (1024 * 1024)} MB.");
            }
        }

        public static void ForceGC()
        {
            PerformForcedGC();
        }

        private static void PerformForcedGC()
        {
            _Log.Info($"Trying to call GC.Collect(). Current total memory {GC.GetTotalMemory(false) / (1024 * 1024)} MB");
            GC.Collect();
            // Passing true makes GetTotalMemory wait for collection to finish, so the logged
            // figure reflects the memory that was freed.
            _Log.Info($"GC.Collect() finished. Current total memory {GC.GetTotalMemory(true) / (1024 * 1024)} MB.");
        }
    }
}
