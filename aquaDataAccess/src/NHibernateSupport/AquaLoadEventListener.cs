/*
 * Load listener that hooks NHibernate's entity loading; its DoLoad override passes every request
 * to the default listener unchanged, so loading behaves exactly as with DefaultLoadEventListener.
 */
using log4net;
using NHibernate.Event;
using NHibernate.Event.Default;
using NHibernate.Persister.Entity;
using NHibernate.Engine;
using NHibernate.Proxy;

namespace aqua.DataAccess.NHibernateSupport
{
    public class AquaLoadEventListener : DefaultLoadEventListener
    {

        private static readonly ILog _Log = LogManager.GetLogger(typeof(AquaLoadEventListener));
		#region Protected
		protected override object DoLoad(LoadEvent @event, IEntityPersister persister, EntityKey keyToLoad, LoadType options)
		{
            return base.DoLoad(@event, persister, keyToLoad, options);
        }
        #endregion Protected    
    }
}
