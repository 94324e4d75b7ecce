/*
 * Wraps one writable NHibernate session and transaction for the current call context, and runs
 * registered commands around its outcome. Like the read-only scope, it refuses to nest and
 * registers itself in the call context. Commit commands run inside the transaction just before it
 * commits. After-commit commands run once the commit has finished and the scope is gone.
 * After-rollback commands run from Dispose when no commit completed. Changes persist only if
 * Commit is called before Dispose.
 */
using aqua.DataAccess.NHibernateSupport.CommitCommands;
using aqua.DataAccess.SignalR;
using aqua.DI;
using aqua.Exceptions;
using aqua.Utils;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using NHibernate;
using NHibernate.Transaction;
using System;

namespace aqua.DataAccess.NHibernateSupport
{
    public sealed class ReadWriteSessionScope : IReadWriteSessionScope
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(ReadWriteSessionScope));

        private readonly ISession _session;
        private readonly ITransaction _transaction;
        private readonly INHibernateCallContextHelper _callContextHelper;
        private readonly AfterTransactionCommandsHandler<IAfterCommitCommand> _afterCommitCommandsHandler = new AfterTransactionCommandsHandler<IAfterCommitCommand>();
        private readonly AfterTransactionCommandsHandler<IAfterRollbackCommand> _afterRollbackCommandsHandler = new AfterTransactionCommandsHandler<IAfterRollbackCommand>();
        private readonly CommitCommandsHandler _commitCommandsHandler = new CommitCommandsHandler();

        internal ReadWriteSessionScope(INHibernateCallContextHelper callContextHelper, INHibernateSessionProvider sessionProvider)
        {
            _callContextHelper = callContextHelper;

            if (_callContextHelper.GetSessionScope() != null)
            {
                throw new DataAccessException("Cannot open a session scope within another session scope");
            }

            try
            {
                _session = sessionProvider.CreateSession();

                _transaction = _session.BeginTransaction();

                _callContextHelper.SetSessionScope(this);
            }
            catch (Exception)
            {
                _log.Error("Exception occurred when trying to open a transaction. Going to dispose this session");
                Dispose();
                throw;
            }
        }

        public ReadWriteSessionScope() : this(ServiceLocator.ServiceProvider.GetRequiredService<INHibernateCallContextHelper>(),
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

        public void Commit()
        {
            // A session switched to manual flush would otherwise commit without sending its
            // pending changes, so it is flushed here with a warning.
            if (_session.FlushMode == FlushMode.Manual)
            {
                _log.Warn("FlushMode is FlushMode.Manual and trying to commit session. Will manually flush");
                _session.Flush();
            }

            if (!_commitCommandsHandler.IsEmpty())
            {
                // Commit commands run against the still-open session, and the extra flush pushes
                // whatever they changed into the same transaction.
                _commitCommandsHandler.ExecuteAll(_session);
                _session.Flush();
            }

            _transaction.Commit();

            // The transaction, the session and the call-context entry are released before the
            // after-commit commands run. Those commands therefore run outside the transaction and
            // could open a new scope without tripping the nesting check.
            _transaction.Dispose();
            _session.Dispose();

            _callContextHelper.RemoveSessionScope();

            _afterCommitCommandsHandler.ExecuteCommands();

            // Change notifications collected in the call context are raised only after the commit
            // and the after-commit commands have finished.
            SignalRCachedContentChangedManager.GetInstanceInCallContext().RaiseSignalREvents();
        }

        public void SaveOrUpdate(object _obj)
        {
            _session.SaveOrUpdate(_obj);
        }

        public object Merge(object _obj)
        {
            return _session.Merge(_obj);
        }

        public void RegisterAfterCommitCommand(IAfterCommitCommand command)
        {
            _afterCommitCommandsHandler.RegisterCommand(command);
        }

        public void RegisterAfterRollbackCommand(IAfterRollbackCommand command)
        {
            _afterRollbackCommandsHandler.RegisterCommand(command);
        }

        public void RegisterCommitCommand(ICommitCommand command)
        {
            _commitCommandsHandler.AddCommand(command);
        }

        public void RegisterSynchronization(ITransactionCompletionSynchronization synchronization)
        {
            _transaction.RegisterSynchronization(synchronization);
        }

        public void Dispose()
        {
            bool transactionRollbackHappened = false;

            if (_transaction != null)
            {
                // This is read before disposal, so any Dispose without a completed Commit counts
                // as a rollback, including one after Commit threw. If the constructor failed
                // before a transaction existed, no rollback commands run.
                transactionRollbackHappened = !_transaction.WasCommitted;

                try
                {
                    _transaction.Dispose();
                }
                catch (Exception ex)
                {
                    _log.Error("Could not dispose the transaction", ex);
                }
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

            if (transactionRollbackHappened)
            {
                // Rollback commands run only after the session and the scope registration are
                // gone.
                _afterRollbackCommandsHandler.ExecuteCommands();
            }

            // Leftover commit commands are logged as an error unless
            // ReflectionHelper.IsInException reports an exception in progress.
            if (!ReflectionHelper.IsInException() && !_commitCommandsHandler.IsEmpty())
            {
                _log.ErrorFormat("There are pending CommitCommands after closing the session! Commands: \n{0}", _commitCommandsHandler.DumpAllToString());
            }
        }
    }
}
