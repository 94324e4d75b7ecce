/*
 * Exposes the session of the current call context and the hooks around its transaction. Commit
 * commands run inside the transaction before the commit in the order registered. After-commit and
 * after-rollback commands run after the transaction ends, by descending Priority. In both lists a
 * new command that overrides a registered one replaces it. NHibernate transaction-completion
 * synchronizations can be registered too.
 */
using System.Linq;
using aqua.Dto;
using aqua.Dto.InfoCenter;
using aqua.Dto.ItemDescription;
using aqua.Dto.Label;
using aqua.Dto.MindMaps;
using aqua.Dto.Tree;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess.NHibernateSupport.CommitCommands;
using log4net;
using NHibernate;
using aqua.DI;
using aqua.Exceptions;
using aqua.LazyLoadSupport;
using aqua.Utils;
using Microsoft.Extensions.DependencyInjection;
using NHibernate.Criterion;
using NHibernate.Dialect;
using NHibernate.Engine;
using NHibernate.Id.Enhanced;
using NHibernate.Persister.Entity;
using NHibernate.Stat;
using NHibernate.SqlCommand;
using NHibernate.Transaction;
using NHibernate.Type;
using System;
using System.Collections.Generic;

namespace aqua.DataAccess
{
    /// <summary>
    /// The current session of the call context, its dialect, database locks and the commands run around the commit.
    /// </summary>
    public interface INHibernateHelper
    {
        /// <summary>
        /// T needs a parameterless constructor. ICustomDbLockingDialect is the interface in this
        /// document that builds SQL locking one row by its identifier parameter :id for the rest of
        /// the transaction.
        /// </summary>
        void AcquireDbLock<T>(ISession _session, int _id) where T : new();
        ISession GetCurrentSession();
        /// <summary>
        /// Lets a caller test for a session before relying on GetCurrentSession.
        /// </summary>
        bool IsSession();
        void RegisterAfterCommitCommand(IAfterCommitCommand command);
        void RegisterAfterRollbackCommand(IAfterRollbackCommand command);
        void RegisterCommitCommand(ICommitCommand command);
        void RegisterSynchronization(ITransactionCompletionSynchronization synchronization);
        /// <summary>
        /// Returns NHibernate's Dialect base type. IAquaDialect, IDataFetchDialect,
        /// IFullTextSearchDialect and ICustomDbLockingDialect are separate interfaces that a
        /// dialect class may also implement.
        /// </summary>
        Dialect GetDialect(ISession session);
    }
}
