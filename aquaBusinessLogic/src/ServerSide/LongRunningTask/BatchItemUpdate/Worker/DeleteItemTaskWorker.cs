/*
 * Deletes items in a batch one at a time. Each item is checked for delete rights, then the call
 * goes to the manager for its type, always with the move-to-recycle-bin flag set. Items already in
 * the recycle bin, and types other than defect, requirement, test case, test scenario and script,
 * are skipped without an issue.
 */
using System.Collections.Generic;
using aqua.Dto;
using aqua.Dto.Interfaces;
using aqua.Dto.RightsManagement;
using aqua.LongRunningTask;

namespace aqua.BusinessLogic.ServerSide.LongRunningTask.BatchItemUpdate.Worker
{
    public class DeleteItemTaskWorker : BaseBatchItemUpdateTaskWorker
    {
        /// <summary>
        /// Nothing in this class changes it, so every delete call receives true.
        /// </summary>
        private bool _MoveToRecycleBin = true;
        private readonly IUserRightsInCustomer _InitiatorUserRights;

        public DeleteItemTaskWorker(IUserRightsInCustomer initiatorUserRights)
        {
            _InitiatorUserRights = initiatorUserRights;
        }

        public override ICollection<BatchItemUpdateIssueDetails> ProcessItem(aquaThinBaseObject item)
        {
            // Without delete rights the item is reported as a permission issue and left untouched.
            if (_InitiatorUserRights.AllowDeleteItem(item) != PermissionCheckResult.Granted)
                return new[] { new BatchItemUpdateIssueDetails(BatchItemUpdateIssueDetailsType.PermissionIssue) };

            // An item already in the recycle bin is not deleted again and still counts as
            // processed without issues.
            if (!item.InRecycleBin)
            {
                if (item.ObjectType == ObjectType.Defect)
                    ServerDefectManager.DeleteDefect(item.Id, this._MoveToRecycleBin, false, _InitiatorUserRights.UserId);
                else if (item.ObjectType == ObjectType.Requirement)
                    ServerRequirementManager.DeleteRequirementFromStructure(item.Id, this._MoveToRecycleBin, false, _InitiatorUserRights.UserId);
                else if (item.ObjectType == ObjectType.TestCase)
                    ServerTestCaseManager.DeleteTestCase(item.Id, this._MoveToRecycleBin, false, _InitiatorUserRights.UserId);
                else if (item.ObjectType == ObjectType.TestScenario)
                    ServerTestScenarioManager.DeleteTestScenario(item.Id, this._MoveToRecycleBin, false, _InitiatorUserRights.UserId);
                else if (item.ObjectType == ObjectType.Script)
                    ServerScriptManager.DeleteScript(item.Id, this._MoveToRecycleBin, false, _InitiatorUserRights.UserId);
            }
            
            // An empty result marks the item as handled without issues.
            return new BatchItemUpdateIssueDetails[] { };
        }
    }
}
