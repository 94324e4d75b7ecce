/*
 * Keeps a process-wide registry of long running tasks keyed by their Guid, and starts each
 * registered task on its own thread. Execute refuses a task when an unfinished controlled task
 * prevents it. Otherwise it registers the task under the shared lock and starts a runner, which
 * executes the task against the caller's customer database. For customer-aware tasks the runner
 * then publishes a finished event through SignalR. Finished tasks stay queryable for twelve hours,
 * and lookups by Guid remove older ones. Abort requests are forwarded to the registered task.
 */
using aqua.Exceptions;
using aqua.LongRunningTask;
using aqua.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using aqua.DataAccess.Util;
using Microsoft.Extensions.DependencyInjection;
using aqua.DI;
using aqua.DataAccess.Databases;
using aqua.DataAccess;
using aqua.SignalR.BackEnd;

namespace aqua.BusinessLogic.ServerSide.LongRunningTask
{
    /// <summary>
    /// Purpose: taking care of execution and progress tracking of long running tasks.
    /// </summary>
    public class ServerLongRunningTaskManager : IServerLongRunningTaskManager
    {
        private static readonly log4net.ILog _Log = log4net.LogManager.GetLogger(typeof(ServerLongRunningTaskManager));

        #region Facade Methods
        LongRunningTaskInfo IServerLongRunningTaskManager.Execute(LongRunningTask task)
        {
            return Execute(task);
        }

        /// <summary>
        /// To execute a long running task
        /// </summary>
        /// <param name="_task">The long running task to execute</param>
        public static LongRunningTaskInfo Execute(LongRunningTask _task)
        {
            LongRunningTaskInfo result;

            // The check and the insert share one lock, so two starts cannot both pass the check
            // before either of them is registered.
            lock (_Tasks)
            {
                foreach (IControlledLongRunningTask longRunningTask in _Tasks.Values.Where(t => t is IControlledLongRunningTask && !t.GetTaskInfo().IsFinished()).Cast<IControlledLongRunningTask>())
                {
                    if (longRunningTask.PreventsFromStarting(_task))
                        throw new LongRunningTaskStartFailureException(LongRunningTaskStartFailureType.PreventedByAnotherLongRunningTask);
                }

                result = _task.GetTaskInfo();

                // Dictionary.Add throws on a Guid that is already registered, so one task instance
                // cannot be started twice while it is still kept.
                _Tasks.Add(_task.Guid, _task);
            }
            // The thread is started outside the lock; the runner captures the customer id in its
            // constructor, still on the calling thread.
            Thread thr = new Thread(new LongRunningTaskRunner(_task).Run);
            thr.Start();
            return result;
        }

        /// <summary>
        /// Removes finished tasks
        /// </summary>
        private static void PerformCleanup()
        {
            // With the 720-minute keep time, a task that finished 13 hours ago is removed, and one
            // that finished 11 hours ago is kept.
            DateTime lastDateToKeep = DateTime.Now - TimeSpan.FromMinutes((double)_TaskInfoKeepTimeMinutes);
            lock (_Tasks)
            {
                // ToList collects the matches first, because removing from the dictionary while
                // enumerating it would throw.
                _Tasks
                    .Select(t => t.Value.GetTaskInfo())
                    .Where(ti => ti.IsFinished())
                    .Where(ti => ti.DateFinished.HasValue)                    
                    .Where(ti => ti.DateFinished < lastDateToKeep)
                    .ToList()
                    .ForEach(ti => _Tasks.Remove(ti.Guid));
            }
        }

        /// <summary>
        /// Returns the progress information about a task
        /// </summary>
        public static LongRunningTaskInfo GetLongRunningTaskInfo(string _guid)
        {

            lock (_Tasks)
            {
                // This runs while the lock is already held; C# locks are reentrant, so
                // PerformCleanup's own lock on _Tasks does not block.
                PerformCleanup();
                if (_Tasks.ContainsKey(_guid))
                    return _Tasks[_guid].GetTaskInfo();
                else
                    return null;
            }
        }

        /// <summary>
        /// To abort a task.
        /// </summary>
        public static void AbortLongRunningTask(string _guid)
        {
            lock (_Tasks)
            {
                if (_Tasks.ContainsKey(_guid))
                    _Tasks[_guid].Abort();
            }
        }
        #endregion

        #region Constructor
        #endregion

        #region Private Fields
        private static IDictionary<string, LongRunningTask> _Tasks = new Dictionary<string, LongRunningTask>();
        /// <summary>
        /// 12 hours in minutes, that is 720.
        /// </summary>
        private static readonly long _TaskInfoKeepTimeMinutes = 12 /*h*/ * 60;
        #endregion

        #region Inner Classes

        /// <summary>
        /// All long running tasks are run by this class via a thread
        /// </summary>
        private class LongRunningTaskRunner
        {
            private readonly int _CustomerId;
            private readonly LongRunningTask _Task;

            public LongRunningTaskRunner(LongRunningTask _task)
            {
                _Task = _task;
                // Read in the constructor, on the thread that called Execute, and applied on the
                // worker thread through ExecuteForGivenCustomerDatabase.
                _CustomerId = CustomerDatabaseManager.CustomerIdInCallContext;
            }

            public void Run()
            {
                try
                {
                    _Log.DebugFormat("Starting execution of LongRunningTask {0} of type {1}", _Task.Guid, _Task.TaskType);
                    MultiCustomerDatabaseIterator.ExecuteForGivenCustomerDatabase( _CustomerId , () => _Task.Execute() );
                    _Log.DebugFormat("Finished execution of LongRunningTask {0} of type {1}", _Task.Guid, _Task.TaskType);
                }
                catch (System.Exception e)
                {
                    string msg = string.Format("Failed to execute LongRunningTask {0} of type {1}. Task was created at: \n{2}", _Task.Guid, _Task.TaskType, StringUtils.PrependLines(_Task.CreatedAt.ToString(), ">>>>> "));
                    // The exception is logged and not rethrown, so it does not end the worker
                    // thread as an unhandled exception, and the finished event below is still
                    // sent.
                    _Log.Error(msg, e);
                }

                if (_Task is ICustomerAwareLongRunningTask)
                {
                    try
                    {
                        ICustomerAwareLongRunningTask task = _Task as ICustomerAwareLongRunningTask;
                        var taskInfo = _Task.GetTaskInfo();
                        ServiceLocator.ServiceProvider
                            .GetRequiredService<Services.DistributedCache.ISignalRService>()
                            .PublishLongRunningTaskFinishedSignalREvent(
                            new LongRunningTaskFinishedSignalREvent(task.CustomerId, _Task.Guid, taskInfo.Status)
                            );
                    }
                    catch (System.Exception e)
                    {
                        // A failed publish is only logged and does not change the task's status.
                        _Log.Error(string.Format("Failed to publish finished event of LongRunningTask {0} of type {1}", _Task.Guid, _Task.TaskType), e);
                    }
                }
            }
        }
        #endregion
    }
}
