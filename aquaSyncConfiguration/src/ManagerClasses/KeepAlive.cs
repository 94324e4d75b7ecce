/*
 * Sends a keep-alive call to the server's user manager from a timer, starting 200 ms after Start
 * and then once a minute. Each tick restores the stored session first, because timer callbacks run
 * on pool threads whose call context lacks it. Ticks are serialized by a lock. On a session-type
 * permission error the tick logs in again and retries once, and every other failure is swallowed
 * so the timer keeps firing. StopRequest sets a flag checked at the start of each tick and
 * disposes the timer.
 */
using System;
using System.Threading;
using aqua.Dto.Security;
using aqua.Exceptions;
using log4net;

namespace aquaSyncConfiguration.ManagerClasses
{
    internal class KeepAlive
    {
        private static ILog _Log = LogManager.GetLogger(typeof(KeepAlive));

        private static object _LockObject = new object();

        private static bool _StopRequest = false;

        private static Timer _Timer = null;
        private const int _DueTime = 200;
        private const int _Period = 1000 * 60;
        private const int _RecoverPeriod = 1000 * 5;

        public static void Start()
        {
            if (_Timer == null)
            {
                // Start is idempotent while a timer exists.
                _Timer = new Timer(new TimerCallback(SendKeepAliveSignal), null, _DueTime, _Period);
            }
        }

        private static void SendKeepAliveSignal(object _state)
        {
            if (_StopRequest)
            {
                return;
            }
            // A tick that fires while the previous one is still waiting on the server blocks here
            // instead of running concurrently.
            lock (_LockObject)
            {
                try
                {
                    InterfaceManager.SetSession();
                    InterfaceManager.UserManager.KeepAlive();
                }
                catch (PermissionException e)
                {
                    // Only session permission errors trigger a relogin; other permission errors
                    // end the tick silently.
                    if (e.PermissionExceptionType == PermissionExceptionType.Session)
                    {
                        try
                        {
                            SecurityManager.ReLogin();
                            InterfaceManager.UserManager.KeepAlive();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public static void StopRequest()
        {
            _StopRequest = true;
            _Timer.Dispose();
        }
    }
}
