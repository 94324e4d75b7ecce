/*
 * Collects after-transaction commands of one kind and runs them later in priority order.
 * RegisterCommand logs each command. Then, under a lock on the list, it nulls every earlier entry
 * that the new command overrides and appends the new one. ExecuteCommands skips the nulled slots,
 * sorts the rest by descending Priority and runs each in turn.
 */
using log4net;
using System.Collections.Generic;
using System.Linq;

namespace aqua.DataAccess.NHibernateSupport.CommitCommands
{
    /// <summary>
    ///     Holds after-transation commands and handles their execution.
    /// </summary>
    /// <typeparam name="TCommand">Type of the command that will be executed. Commands are executed in the order of their priorities.</typeparam>
    internal class AfterTransactionCommandsHandler<TCommand>
        where TCommand : IAfterTransactionCommand
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(AfterTransactionCommandsHandler<TCommand>).GetGenericTypeDefinition());
        /// <summary>
        /// Overridden commands are set to null instead of being removed, so indexes stay valid
        /// during the scan and the list keeps registration order.
        /// </summary>
        private readonly IList<IAfterTransactionCommand> _commands = new List<IAfterTransactionCommand>();

        public void RegisterCommand(TCommand command)
        {
            _log.DebugFormat("Registering {0}: {1}", typeof(TCommand).Name, command.Dump());

            lock (_commands)
            {
                for (var i = 0; i < _commands.Count; i++)
                {
                    // Example: registering a second command for the same key as an earlier one
                    // leaves [null, new], so only the newer command runs.
                    if (_commands[i] != null && command.Overrides(_commands[i]))
                    {
                        _log.DebugFormat("The command has been removed because it was overridden by another one. Old:  {0} New: {1}",
                                        _commands[i].Dump(),
                                        command.Dump());

                        _commands[i] = null;
                    }
                }

                _commands.Add(command);
            }
        }

        public void ExecuteCommands()
        {
            // OrderByDescending is stable, so commands with equal Priority run in registration
            // order, and a priority 80 command runs before a priority 10 one.
            var commands = _commands.Where(cmd => cmd != null).OrderByDescending(cmd => cmd.Priority).ToList();

            // When no live commands remain, nothing runs and nothing is logged.
            if (commands.Count == 0) return;

            _log.DebugFormat("Executing {0} {1}s", commands.Count, typeof(TCommand).Name);

            foreach (var command in commands)
            {
                _log.DebugFormat("Executing {0}: {1}", typeof(TCommand).Name, command.Dump());
                command.Execute();
            }

            _log.DebugFormat("Execution of {0} {1}s has finished.", commands.Count, typeof(TCommand).Name);
        }
    }
}
