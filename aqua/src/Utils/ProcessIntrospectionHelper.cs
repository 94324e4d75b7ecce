using System;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace aqua.Utils
{
    /// <summary>
    /// Describes the other threads of this process at the moment of a problem (e.g. a database deadlock),
    /// for the log. The stacks of other managed threads cannot be read on .NET Framework/Mono without a
    /// debugger, so the dump lists the threads of the process with their state, and the stack of the
    /// calling thread if it contains the searched name.
    /// </summary>
    public class ProcessIntrospectionHelper : IDisposable
    {
        private Process _process = Process.GetCurrentProcess();

        /// <summary>
        /// Returns a text dump: the caller's stack (if <paramref name="_namespaceOrMethod"/> is on it) and
        /// id/state of every other thread of the process.
        /// </summary>
        public string DumpOtherThreadsWithMethodOnStack(string _namespaceOrMethod)
        {
            StringBuilder sb = new StringBuilder();
            string ownStack = Environment.StackTrace;
            if (ownStack.IndexOf(_namespaceOrMethod, StringComparison.Ordinal) >= 0)
            {
                sb.AppendFormat("Current thread {0} ({1}):", Thread.CurrentThread.ManagedThreadId, Thread.CurrentThread.Name).AppendLine();
                sb.AppendLine(ownStack);
            }
            try
            {
                _process.Refresh();
                foreach (ProcessThread thread in _process.Threads)
                {
                    sb.AppendFormat("Thread {0}: {1}", thread.Id, thread.ThreadState);
                    if (thread.ThreadState == System.Diagnostics.ThreadState.Wait)
                        sb.AppendFormat(" ({0})", thread.WaitReason);
                    sb.AppendLine();
                }
            }
            catch (Exception ex)
            {
                sb.AppendLine("<threads of the process not available: " + ex.Message + ">");
            }
            return sb.ToString();
        }

        public void Dispose()
        {
            if (_process != null)
            {
                _process.Dispose();
                _process = null;
            }
        }
    }
}
