namespace aqua.LazyLoadSupport
{
    /// <summary>
    /// Marks the NHibernate lazy-load proxy classes of the DTOs (XLazyLoadProxy : X, ILazyLoadProxy, INHibernateProxy).
    /// </summary>
    public interface ILazyLoadProxy
    {
    }
}
