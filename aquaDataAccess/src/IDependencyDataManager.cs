/*
 * Declares dependency lookups for items identified by int ids.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using aqua.Dto;
using NHibernate;
using NHibernate.Criterion;
using aqua.DataAccess.Util;

namespace aqua.DataAccess
{
    /// <summary>
    /// Dependencies between items, implemented by DependencyDataManager.
    /// </summary>
    public interface IDependencyDataManager
    {
        /// <summary>
        /// dependentObjectIds defaults to null, so callers may leave it out.
        /// </summary>
        IList<Dependency> GetFirstLevelDependencyInfoByObject(int objectId, List<int> dependentObjectIds = null);
        /// <summary>
        /// Takes many source ids but one ObjectType, and returns an int-keyed dictionary.
        /// </summary>
        IDictionary<int, int> GetDependenciesCountsForObjects(IList<int> _sourceObjectIds, ObjectType _type);
    }
}
