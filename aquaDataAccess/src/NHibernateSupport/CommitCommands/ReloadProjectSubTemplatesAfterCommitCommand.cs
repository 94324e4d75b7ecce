/*
 * An after-commit command with priority 25 that reloads the cached sub-templates of one project
 * through the caches accessor obtained from the service locator. Two instances override each other
 * only when their project ids match, so reloads for different projects are both kept.
 */
using System;
using NHibernate;
using Microsoft.Extensions.DependencyInjection;

using aqua.DI;
using aqua.DataAccess.Caching;

namespace aqua.DataAccess.NHibernateSupport.CommitCommands {
	public class ReloadProjectSubTemplatesAfterCommitCommand : IAfterCommitCommand {

		/// <summary>
		/// This value lies between ReloadFieldValueCacheAfterCommitCommand at 10 and
		/// ReloadProjectTemplateAfterCommitCommand at 50.
		/// </summary>
		const int _priority = 25;
		private readonly int _projectId;

		public ReloadProjectSubTemplatesAfterCommitCommand(int projectId) {
			_projectId = projectId;
		}

		public int Priority { get { return _priority; } }

		public int ProjectId {
			get {
				return _projectId;
			}
		}

		public void Execute() {
			ServiceLocator.ServiceProvider.GetRequiredService<IDataAccessCachesAccessor>().ProjectSubTemplates.PerformLoad(null, _projectId);
		}

		public virtual string Dump() {
			return String.Format("{0} projectId={1}", "ReloadProjectSubTemplatesAfterCommitCommand", _projectId);
		}

		public virtual bool Overrides(IAfterTransactionCommand other) {
			var otherCommand = other as ReloadProjectSubTemplatesAfterCommitCommand;
			if (otherCommand == null) return false;

			return otherCommand._projectId == _projectId;
		}
	}
}
