using System;
using System.Security;
using System.Threading;
using System.Windows.Forms;
using aqua.Exceptions;
using aquaSyncConfiguration.Common;
using aquaSyncConfiguration.Controls.Progress;
using aquaSyncConfiguration.Forms.Remote;
using DevExpress.XtraEditors;
using log4net;

namespace aquaSyncConfiguration.Connectivity.Remote
{
    /// <summary>
    /// Ensures thread-safety of the subsequent remote calls and
    /// also takes care of handling long operations (what would block the GUI thread otherwise).
    /// </summary>
    /// <remarks>
    /// <para>
    /// At some point, we will probably want to run some further operations and the first idea
    /// usually is to create a new thread and run them in it. On the other hand, each time remote call is
    /// invoked, <see cref="RemoteCall&lt;T&gt;"/> tries to run in a new thread and waits until it completes
    /// to return back. If there are too many calls and some of them block probably because of server
    /// call, you might either block GUI or get lost in conflicting threads writing in TextBox etc.
    /// </para>
    /// <para>
    /// It is occured primarily at using of a <see cref="ProgressDisplayer"/>. This is why we created this class,
    /// to ensure all subsequent remote calls are invoked sequentially. Also providing any progress directly to the
    /// <see cref="ProgressDisplayer"/> could cause some synchonization problems. Here we know that
    /// all calls will be invoked sequentially and will pass the progress to the <see cref="ProgressDisplayer"/>.
    /// Unfortunately the progress is not clear at the moment - we have to implement some infrastructure
    /// first.
    /// </para>
    /// </remarks>
    public class RemoteCallSequence : IDisposable
    {
        #region Constants, Fields, Delegates, Events, Enums, Nested Classes
        private volatile Thread _Thread;
        private volatile Exception _Error;
        private volatile IRemoteCallSequenceProgressDialog _ProgressDialog;
        private volatile bool _DisposeDialog;
        private volatile bool _AbortRequested;
        /// <summary>
        /// Thread names start with this prefix so RemoteCall can detect that it already runs on a
        /// sequence thread.
        /// </summary>
        internal static string RemoteCallSequenceThreadNamePrefix = typeof(RemoteCallSequence).Name + "Thread";
        /// <summary>
        /// Milliseconds the GUI waits for the worker to finish voluntarily after abort is
        /// requested, before Thread.Abort.
        /// </summary>
        private volatile int _AbortTimeout = 5000;
        private volatile object _Lock = new object();
        #endregion

        #region Constructor
        /// <summary>
        /// c'tor
        /// </summary>
        /// <param name="_progressForm">A dialog which implements <see cref="IRemoteCallSequenceProgressDialog"/>.</param>
        public RemoteCallSequence(IRemoteCallSequenceProgressDialog _progressForm)
        {
            _ProgressDialog = _progressForm;
        }

        /// <summary>
        /// c'tor
        /// </summary>
        public RemoteCallSequence()
        {
            // A dialog created here is owned and disposed by this instance; a dialog passed in
            // stays with the caller.
            _ProgressDialog = new DefaultRemoteCallSequenceProgressDialog();
            _DisposeDialog = true;
        }
        #endregion

        #region Exposed methods
        /// <summary>
        /// Calls the method specified in the <paramref name="_action"/> and reports its progress in a given dialog.
        /// </summary>
        public void Execute(Action _action)
        {
            // Exceptions are caught inside the thread because an unhandled exception on a
            // background thread would end the process; it is kept and rethrown on the calling
            // thread.
            _Thread = new Thread(
                () =>
                    {
                        try
                        {
                            _action();
                        }
                        catch(Exception ex)
                        {
                            _Log.Error("Execute: exception occurred", ex);
                            lock (_Lock)
                            {
                                _Error = ex;
                            }
                        }

                        // Tells the dialog to close; this happens on success and on error, so
                        // ShowDialog always returns.
                        if (_ProgressDialog != null)
                            _ProgressDialog.RemoteCallFinished = true;
                    });
            _Thread.IsBackground = true;
            _Thread.Name = RemoteCallSequenceThreadNamePrefix + "_" + Guid.NewGuid().ToString();

            Program.SetUICurrentCultureForThread(_Thread);
            _Thread.Start();

            // If the action already finished, the dialog is skipped; RemoteCallFinished is already
            // set, so showing it would not be needed.
            if (_Thread.IsAlive)
            {
                DialogResult dr = _ProgressDialog.ShowDialog();
                // Abort is the dialog result for user cancellation; any other result means the
                // work completed.
                if (dr == DialogResult.Abort)
                {
                    TryStopWorkerThread();
                }
            }

            lock (_Lock)
            {
                if (_Error != null && !(_Error is ThreadAbortException))
                {
                    // Rethrown on the caller thread, so the stack trace of the worker is replaced.
                    throw _Error;
                }
            }
        }

        /// <summary>
        /// If true, you should exit the <c>_delegate</c> of the <see cref="Execute" />
        /// method passed as a parameter as soon as possible. You can either throw exception
        /// or simply return from it. Exception, however, allows to immediately unwind the stack.
        /// Note that you should avoid modifying any data when this property is true, since
        /// data consistency cannot be stressed beyond this.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This property is valid in a scenario, where user wants to cancel the operation or close the
        /// app etc. Then <see cref="Execute"/> is called to wrap calls which cannot be stopped means
        /// they lock the remote end for longer time, and <c>AbortRequested</c> becames usefull in
        /// this moment. Just short-circuit.
        /// </para>
        /// <para>
        /// On the other hand, it can be useful when you do not need to know, whether
        /// the process was aborted or aborted because of error. Just use this as a break condition
        /// and let <see cref="Execute"/> reports you eventuall errors via exception.
        /// </para>
        /// </remarks>
        public bool AbortRequested
        {
            get 
            { 
                lock(_Lock)
                {
                    return _AbortRequested;
                }
            }
        }

        /// <summary>
        /// If there's a thread currenlty running - tries to close it (timeout specified via <c>_AbortTimeout</c>).
        /// </summary>
        public void Dispose()
        {
            if (_Thread != null && _Thread.IsAlive)
            {
                // log this!
                _Log.InfoFormat("Disposing RemoteCallsWrapper whilst its thread ({0}) is still active. This might happen when user cancelled the operation which hung at server call.", _Thread.Name);
            }

            if (_DisposeDialog && _ProgressDialog != null)
            {
                // Execute can end with an exception, so the owned dialog is disposed here rather
                // than inside Execute.
                _ProgressDialog.Dispose(); // explicit caller is Execute(), which might silently return if exception thrown
            }
            _ProgressDialog = null;
        }

        public IRemoteCallSequenceProgressDialog ProgressDialog
        {
            get
            {
                return _ProgressDialog;
            }
        }
        #endregion

        #region Auxiliary methods
        private void TryStopWorkerThread()
        {
            lock (_Lock)
            {
                // Set first so a cooperative action can notice AbortRequested and exit within the
                // timeout.
                _AbortRequested = true;
            }
            // Deadline from the wall clock: with 5000 ms the loop checks about 500 times before
            // forcing the abort.
            long deadline = DateTime.Now.AddMilliseconds(_AbortTimeout).Ticks;
            using (new WaitState())
            {
                while (DateTime.Now.Ticks < deadline)
                {
                    if (!_Thread.IsAlive)
                        break;
                    Thread.Sleep(10);
                }
            }
            // Thread.Abort is the last resort for an action that ignores AbortRequested, for
            // example one blocked in a server call.
            if (_Thread.IsAlive)
                _Thread.Abort();
        }

        #endregion

        /// <summary>
        /// Calls given action within remote call wrapper, shows notifications in case of exceptions.
        /// </summary>
        public static CallExecutionStatus ExecuteWithDefaults(Action<RemoteCallSequence> _action)
        {
            return ExecuteWithDefaults(_action, true);
        }

        /// <summary>
        /// Calls given action within remote call wrapper, shows notifications in case of exceptions.
        /// </summary>
        public static CallExecutionStatus ExecuteWithDefaults(Action<RemoteCallSequence> _action, bool _ignoreRemoteCallFailedExceptions)
        {
            try
            {
                using(var call = new RemoteCallSequence())
                {
                    call.Execute(() => _action(call));
                    // Cancelled means the user asked to abort, even if the action then ended
                    // normally.
                    return call.AbortRequested ? CallExecutionStatus.Aborted : CallExecutionStatus.Success;
                }
            }
            catch(RemoteCallFailedException upperEx)
            {
                var ex = upperEx.InnerException;
                if (_ignoreRemoteCallFailedExceptions)
                {
                    return CallExecutionStatus.Error;
                }
                else
                {
                    // Rethrowing the inner exception drops the wrapper and its stack trace.
                    throw ex;
                }
            }
        }

        #region Log
        private static ILog _Log = LogManager.GetLogger(typeof(RemoteCallSequence));
        #endregion
    }
}
