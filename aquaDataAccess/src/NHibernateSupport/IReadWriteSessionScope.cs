using aqua.DataAccess.NHibernateSupport.CommitCommands;
using NHibernate;
using NHibernate.Transaction;

namespace aqua.DataAccess.NHibernateSupport
{
    /// <summary>
    /// A scope whose changes are written by Commit; commands registered here run before the commit,
    /// after it, or after a rollback.
    /// </summary>
    public interface IReadWriteSessionScope : ISessionScope
    {
        void Commit();

        void SaveOrUpdate(object _obj);

        object Merge(object _obj);

        void RegisterAfterCommitCommand(IAfterCommitCommand command);

        void RegisterAfterRollbackCommand(IAfterRollbackCommand command);

        void RegisterCommitCommand(ICommitCommand command);

        void RegisterSynchronization(ITransactionCompletionSynchronization synchronization);
    }
}
