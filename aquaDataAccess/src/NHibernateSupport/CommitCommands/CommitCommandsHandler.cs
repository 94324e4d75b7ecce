/*
 * Queues commit commands and runs them against an NHibernate session. AddCommand appends each
 * command under a lock, first nulling any queued command that the new one overrides. ExecuteAll
 * drops the nulls and switches the session to commit-time flushing. It then flushes before each
 * command and runs the commands in queue order. Finally it restores the flush mode and empties the
 * queue.
 */
using log4net;
using NHibernate;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace aqua.DataAccess.NHibernateSupport.CommitCommands
{
    internal class CommitCommandsHandler
    {
        private static ILog _Log = LogManager.GetLogger(typeof(CommitCommandsHandler));

        private IList<ICommitCommand> _Commands = new List<ICommitCommand>();

        public void AddCommand(ICommitCommand _cmd)
        {
            lock (_Commands)
            {
                for (int i = 0; i < _Commands.Count; i++)
                {
                    if (_Commands[i] != null)
                    {
                        if (_cmd.Overrides(_Commands[i]))
                        {
                            _Commands[i] = null;
                        }
                    }
                }

                _Commands.Add(_cmd);
            }
        }

        public void ExecuteAll(ISession _session)
        {
            // Replaces the list with a compacted copy that has no overridden slots, so IsEmpty and
            // DumpAllToString see only live commands afterwards.
            _Commands = _Commands.Where(cmd => cmd != null).ToList();

            if (_Commands.Count == 0)
            {
                return;
            }

            _Log.DebugFormat("Executing {0} commit-commands.", _Commands.Count);

            // The previous mode is kept so it can be put back once all commands have run.
            FlushMode oldFlushMode = _session.FlushMode;
            _session.FlushMode = FlushMode.Commit;

            foreach (var command in _Commands)
            {
                // Commiting commands often change the session state.
                // Therefore a flush is forced before every command.
                _session.Flush();

                command.Execute(_session);
            }

            _session.FlushMode = oldFlushMode;

            _Log.DebugFormat("Executing of {0} commit-commands finished.", _Commands.Count);
            // The queue is cleared after running so the same commands are not executed again on
            // the next call.
            _Commands.Clear();
        }

        /// <summary>
        /// Counts slots, so before ExecuteAll the count includes nulled ones. An added command is
        /// always appended, so a non-empty list holds at least one live command.
        /// </summary>
        public bool IsEmpty()
        {
            return _Commands.Count == 0;
        }

        /// <summary>
        /// Produces one line per live command, in queue order.
        /// </summary>
        public string DumpAllToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var command in _Commands)
            {
                if (command != null)
                {
                    sb.AppendLine(command.Dump());
                }
            }

            return sb.ToString();
        }
    }
}
