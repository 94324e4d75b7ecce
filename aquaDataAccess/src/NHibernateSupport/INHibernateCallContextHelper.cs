namespace aqua.DataAccess.NHibernateSupport
{
    /// <summary>
    /// The session scope of the current call context, and whether the call works on the default
    /// database rather than the customer's.
    /// </summary>
    public interface INHibernateCallContextHelper
    {
        ISessionScope GetSessionScope();

        bool GetUseDefaultDatabase();

        void RemoveSessionScope();

        void SetSessionScope(ISessionScope sessionScope);

        void SetUseDefaultDatabase(bool useDefaultDatabase);
    }
}
