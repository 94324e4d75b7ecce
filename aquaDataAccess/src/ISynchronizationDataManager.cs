/*
 * Declares a single operation that adds synchronization state to an item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using aqua.Dto;
using aqua.DataAccess.Util;
using aqua.Dto.DataSynchronization;
using aqua.Dto.Sync;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Transform;
using NHibernate.Type;

namespace aqua.DataAccess
{
    /// <summary>
    /// Synchronization state of items, implemented by SynchronizationDataManager.
    /// </summary>
    public interface ISynchronizationDataManager
    {
        /// <summary>
        /// Returns void, so the result can only reach the caller through the passed item or other
        /// state.
        /// </summary>
        void FillSyncStatusForItem(aquaThinBaseObject _item);
    }
}
