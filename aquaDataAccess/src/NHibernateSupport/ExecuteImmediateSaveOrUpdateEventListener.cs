/*
 * SaveOrUpdate listener that, once NHibernate has scheduled the insert for a transient entity,
 * runs the session's queued inserts at once so the row exists before SaveOrUpdate returns.
 */
using log4net;
using NHibernate.Engine;
using NHibernate.Event;
using NHibernate.Event.Default;
using NHibernate.Persister.Entity;

namespace aqua.DataAccess.NHibernateSupport
{
	public class ExecuteImmediateSaveOrUpdateEventListener : DefaultSaveOrUpdateEventListener
	{
		private static readonly ILog _Log = LogManager.GetLogger(typeof(ExecuteImmediateSaveOrUpdateEventListener));

		protected override object PerformSaveOrReplicate(object entity, EntityKey key, IEntityPersister persister,
			bool useIdentityColumn, object anything, IEventSource source, bool requiresImmediateIdAccess)
		{
			var result = base.PerformSaveOrReplicate(entity, key, persister, useIdentityColumn, anything, source,
				requiresImmediateIdAccess);
			// Only saves without an identity column trigger the extra step; every pending insert
			// in the session's queue is executed, not just this one.
			if (!useIdentityColumn)
			{
				ImmediatelyInsert(source);
			}
			return result;
		}

		private void ImmediatelyInsert(IEventSource source)
		{
			source.ActionQueue.ExecuteInserts();
		}
	}
}
