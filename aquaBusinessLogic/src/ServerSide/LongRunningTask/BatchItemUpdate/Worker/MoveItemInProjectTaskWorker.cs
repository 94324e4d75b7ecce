/*
 * Moves items into a target folder. ProcessItem checks move rights and create rights in the target
 * project and folder. It reloads the full object and reports it as deleted if it is in the recycle
 * bin or no longer found. When the folder differs, it stamps the object as saved by the initiator,
 * sends a move notification and writes a history entry. Only after that does it change the folder
 * and record simple history.
 */
using System.Collections.Generic;
using aqua.DataAccess;
using aqua.Dto;
using aqua.Utils;
using aqua.LongRunningTask;
using aqua.LazyLoadSupport;
using aqua.Dto.Interfaces;
using aqua.Dto.RightsManagement;

namespace aqua.BusinessLogic.ServerSide.LongRunningTask.BatchItemUpdate.Worker
{
    public class MoveItemInProjectTaskWorker : BaseBatchItemUpdateTaskWorker
    {
        private IUserRightsInCustomer _InitiatorUserRights;
        private int _ProjectId;
        private int _TargetFolderId;

        public MoveItemInProjectTaskWorker(IUserRightsInCustomer initiatorUserRights, int projectId, int targetFolderId)
        {
            _InitiatorUserRights = initiatorUserRights;
            _ProjectId = projectId;
            _TargetFolderId = targetFolderId;
        }

        public override ICollection<BatchItemUpdateIssueDetails> ProcessItem(aquaThinBaseObject item)
        {
            if (_InitiatorUserRights.AllowMoveItemInProject(item) != PermissionCheckResult.Granted
                || _InitiatorUserRights.AllowCreateItem(_ProjectId, _TargetFolderId, item.ObjectType) != PermissionCheckResult.Granted)
                return new[] { new BatchItemUpdateIssueDetails(BatchItemUpdateIssueDetailsType.PermissionIssue) };

            if (item.InRecycleBin)
                return new[] { new BatchItemUpdateIssueDetails(BatchItemUpdateIssueDetailsType.DeletedInOtherSession) };

            var session = NHibernateHelper.GetCurrentSession();
            // Reloads by Id because the thin item may be stale; null means another user deleted
            // it.
            aquaBaseObject baseObject = BaseObjectDataManager.GetBaseObject(item.Id);

            if (baseObject == null) // object has been recently deleted by another user -> nothing to do
                return new[] { new BatchItemUpdateIssueDetails(BatchItemUpdateIssueDetailsType.DeletedInOtherSession) };

            // An uninitialized lazy proxy is evicted and loaded again so its fields can be read
            // and changed.
            if (!LazyLoadHelper.IsInitialized(baseObject))
            {
                baseObject = NHibernateHelper.EvictAndReGet(session, baseObject, baseObject.Id);
            }

            // An item already in the target folder is left unchanged and returns no issues.
            if (baseObject.ProjectFolderId != _TargetFolderId)
            {
                var user = UserDataManager.GetUserInfo(_InitiatorUserRights.UserId);
                baseObject.OnSave(user);
                // The notification and history entry are made before ProjectFolderId changes, so
                // they receive the old folder as the current position and the target as the
                // destination.
                ServerNotificationManager.NotifyBaseObjectMoved(baseObject, _InitiatorUserRights.UserId, 
                    _ProjectId, _TargetFolderId, baseObject.ProjectId, baseObject.ProjectFolderId);
                ServerHistoryManager.CreateHistoryEntryForMovedBaseObject(_InitiatorUserRights.UserId, baseObject, new ProjectFolderHolder(this._ProjectId, this._TargetFolderId));

                baseObject.ProjectFolderId = _TargetFolderId;
                ServerSimpleHistoryManager.SaveItemSimpleHistory(null, baseObject);
            }

            return new BatchItemUpdateIssueDetails[] { };
        }
    }
}
