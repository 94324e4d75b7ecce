/*
 * Sets or clears the archived flag on one item at a time during a batch update. The initiator must
 * be allowed to archive items in the item's project; otherwise a not-permitted issue is returned
 * and nothing changes.
 */
using System;
using System.Collections.Generic;

using aqua.Dto;
using aqua.Dto.Interfaces;
using aqua.Dto.RightsManagement;
using aqua.DataAccess;
using aqua.LazyLoadSupport;
using aqua.LongRunningTask;

namespace aqua.BusinessLogic.ServerSide.LongRunningTask.BatchItemUpdate.Worker
{
    public class ArchiveItemTaskWorker : BaseBatchItemUpdateTaskWorker
    {
        readonly IUserRightsInCustomer _InitiatorUserRights;
        readonly bool _Archived;

        public ArchiveItemTaskWorker(IUserRightsInCustomer initiatorUserRights, bool archived)
        {
            _InitiatorUserRights = initiatorUserRights;
            _Archived = archived;
        }

        public override ICollection<BatchItemUpdateIssueDetails> ProcessItem(aquaThinBaseObject item)
        {
            if (_InitiatorUserRights.AllowArchiveItems(item.ProjectId) != PermissionCheckResult.Allowed)
            {
                return new[] { new BatchItemUpdateIssueDetails(BatchItemUpdateIssueDetailsType.NotPermittedToUpdateItem) };
            }

            NHibernate.ISession baseObjectEditSession = NHibernateHelper.GetCurrentSession();

            aquaBaseObject baseObject = BaseObjectDataManager.GetBaseObject(item.Id);
            // An uninitialized lazy proxy is evicted and read again through the current session,
            // so the comparison and assignment below act on a loaded entity.
            if (!LazyLoadHelper.IsInitialized(baseObject))
            {
                baseObject = NHibernateHelper.EvictAndReGet(baseObjectEditSession, baseObject, baseObject.Id);
            }

            // An item already in the requested state returns no issues, the same as a changed
            // item.
            if (baseObject.Archived == _Archived)
            {
                return Array.Empty<BatchItemUpdateIssueDetails>();
            }

            // No save call follows; the flag is set on the object obtained through the current
            // NHibernate session.
            baseObject.Archived = _Archived;

            return Array.Empty<BatchItemUpdateIssueDetails>();
        }

    }
}
