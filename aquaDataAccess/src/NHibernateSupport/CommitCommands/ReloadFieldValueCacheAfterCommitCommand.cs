/*
 * An after-commit command with priority 10 that rebuilds the complete field-value cache and its
 * dictionary in a fresh read-only session. The caches accessor and the session scope provider are
 * taken from the service locator when the command executes. It overrides any other instance of its
 * own type, because it carries no parameters.
 */
using NHibernate;
using Microsoft.Extensions.DependencyInjection;

using aqua.DI;
using aqua.DataAccess.Caching;

namespace aqua.DataAccess.NHibernateSupport.CommitCommands {
	public class ReloadFieldValueCacheAfterCommitCommand : IAfterCommitCommand {

		const int _priority = 10;

		public int Priority { get { return _priority; } }

		public void Execute() {
			var _DataAccessCachesAccessor = ServiceLocator.ServiceProvider.GetRequiredService<IDataAccessCachesAccessor>();
			var readOnlySessionScopeProvider = ServiceLocator.ServiceProvider.GetRequiredService<ISessionScopeProvider>();

			// The using statement disposes the read-only scope after the fill, including when the
			// fill throws.
			using (var sessionScope = readOnlySessionScopeProvider.CreateReadOnlySessionScope()) {
				_DataAccessCachesAccessor.FieldValues.FillCompleteFieldValuesAndDictionary(sessionScope.Session);
			}
		}

		public virtual string Dump() {
			return "ReloadFieldValueCacheAfterCommitCommand";
		}

		public virtual bool Overrides(IAfterTransactionCommand other) {
			return other is ReloadFieldValueCacheAfterCommitCommand;
		}
	}
}
