/*
 * Save listener that writes queued inserts to the database right after NHibernate registers a
 * save, so the INSERT runs during the Save call rather than at the next flush.
 */
using log4net;
using NHibernate.Engine;
using NHibernate.Event;
using NHibernate.Event.Default;
using NHibernate.Persister.Entity;

namespace aqua.DataAccess.NHibernateSupport
{
	public class ExecuteImmediateSaveEventListener : DefaultSaveEventListener
	{
		private static readonly ILog _Log = LogManager.GetLogger(typeof(ExecuteImmediateSaveOrUpdateEventListener));

		protected override object PerformSaveOrReplicate(object entity, EntityKey key, IEntityPersister persister,
			bool useIdentityColumn, object anything, IEventSource source, bool requiresImmediateIdAccess)
		{
			var result = base.PerformSaveOrReplicate(entity, key, persister, useIdentityColumn, anything, source,
				requiresImmediateIdAccess);
			if (!useIdentityColumn)
			{
				ImmediatelyInsert(source);
			}
			return result;
		}

		private void ImmediatelyInsert(IEventSource source)
		{
			// ExecuteInserts runs every insert action currently queued in the session, not only
			// this entity's, so earlier pending inserts are written at this point too.
			source.ActionQueue.ExecuteInserts();
		}
	}
}
