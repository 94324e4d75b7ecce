/*
 * Merge listener that, whenever a merged transient entity is saved with a generated id, asks
 * NHibernate for immediate id access regardless of what the caller requested.
 */
using System.Threading;
using System.Threading.Tasks;
using NHibernate.Event;
using NHibernate.Event.Default;

namespace aqua.DataAccess.NHibernateSupport
{
    public class ImmediateIdMergeEventListener : DefaultMergeEventListener
    {
		protected override object SaveWithGeneratedId(object entity, string entityName, object anything, IEventSource source, bool requiresImmediateIdAccess)
		{
			// The requiresImmediateIdAccess argument is discarded and true is passed, so id
			// generation is not deferred for merged entities.
			return base.SaveWithGeneratedId(entity, entityName, anything, source, true);
		}

		protected override Task<object> SaveWithGeneratedIdAsync(object entity, string entityName, object anything,
			IEventSource source, bool requiresImmediateIdAccess, CancellationToken cancellationToken)
		{
			return base.SaveWithGeneratedIdAsync(entity, entityName, anything, source, true, cancellationToken);
		}
	}
}
