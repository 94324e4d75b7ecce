/*
 * Declares base object queries keyed by int ids: reload checks against a client's ExtendedVersion,
 * folder contents filtered by object types, thin object fetches, operation number increments and
 * the next custom order value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using NHibernate.Criterion;
using aqua.DataAccess.Caching;
using aqua.Dto;
using aqua.DataAccess.Filtering;
using aqua.DataAccess.DataFetch;
using aqua.Dto.Customization;
using aqua.Utils;

namespace aqua.DataAccess
{
    /// <summary>
    /// Base object versions, ids and operation numbers, implemented by BaseObjectDataManager.
    /// </summary>
    public interface IBaseObjectDataManager
    {
        /// <summary>
        /// Two overloads; this one adds _considerSubOperationNumber. Besides the returned reload
        /// decision, both report through the out flag whether the client's element is deprecated.
        /// </summary>
        bool NeedsBaseObjectReload(int _id, ExtendedVersion _clientElementVersion, bool _considerSubOperationNumber, out bool _clientElementDeprecated);
        bool NeedsBaseObjectReload(int _id, ExtendedVersion _clientElementVersion, out bool _clientElementDeprecated);
        /// <summary>
        /// Takes an array of object types, so one call can ask for several types in the same
        /// folder.
        /// </summary>
        IList<int> GetBaseObjectIdsForFolder(int _projectId, int _folderId, ObjectType[] _objectTypes);
        void IncreaseBaseObjectOperationNumber(int objectId);
        IList<aquaThinBaseObject> GetThinBaseObjects(IList<int> _toFetch);
        long GetNextPossibleCustomOrder();
        aquaThinBaseObject GetThinBaseObject(int _id);
    }
}
