/*
 * An after-commit command with priority 50, the highest of the reload commands here. It calls
 * PerformLoad on the ProjectTemplates cache of the service-located caches accessor, passing null
 * and the template id. Instances override each other only when the template id is the same. Dump
 * names the class and the id, for example "ReloadProjectTemplateAfterCommitCommand
 * projectTemplateId=3".
 */
using System;
using NHibernate;
using Microsoft.Extensions.DependencyInjection;

using aqua.DI;
using aqua.DataAccess.Caching;

namespace aqua.DataAccess.NHibernateSupport.CommitCommands {
	/// <summary>
	/// Commit command to reload a project template from the database.
	/// This command will automatically reload dependent caches, e.g. child project templates.
	/// </summary>
	public class ReloadProjectTemplateAfterCommitCommand : IAfterCommitCommand {

		const int _priority = 50;
		private readonly int _projectTemplateId;

		public ReloadProjectTemplateAfterCommitCommand(int projectTemplateId) {
			_projectTemplateId = projectTemplateId;
		}

		public int Priority { get { return _priority; } }

		public int ProjectTemplateId {
			get {
				return _projectTemplateId;
			}
		}

		public void Execute() {
			ServiceLocator.ServiceProvider.GetRequiredService<IDataAccessCachesAccessor>().ProjectTemplates.PerformLoad(null, _projectTemplateId);
		}

		public virtual string Dump() {
			return String.Format("{0} projectTemplateId={1}", "ReloadProjectTemplateAfterCommitCommand", _projectTemplateId);
		}

		public virtual bool Overrides(IAfterTransactionCommand other) {
			var otherCommand = other as ReloadProjectTemplateAfterCommitCommand;
			if (otherCommand == null) return false;

			return otherCommand._projectTemplateId == _projectTemplateId;
		}
	}
}
