namespace aqua.DataAccess.NHibernateSupport.CommitCommands
{
    /// <summary>
    /// A command run after the transaction has ended. Commands run by descending Priority; a new
    /// command that overrides a registered one replaces it.
    /// </summary>
    public interface IAfterTransactionCommand
    {
        int Priority { get; }

        void Execute();

        string Dump();

        bool Overrides(IAfterTransactionCommand other);
    }

    /// <summary>
    /// A command run after a successful commit.
    /// </summary>
    public interface IAfterCommitCommand : IAfterTransactionCommand
    {
    }

    /// <summary>
    /// A command run after a rollback (a read-write scope disposed without commit).
    /// </summary>
    public interface IAfterRollbackCommand : IAfterTransactionCommand
    {
    }
}
