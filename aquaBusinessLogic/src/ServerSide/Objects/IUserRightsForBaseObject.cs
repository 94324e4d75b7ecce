/*
 * Declares permission checks for a session's user on one item, identified by session, project,
 * folder, object type and object id. Each check returns a PermissionCheckResult, and the
 * customer-level rights come from IUserRightsInCustomer.
 */
using aqua.Dto;
using aqua.Dto.Interfaces;
using aqua.Dto.RightsManagement;

namespace aqua.BusinessLogic.ServerSide.Objects
{
    /// <summary>
    /// The rights of a session's user on one project item.
    /// </summary>
    public interface IUserRightsForBaseObject : IUserRightsInCustomer
    {
        /// <summary>
        /// The session, project, folder, type and id identify the item that the checks below refer
        /// to.
        /// </summary>
        string SessionId { get; }

        int ProjectId { get; }

        int FolderId { get; }

        ObjectType ObjectType { get; }

        int ObjectId { get; }

        PermissionCheckResult AllowEditItem();

        PermissionCheckResult AllowBatchEditItem();

        PermissionCheckResult AllowDeleteItem();

        PermissionCheckResult AllowViewContent();

        /// <summary>
        /// Takes its own object type, separate from the item's ObjectType, because the new item can
        /// be of another kind.
        /// </summary>
        PermissionCheckResult AllowCreateItem(ObjectType _objectType);

        PermissionCheckResult AllowManualTestCaseExecution();

        PermissionCheckResult AllowManualTestScenarioExecution();

        PermissionCheckResult AllowAutomatedTestCaseExecution();

        PermissionCheckResult AllowAutomatedTestScenarioExecution();

        /// <summary>
        /// Here the execution type is a parameter, next to the checks above that are fixed to
        /// manual or automated runs.
        /// </summary>
        PermissionCheckResult AllowTestCaseExecution(TestJobExecutionType _type);

        PermissionCheckResult AllowTestScenarioExecution(TestJobExecutionType _type);

        PermissionCheckResult AllowFinalizeTestExecution();

        PermissionCheckResult AllowSetRelevanceTestExecution();

        PermissionCheckResult AllowUseDiscussions();

        PermissionCheckResult AllowCreateDependency();

        PermissionCheckResult AllowDeleteDependency();
    }
}
