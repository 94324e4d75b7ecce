/*
 * Reports a batch operation's outcome in three lists: objects to refresh, locked objects, and
 * objects lacking permission.
 */
using System;
using System.Collections.Generic;
using aqua.Dto.RightsManagement;

namespace aqua.Dto.BaseObject
{
    [Serializable]
    public class BatchOperationResult
    {
        /// <summary>
        /// Leaves all three lists null. The other constructor stores the given list references as
        /// passed, without copying them.
        /// </summary>
        public BatchOperationResult() { }

        public BatchOperationResult(IList<IdTypeHolder> _objectsToRefresh, IList<ObjectUserHolder> _lockedObjects, IList<aquaThinBaseObject> _noPermissionObjects)
        {
            ObjectsToRefresh = _objectsToRefresh;
            LockedObjects = _lockedObjects;
            NoPermissionObjects = _noPermissionObjects;
        }

        public virtual IList<IdTypeHolder> ObjectsToRefresh { get; set; }
        public virtual IList<ObjectUserHolder> LockedObjects { get; set; }
        public virtual IList<aquaThinBaseObject> NoPermissionObjects { get; set; }
    }
}
