/*
 * An after-commit command that runs an arbitrary delegate, with a priority that defaults to 0.
 * Dump reports the customer id found in the call context when Dump is called, not when the command
 * was built.
 */
using System;
using NHibernate;
using Microsoft.Extensions.DependencyInjection;

using aqua.DI;
using aqua.DataAccess.Caching;
using aqua.DataAccess.Databases;

namespace aqua.DataAccess.NHibernateSupport.CommitCommands {
	public class GenericAfterCommitCommand : IAfterCommitCommand {

		public int Priority { get; set; }
		private Action Action { get; set; }

		public GenericAfterCommitCommand(Action action, int priority = 0) {
			Priority = priority;
			Action = action;
		}

		public void Execute() {
			// A null action passed to the constructor only fails here, when the command is
			// executed.
			Action();
		}

		public virtual string Dump() {
			return String.Format("GenericAfterCommitCommand CustomerContext:{0}", CustomerDatabaseManager.CustomerIdInCallContext);
		}

		// we don't want the GenericAfterCommit commands to replace each other because they may contain different actions
		public virtual bool Overrides(IAfterTransactionCommand other) {
			return false;
		}
	}
}
