/*
 * Creates read-only and read-write session scopes from its injected call-context helper and
 * session provider. It passes them to the scopes' internal constructors instead of resolving them
 * through the service locator.
 */
namespace aqua.DataAccess.NHibernateSupport
{
    internal class SessionScopeProvider : ISessionScopeProvider
    {
        private readonly INHibernateCallContextHelper _callContextHelper;
        private readonly INHibernateSessionProvider _sessionProvider;

        public SessionScopeProvider(INHibernateCallContextHelper callContextHelper, INHibernateSessionProvider sessionProvider)
        {
            _callContextHelper = callContextHelper;
            _sessionProvider = sessionProvider;
        }

        public ISessionScope CreateReadOnlySessionScope()
        {
            // Each call opens a new session; calling either method while a scope is registered in
            // the call context throws.
            return new ReadOnlySessionScope(_callContextHelper, _sessionProvider);
        }

        public IReadWriteSessionScope CreateReadWriteSessionScope()
        {
            return new ReadWriteSessionScope(_callContextHelper, _sessionProvider);
        }
    }
}
