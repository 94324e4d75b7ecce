/*
 * NHibernate lazy-load proxy for ProjectConfigElement: a subclass with a parameterless constructor
 * that holds the lazy initializer required by INHibernateProxy.
 */
using aqua.LazyLoadSupport;
using NHibernate.Proxy;
namespace aqua.BusinessLogic.ServerSide.Objects.Configuration
{
	/// <summary>
	/// Class representing ProjectConfigElementLazyLoadProxy
	/// </summary>
	public class ProjectConfigElementLazyLoadProxy : ProjectConfigElement, ILazyLoadProxy, INHibernateProxy
	{
		#region Constructor

        ///<summary>Default constructor for NHibernate</summary>
        public ProjectConfigElementLazyLoadProxy() : base() { }

		#endregion

		#region Property

		public NHibernate.Proxy.ILazyInitializer HibernateLazyInitializer { get; set; }

		#endregion
	}
}
