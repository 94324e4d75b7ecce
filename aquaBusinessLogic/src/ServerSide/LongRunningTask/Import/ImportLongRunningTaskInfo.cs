using System;
using System.Collections.Generic;
using aqua.Dto.Import;
using aqua.LongRunningTask;

namespace aqua.BusinessLogic.ServerSide.LongRunningTask.Import
{
    /// <summary>
    /// Progress of an import from file: besides the counts, the step it is in, the steps it
    /// will run and, at the end, the rows that could not be imported.
    /// </summary>
    [Serializable]
    public class ImportLongRunningTaskInfo : LongRunningTaskInfo
    {
        private readonly object _lock = new object();

        public ImportLongRunningTaskInfo(string _guid, LongRunningTaskType _taskType)
            : base(_guid, _taskType)
        {
            Phase = ImportLongRunningTaskPhase.Initializing;
            PlannedPhases = new List<ImportLongRunningTaskPhase>();
            Errors = new List<ImportError>();
        }

        /// <summary>
        /// The step the import is in.
        /// </summary>
        public ImportLongRunningTaskPhase Phase { get; private set; }

        /// <summary>
        /// The steps this import runs (known once the file was read).
        /// </summary>
        public IList<ImportLongRunningTaskPhase> PlannedPhases { get; private set; }

        /// <summary>
        /// The errors of the rows that were not imported.
        /// </summary>
        public IList<ImportError> Errors { get; private set; }

        /// <summary>
        /// Reports the step and the counts. A list of steps, when given, replaces the planned
        /// steps.
        /// </summary>
        public void UpdateProgress(ImportLongRunningTaskPhase _phase, int _TasksCompleted, int _TasksTotal, int _TasksFailed, string _MessageId = null, List<ImportLongRunningTaskPhase> reason = null)
        {
            lock (_lock)
            {
                Phase = _phase;
                if (reason != null)
                {
                    PlannedPhases = new List<ImportLongRunningTaskPhase>(reason);
                }
            }
            UpdateProgress(_TasksCompleted, _TasksTotal, _TasksFailed, _MessageId);
        }

        /// <summary>
        /// Ends the import in the given step, with the errors of the rows not imported.
        /// </summary>
        public void SetFinalStatus(LongRunningTaskStatus _Status, ImportLongRunningTaskPhase _phase, int _TasksCompleted, int _TasksTotal, int _TasksFailed, string _MessageId = null, IList<ImportError> _errors = null)
        {
            lock (_lock)
            {
                Phase = _phase;
                Errors = _errors != null ? new List<ImportError>(_errors) : new List<ImportError>();
            }
            SetFinalStatus(_Status, _TasksCompleted, _TasksTotal, _TasksFailed, _MessageId, null);
        }
    }
}
