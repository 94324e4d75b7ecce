using System;
using System.Diagnostics;
using NHibernate;
using log4net;

using aqua.Dto.TestScenarios;
using aqua.DataAccess;
using aqua.Utils;

namespace aqua.DataAccess.NHibernateSupport.CommitCommands {
	/// <summary>
	/// Stamps LastModified on one test job execution at commit time.
	/// </summary>
	internal class SetTJELastModifiedCommitCommand : ICommitCommand {


		private static ILog _Log = LogManager.GetLogger(typeof(SetTJELastModifiedCommitCommand));

		private TestJobExecution _TJE;

		// for debugging purposes. remember from where this command was created
		private StackTrace _CreatedAt;


		public SetTJELastModifiedCommitCommand(TestJobExecution _tje) {
			_TJE = _tje;
			// The stack trace is kept so that a failure at commit can be logged together with the
			// place that queued the command.
			_CreatedAt = new StackTrace();
		}

		public void Execute(ISession _session) {
			_Log.DebugFormat("Executing SetTJELastModifiedCommitCommand for TJE.Id:{0}", _TJE.Id);

			try {
				// although the last modified is most likely already set to right time, when any child has been modified it is being refreshed even if its properties were not changed.
				_TJE.LastModified = DateTime.Now;
			} catch (Exception ex) {
				_Log.ErrorFormat("Exception occurred in SetTJELastModifiedCommitCommand which was constructred at: \n{0}", _CreatedAt.ToString().PrependLines(">>>>> "));
				// "throw ex" resets the stack trace of the exception; the logged creation trace is
				// the remaining pointer to the origin.
				throw ex;
			}
		}

		/// <summary>
		/// Commands for the same execution id are deduplicated, so the timestamp is set once per
		/// commit.
		/// </summary>
		public bool Overrides(ICommitCommand _other) {
			var otherCommand = _other as SetTJELastModifiedCommitCommand;

			if (otherCommand == null) return false;

			return otherCommand._TJE.Id == _TJE.Id;
		}

		public String Dump() {
			return String.Format("SetTJELastModifiedCommitCommand: TJE.Id:{0}", _TJE.Id);
		}
	}
}
