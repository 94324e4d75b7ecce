/*
 * A commit command that updates the last-execution fields of one test job execution through
 * TestCaseDataManager. If the update throws, the stack trace captured at construction is logged
 * with the ">>>>> " marker, and the exception is then rethrown with a bare throw, which keeps its
 * original stack. Overrides returns true only for another command of this type whose execution has
 * the same id.
 */
using System;
using System.Diagnostics;

using NHibernate;
using log4net;

using aqua.Dto.TestScenarios;
using aqua.Utils;

namespace aqua.DataAccess.NHibernateSupport.CommitCommands {
	internal class UpdateLastExecutionFieldsCommitCommand : ICommitCommand {


		private static ILog _Log = LogManager.GetLogger(typeof(UpdateLastExecutionFieldsCommitCommand));

		private TestJobExecution _TJE;

		// for debugging purposes. remember from where this command was created
		private StackTrace _CreatedAt;


		public UpdateLastExecutionFieldsCommitCommand(TestJobExecution _tje) {
			_TJE = _tje;
			_CreatedAt = new StackTrace();
		}

		public void Execute(ISession _session) {
			_Log.DebugFormat("Executing UpdateLastExecutionFieldsCommitCommand for TJE.Id:{0}", _TJE.Id);

			try {
				TestCaseDataManager.UpdateLastExecutionFieldsOnCommit(_TJE);
			} catch {
				_Log.ErrorFormat("Exception occurred in UpdateLastExecutionFieldsCommitCommand which was constructred at: \n{0}", _CreatedAt.ToString().PrependLines(">>>>> "));
				throw;
			}
		}

		public bool Overrides(ICommitCommand _other) {
			var otherCommand = _other as UpdateLastExecutionFieldsCommitCommand;

			if (otherCommand == null) return false;

			return otherCommand._TJE.Id == _TJE.Id;
		}

		public String Dump() {
			return String.Format("UpdateLastExecutionFieldsCommitCommand: TJE.Id:{0}", _TJE.Id);
		}
	}
}
