using System.Diagnostics;
using log4net;
using NHibernate.Event;
using NHibernate.Event.Default;

namespace aqua.DataAccess.NHibernateSupport.PerformanceLogging
{
    /// <summary>
    /// Measures the flushes of a session when database performance logging is on: a flush that
    /// takes DbLogLimit ms or more, or that has DbLogFlushSizeLimit or more entities in the
    /// session, is logged as a warning; with DbLogAll every flush is logged at debug level.
    /// </summary>
    internal static class FlushPerformanceLog
    {
        private static readonly ILog _Log = LogManager.GetLogger("aqua.DataAccess.NHibernateSupport.PerformanceLogging.Flush");

        public static void Report(string _kind, IEventSource _session, long _elapsedMs)
        {
            var logger = DbPerformanceLogger.Instance;
            int entityCount = _session.PersistenceContext.EntityEntries.Count;
            int collectionCount = _session.PersistenceContext.CollectionEntries.Count;
            if (_elapsedMs >= logger.DbLogLimit || entityCount >= logger.DbLogFlushSizeLimit)
            {
                _Log.WarnFormat("{0} took {1} ms with {2} entities and {3} collections in the session", _kind, _elapsedMs, entityCount, collectionCount);
            }
            else if (_Log.IsDebugEnabled)
            {
                _Log.DebugFormat("{0} took {1} ms with {2} entities and {3} collections in the session", _kind, _elapsedMs, entityCount, collectionCount);
            }
        }
    }

    /// <summary>Flush listener that reports the time and size of explicit flushes.</summary>
    public class AquaFlushEventListener : DefaultFlushEventListener
    {
        public override void OnFlush(FlushEvent @event)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            base.OnFlush(@event);
            FlushPerformanceLog.Report("Flush", @event.Session, stopwatch.ElapsedMilliseconds);
        }
    }

    /// <summary>Auto-flush listener that reports the time and size of flushes before queries.</summary>
    public class AquaAutoFlushEventListener : DefaultAutoFlushEventListener
    {
        public override void OnAutoFlush(AutoFlushEvent @event)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            base.OnAutoFlush(@event);
            if (@event.FlushRequired)
            {
                FlushPerformanceLog.Report("Auto flush", @event.Session, stopwatch.ElapsedMilliseconds);
            }
        }
    }

    /// <summary>Flush-entity listener that logs each entity found dirty at flush (debug level).</summary>
    public class AquaFlushEntityEventListener : DefaultFlushEntityEventListener
    {
        private static readonly ILog _Log = LogManager.GetLogger(typeof(AquaFlushEntityEventListener));

        public override void OnFlushEntity(FlushEntityEvent @event)
        {
            base.OnFlushEntity(@event);
            if (_Log.IsDebugEnabled && @event.DirtyProperties != null && @event.DirtyProperties.Length > 0)
            {
                _Log.DebugFormat("Flushing dirty {0} (id {1}), {2} dirty properties", @event.EntityEntry.EntityName, @event.EntityEntry.Id, @event.DirtyProperties.Length);
            }
        }
    }
}
