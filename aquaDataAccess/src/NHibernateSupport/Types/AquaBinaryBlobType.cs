using NHibernate;
using NHibernate.Engine;
using System;
using System.Collections.Specialized;
using System.Runtime.Caching;
using System.Runtime.CompilerServices;

namespace NHibernateSupport.Types
{
    /// <summary>
    /// Generated binary blob types can not correctly detect if they are dirty. This one must override the key method for checking
    /// the dirty state
    /// </summary>
    [Serializable]
    public class AquaBinaryBlobType : NHibernate.Type.BinaryBlobType
    {

        #region static properties
        /// <summary>
        /// Checks if a combination of two byte[] is dirty is
        /// </summary>
        static readonly MemoryCache _CachedChecks;

        /// <summary>
        /// The cache is shared by every instance of this type and capped at 10 MB, so entries can
        /// be evicted before their hour is up; a miss only costs a full comparison.
        /// </summary>
        static AquaBinaryBlobType()
        {
            var config = new NameValueCollection();
            config.Add("CacheMemoryLimitMegabytes", "10");
            _CachedChecks = new MemoryCache("AquaBinaryBlobTypeChecks", config);


        }

        #endregion
        #region NHibernate overrides
        public override bool IsDirty(object old, object current, ISessionImplementor session)
        {

            #region Verify
            // Null and non-byte[] combinations fall through to the base comparison unchanged; only
            // two byte arrays of equal length reach the cache.
            if (old == null && current != null)
            {
                return base.IsDirty(old, current, session);
            }
            else
            if (old != null && current == null)
            {
                return base.IsDirty(old, current, session);
            }
            else
            if (old == null && current == null)
            {
                return base.IsDirty(old, current, session);
            }
            else
            if (old == null && current == null)
            {
                return base.IsDirty(old, current, session);
            }
            else
            if (!(old is byte[]))
            {
                return base.IsDirty(old, current, session);
            }
            else
            if (!(current is byte[]))
            {
                return base.IsDirty(old, current, session);
            }
            #endregion

            byte[] dbArray = old as byte[];
            byte[] inMemoryArray = current as byte[];


            // Arrays of different length are compared by the base type directly and never cached.
            if (dbArray.Length != inMemoryArray.Length)
            {
                // definitly dirty when length is different
                return base.IsDirty(old, current, session);
            }


            // The key is built from object identity, not content, so a result is reused only when
            // the very same two array instances are checked again.
            string cacheKey = GetCacheKey(old, current);
            object cached = _CachedChecks.Get(cacheKey);
            if(cached == null)
            {
                // add to cache
                cached = base.IsDirty(old, current, session);
                // A dirty result is kept for one hour from insertion, for example 12:00 to 13:00,
                // regardless of how often it is read.
                if ((bool)cached)
                    _CachedChecks.Add(cacheKey, cached, DateTimeOffset.Now.AddHours(1));
            }

            return (bool)cached;



        }
        #endregion
        #region private functions

        private string GetCacheKey(object old, object current)
        {
            // Identity hash codes are not unique, so two different pairs of arrays can map to the
            // same key and share a cached result.
            int oldId = RuntimeHelpers.GetHashCode(old);
            int curentId = RuntimeHelpers.GetHashCode(current);
            return String.Format("{0}_{1}", oldId, curentId);
        }
        #endregion
    }
}
