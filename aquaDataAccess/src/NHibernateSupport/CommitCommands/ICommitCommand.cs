using NHibernate;

namespace aqua.DataAccess.NHibernateSupport.CommitCommands
{
    /// <summary>
    /// A command run inside the transaction just before the commit, in the order registered; a new
    /// command that overrides a registered one replaces it.
    /// </summary>
    public interface ICommitCommand
    {
        void Execute(ISession _session);

        bool Overrides(ICommitCommand _other);

        string Dump();
    }
}
