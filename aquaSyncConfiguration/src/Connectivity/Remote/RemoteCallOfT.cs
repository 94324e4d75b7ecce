using System;
using System.IO;
using System.Net;
using System.Runtime.Remoting;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;
using aqua.Exceptions;
using aqua.Utils;
using aquaSyncConfiguration.Common;
using aquaSyncConfiguration.Forms.Remote;
using aquaSyncConfiguration.ManagerClasses;
using DevExpress.XtraEditors;
using log4net;

namespace aquaSyncConfiguration.Connectivity.Remote
{
    /// <summary>
    /// Wraps a call to remote server.
    /// </summary>
    /// <remarks>
    /// Note a new thread is started in which the call is executed, and
    /// main thread waits for finish to avoid gui lockups
    /// </remarks>
    public class RemoteCall<T> : IRemoteCall
    {
        #region Constants, Fields, Delegates, Events, Enums, Nested Classes
        /// <summary>
        /// There must be 5 seconds in a row without response
        /// for process to be shown visually
        /// </summary>
        private const int WAIT_SECONDS_BEFORE_POPUP = 5;
        /// <summary>
        /// Created only when the call is still busy after the initial wait and the process is
        /// interactive; released in the finally block of Execute.
        /// </summary>
        private RemoteCallDialog _RemoteCallDialog;

        public delegate T RemoteCallDelegate();

        /// <summary>
        /// Every read and write of the state fields below happens under _Lock; the worker thread
        /// sets the result or error and clears this flag in the same lock, so the waiting thread
        /// never sees a cleared flag without the outcome.
        /// </summary>
        private volatile bool _WorkInProgress;
        private volatile object _Result;
        private volatile object _Lock = new object();
        private volatile Exception _Error;
        private volatile RemoteCallParameters _Parameters;

        private RemoteCallDelegate _Delegate;

        #endregion

        #region Constructor
        public RemoteCall(RemoteCallParameters _paramters, RemoteCallDelegate _delegate)
        {
            _Delegate = _delegate;
            _Parameters = _paramters;
        }

        public RemoteCall(RemoteCallParameters _paramters)
        {
            _Parameters = _paramters;
        }

        public RemoteCall(RemoteCallDelegate _delegate)
        {
            _Delegate = _delegate;
        }
        #endregion

        #region Exposed methods

        public bool IsFinished()
        {
            lock (_Lock)
            {
                return !_WorkInProgress;
            }
        }

        public bool IsSuccessful()
        {
            lock (_Lock)
            {
                return _Error == null;
            }
        }

        public static T Execute(RemoteCallParameters _paramters, RemoteCallDelegate _delegate)
        {
            var wrapper = new RemoteCall<T>(_paramters, _delegate);
            return wrapper.Execute();
        }

        public T Execute(RemoteCallParameters _params)
        {
            _Parameters = _params;
            return Execute();
        }

        /// <summary>
        /// Wraps the remote call in separate thread.
        /// </summary>
        /// <remarks>
        /// Run in thread, since network calls block, which is not appropriate when GUI is displayed,
        /// it would block the GUI (which could be even worse - whole app).
        /// However, there are two facts. First, calls to remote methods are synchronized via
        /// remoting mechanism, that is exactly one call is allowed and others must wait (this can be
        /// blocking, but FI introduces full lockdown, when more than X remote calls are in progress,
        /// this can happen after too many process starts). Second, GUI thread must not handle remote
        /// calls which are blocking otherwise GUI mostly becames unavailable. If you can't restrict giving
        /// of connection parameters only to the GUI thread (since there are also support tools), we make
        /// remote call thread the appointed one for handling it. Nunit tests work in GUI thread.
        /// </remarks>
        public T Execute()
        {
            try
            {
                // A call made from inside a RemoteCallSequence worker already runs off the GUI
                // thread, so it runs inline; starting another thread and a dialog there would nest
                // waits.
                if (InRemoteCallsWrapperThread)
                {
                    DoWork();
                }
                else
                {
                    // Must be set before the thread starts, otherwise the polling loop could see
                    // false and return before the worker has begun.
                    _WorkInProgress = true;
                    var thread = new Thread(DoWork) {IsBackground = true};
                    Program.SetUICurrentCultureForThread(thread);
                    thread.Start();
                    using (new WaitState())
                    {
                        // Polls up to 500 times with a 10 ms sleep, about 5 seconds, matching
                        // WAIT_SECONDS_BEFORE_POPUP, before deciding whether a dialog is needed;
                        // fast calls never show one.
                        for (var i = 0; i < 500; i++)
                        {
                            lock (_Lock)
                            {
                                if (!_WorkInProgress)
                                    break;
                            }
                            Thread.Sleep(10);
                        }
                    }

                    // Non-interactive processes and NUnit runs cannot show a modal dialog, so they
                    // keep polling until the worker ends.
                    if (UserInteractive)
                    {
                        bool busy = false;
                        lock (_Lock)
                        {
                            busy = _WorkInProgress;
                        }

                        if (busy)
                        {
                            // The dialog receives this call and can check IsFinished to learn when
                            // the worker is done.
                            _RemoteCallDialog = new RemoteCallDialog(this);
                            _RemoteCallDialog.ShowDialog();
                            _RemoteCallDialog.Close(); // force closing since during force exit of the thread we won't need the dialog
                        }
                    }
                    else
                    {
                        while (true)
                        {
                            lock (_Lock)
                            {
                                if (!_WorkInProgress)
                                    break;
                            }
                            Thread.Sleep(10);
                        }
                    }
                }

                T ret = default(T);
                Exception error;
                lock (_Lock)
                {
                    error = _Error;
                    // A null result stays default(T), which avoids a null-to-value-type cast when
                    // T is a struct.
                    if (_Result != null)
                        ret = (T)_Result;
                }

                // Messages appear only for interactive runs that did not ask for IgnoreExceptions;
                // the error is thrown afterwards in every case.
                if (error != null && UserInteractive && _Parameters.DontHave(RemoteCallParameters.IgnoreExceptions))
                {

                    if (error is RemoteCallFailedException && UserInteractive)
                    {
                        XtraMessageBox.Show("Network connectivity has been lost. Pleasy try to restore connectivity.", "Network failure");
                    }

                    if (error is PermissionException)
                    {
                        if (_Parameters.Has(RemoteCallParameters.IgnorePermissionErrors))
                        {
                            _Log.Info("Permission exception during remoting call, but ignoring this");
                        }
                        else
                        {
                            HandlePermissionException((PermissionException)error);
                            // After the user has been shown the permission message, the error is
                            // wrapped so callers can tell a handled failure by its type.
                            error = new RemoteCallFailedException(error);
                        }
                    }
                }

                if (error != null)
                {
                    throw error;
                }
                return ret;
            }
            finally
            {
                if (_RemoteCallDialog != null)
                {
                    _RemoteCallDialog.Close();
                    _RemoteCallDialog.Dispose();
                    _RemoteCallDialog = null;
                }
            }
        }




        /// <summary>
        /// Do the real work.
        /// </summary>
        protected void DoWork()
        {
            InterfaceManager.SetSession();
            
            Exception e = null;
            int maxAttempts = 3;
            // Treated as a flag combination: NoRetries allows exactly one attempt; otherwise 3.
            if ((_Parameters & RemoteCallParameters.NoRetries) != 0)
            {
                maxAttempts = 1;
            }
            for (int i = 0; i < maxAttempts; i++)
            {
                try
                {
                    var x = _Delegate();
                    lock (_Lock)
                    {
                        _Result = x;
                        _WorkInProgress = false;
                    }
                    return;
                }
                catch (SerializationException ex)
                {
                    _Log.Info("Network exception caught during remoting call", ex);
                    e = ex;
                }
                catch (IOException ex2)
                {
                    _Log.Info("Network exception caught during remoting call", ex2);
                    e = ex2;
                }
                catch (WebException ex3)
                {
                    _Log.Info("Network exception caught during remoting call", ex3);
                    e = ex3;
                }
                catch (RemotingException ex4)
                {
                    _Log.Info("Network exception caught during remoting call", ex4);
                    e = ex4;
                }
                catch (PermissionException ex)
                {
                    e = ex;
                    // A lost session is the only permission error that is retried, after re-login;
                    // all others end the call right away.
                    if (ex.PermissionExceptionType == PermissionExceptionType.LicenseSessionLost)
                    {
                        _Log.Info("session lost, trying to re-login");
                        try
                        {
                            SecurityManager.ReLogin();
                            // Re-login on the last attempt gives the delegate one more try, so a
                            // lost session cannot use up the final attempt. Re-login on an earlier
                            // attempt still counts as one.
                            if (i == maxAttempts - 1)
                            {
                                i--; /* split as many attempts as there were before re-login, re-login do not count as one attempt */
                            }
                            continue;
                        }
                        catch (PermissionException loginEx)
                        {
                            // A permission failure during re-login replaces the original error,
                            // since it states why the session could not be restored.
                            lock (_Lock)
                            {
                                _WorkInProgress = false;
                                _Error = loginEx;
                            }
                            return;
                        }
                        catch (Exception)
                        {
                            lock (_Lock)
                            {
                                _WorkInProgress = false;
                                _Error = ex;
                            }
                            return;
                        }
                    }
                    lock (_Lock)
                    {
                        _WorkInProgress = false;
                        _Error = ex;
                    }
                    return;
                }
                catch (Exception ex)
                {
                    _Log.Warn("Remoting call returned unknown exception, passing control over", ex);
                    lock (_Lock)
                    {
                        _Error = ex;
                        _WorkInProgress = false;
                    }
                    return;
                }

                // within this try-catch we can be only when exception was caught, handle this case:
                ReportProgress();
                // Back-off grows with the attempt: 0 s after the first failure, 1 s after the
                // second, 2 s after the third.
                Thread.Sleep(i * 1000); // to avoid immediately closing subsequent calls in case server is temporarily unavailable
            }

            // Reached only when every attempt failed with a network exception.
            lock (_Lock)
            {
                _WorkInProgress = false;
                _Error = new RemoteCallFailedException(e);
            }
        }


        private void HandlePermissionException(PermissionException _ex)
        {
            _Log.Warn("Permission exception caught during remoting call", _ex);

            string msg = null;
            bool stop = false;

            // Every case other than LicenseForbidsAction and the default sets stop; both branches
            // below only differ in the spacing of the text.
            switch(_ex.PermissionExceptionType)
            {
                case PermissionExceptionType.LicenseLimitExceeded:
                    msg = @"Connection to the server cannot be established because all licenses are currently in use. Please contact administrator.";
                    stop = true;
                    break;
                case PermissionExceptionType.NoLicenseAssigned:
                case PermissionExceptionType.LicenseInactive:
                    msg = @"Connection to the server cannot be established because you do not have any active license assigned for this client anymore. Please contact your administrator.";
                    stop = true;
                    break;
                case PermissionExceptionType.AccountInactive:
                    msg = "Your account has been deactivated by administrator.";
                    stop = true;
                    break;
                case PermissionExceptionType.AccountDeleted:
                    msg = "Your account has been deleted by administrator.";
                    stop = true;
                    break;
                case PermissionExceptionType.LicenseSessionLost:
                    msg = "Your session is lost.";
                    stop = true;
                    break;
                case PermissionExceptionType.MultipleAccountsForOneUsername:
                    msg = "There exist two or more accounts related to your username. Please contact your administrator.";
                    stop = true;
                    break;
                case PermissionExceptionType.LicenseForbidsAction:
                    msg = "Your license does not allow to execute this operation.";
                    break;
                default:
                    msg = "You are not allowed to execute this operation.";
                    break;
            }

            if (UserInteractive)
            {
                if (stop)
                {
                    XtraMessageBox.Show("Permission issue" + msg);
                }
                else
                {
                    XtraMessageBox.Show("Permission issue " + msg);
                }
            }
        }




        private void ReportProgress()
        {
        }
        #endregion

        #region Properties
        private static bool UserInteractive
        {
            get
            {
                // NUnit runners count as user-interactive on Windows, so they are excluded by
                // command line to keep tests from blocking on dialogs. Mono's UserInteractive is
                // always false, while its WinForms client is interactive all the same.
                return (Environment.UserInteractive || Type.GetType("Mono.Runtime") != null)
                    && !Environment.CommandLine.Contains("nunit-x86.exe")
                    && !Environment.CommandLine.Contains("nunit.exe")
                    && !Environment.CommandLine.Contains("nunit-agent.exe");
            }
        }

        private static bool InRemoteCallsWrapperThread
        {
            get
            {
                // Depends on RemoteCallSequence naming its worker thread with this prefix.
                return Thread.CurrentThread.Name != null && Thread.CurrentThread.Name.StartsWith(RemoteCallSequence.RemoteCallSequenceThreadNamePrefix);
            }
        }
        #endregion

        #region Log
        private static ILog _Log = LogManager.GetLogger(typeof(RemoteCall<object>));
        #endregion
    }
}
