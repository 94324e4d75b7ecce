/*
 * A commit command that, when executed, asks TestCaseDataManager to recalculate the last-execution
 * history for one execution header. It captures a stack trace at construction so that a failure in
 * Execute can log where the command was created before the exception is rethrown. Overrides
 * returns true only for another command of this type with the same header id.
 */
using System;
using System.Diagnostics;

using NHibernate;
using log4net;

using aqua.Dto.TestScenarios;
using aqua.Utils;

namespace aqua.DataAccess.NHibernateSupport.CommitCommands {
	internal class RecalculateLastExecutionHistoryCommitCommand : ICommitCommand {


		private static ILog _Log = LogManager.GetLogger(typeof(RecalculateLastExecutionHistoryCommitCommand));

		private TestJobExecutionHeader _Exec;

		// for debugging purposes. remember from where this command was created
		private StackTrace _CreatedAt;


		public RecalculateLastExecutionHistoryCommitCommand(TestJobExecutionHeader _exec) {
			_Exec = _exec;
			// Captures the stack of the constructing thread at this point. The catch block below
			// logs it with the ">>>>> " marker passed to PrependLines.
			_CreatedAt = new StackTrace();
		}

		public void Execute(ISession _session) {
			_Log.DebugFormat("Executing RecalculateLastExecutionHistoryCommitCommand for TestJobExecution:{0}", _Exec.Id);

			try {
				TestCaseDataManager.RecalculateLastExecutionHistoryOnCommit(_Exec);
			} catch (Exception ex) {
				_Log.ErrorFormat("Exception occurred in RecalculateLastExecutionHistoryCommitCommand which was constructred at: \n{0}", _CreatedAt.ToString().PrependLines(">>>>> "));
				throw ex;
			}
		}

		public bool Overrides(ICommitCommand _other) {
			var otherCommand = _other as RecalculateLastExecutionHistoryCommitCommand;

			if (otherCommand == null) return false;

			return otherCommand._Exec.Id == _Exec.Id;
		}

		public String Dump() {
			return String.Format("RecalculateLastExecutionHistoryCommitCommand: TestJobExecution:{0}", _Exec.Id);
		}
	}
}
