namespace aqua.DataAccess.NHibernateSupport
{
    /// <summary>
    /// Opens session scopes; only one scope may be open per call context.
    /// </summary>
    public interface ISessionScopeProvider
    {
        ISessionScope CreateReadOnlySessionScope();

        IReadWriteSessionScope CreateReadWriteSessionScope();
    }
}
