/*
 * Declares one call with no arguments and no result, so it can only report a failure by throwing.
 * Reloading single entries later goes through IAbstractEagerCache.PerformLoad instead.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;
using aqua.DataAccess.Databases;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess.Util;
using aqua.Dto;
using aqua.Dto.Tree;
using aqua.Exceptions;
using log4net;
using NHibernate;
using NHibernate.Linq;
using Environment = System.Environment;

namespace aqua.DataAccess.Caching
{
    /// <summary>
    /// Fills the eager caches at start.
    /// </summary>
    public interface IEagerCachesInitializer
    {
        void InitializeCaches();
    }
}
