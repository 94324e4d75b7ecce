/*
 * Declares a single operation that loads notification data onto an item for a user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Dto.Notification;
using aqua.Dto.Tree;
using NHibernate.Criterion;
using NHibernate;
using aqua.Dto;
using aqua.DataAccess.Caching;
using aqua.Cache.Folders;
using aqua.Utils;

namespace aqua.DataAccess
{
    /// <summary>
    /// Notification data of items, implemented by NotificationDataManager.
    /// </summary>
    public interface INotificationDataManager
    {
        /// <summary>
        /// Returns void, so anything fetched reaches the caller only through the passed object or
        /// other state.
        /// </summary>
        void FetchNotificationInfo(aquaThinBaseObject _baseObject, int _userId);
    }
}
