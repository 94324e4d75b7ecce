/*
 * Wraps one read-only NHibernate session and its transaction for the current call context. The
 * constructor refuses to run while another scope is registered. It then opens a session through
 * the session provider, marks it read-only with manual flushing, begins a transaction and only
 * then registers itself. Dispose releases these and clears the registration.
 */
using aqua.DI;
using aqua.Exceptions;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using NHibernate;
using System;

namespace aqua.DataAccess.NHibernateSupport
{
    public sealed class ReadOnlySessionScope : IReadOnlySessionScope
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(ReadOnlySessionScope));

        private readonly ISession _session;
        private readonly ITransaction _transaction;
        private readonly INHibernateCallContextHelper _callContextHelper;

        internal ReadOnlySessionScope(INHibernateCallContextHelper callContextHelper, INHibernateSessionProvider sessionProvider)
        {
            _callContextHelper = callContextHelper;

            if (_callContextHelper.GetSessionScope() != null)
            {
                throw new DataAccessException("Cannot open a session scope within another session scope");
            }

            try
            {
                _session = sessionProvider.CreateSession();
                // Loaded entities are read-only and nothing is flushed automatically, so changes
                // made through this session are not written back.
                _session.DefaultReadOnly = true;
                _session.FlushMode = FlushMode.Manual;

                _transaction = _session.BeginTransaction();

                _callContextHelper.SetSessionScope(this);
            }
            catch (Exception)
            {
                // Dispose releases whatever was already created before the exception is rethrown;
                // its null checks cover fields that were never assigned.
                _log.Error("Exception occurred when trying to open a transaction. Going to dispose this session");
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// Resolves both dependencies from the global service locator for callers that construct
        /// the scope directly.
        /// </summary>
        public ReadOnlySessionScope() : this(ServiceLocator.ServiceProvider.GetRequiredService<INHibernateCallContextHelper>(),
                ServiceLocator.ServiceProvider.GetRequiredService<INHibernateSessionProvider>())
        {
        }

        public ISession Session
        {
            get
            {
                return _session;
            }
        }

        public void Dispose()
        {
            // The transaction is never committed here. Each step has its own try/catch, so a
            // failure still lets the session be disposed and the call-context entry be removed.
            try
            {
                _transaction?.Dispose();
            }
            catch (Exception ex)
            {
                _log.Error("Could not dispose the transaction", ex);
            }

            try
            {
                _session?.Dispose();
            }
            catch (Exception ex)
            {
                _log.Error("Could not dispose the session", ex);
            }

            _callContextHelper.RemoveSessionScope();
        }
    }
}
