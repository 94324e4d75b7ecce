using System;
using aqua.LazyLoadSupport;
using NHibernate.Proxy;
namespace aqua.BusinessLogic.ServerSide.Objects.CopyJob
{
	/// <summary>
	/// Class representing CopyJobLazyLoadProxy
	/// </summary>
	[Serializable]
	public class CopyJobLazyLoadProxy : CopyJob, ILazyLoadProxy, INHibernateProxy
	{
		#region Constructor

        ///<summary>Default constructor for NHibernate</summary>
        public CopyJobLazyLoadProxy() : base() { }

		#endregion

		#region Property

		/// <summary>
		/// Required by INHibernateProxy. The proxy adds no other state to CopyJob.
		/// </summary>
		public NHibernate.Proxy.ILazyInitializer HibernateLazyInitializer { get; set; }

		#endregion
	}
}
