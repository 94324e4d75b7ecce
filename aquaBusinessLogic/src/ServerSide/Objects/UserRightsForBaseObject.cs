/*
 * Captures one object's project, folder, type, owner, assignee and id at construction, along with
 * the permissions that the base class resolves for that object's folder. Permission questions are
 * then answered from these stored values, so later changes to the object are not seen. Edit, batch
 * edit and delete first require RightsProjectId to equal the object's project, and deny otherwise.
 * The other checks pass the folder permissions straight to the protected base helpers. Execution
 * checks branch on manual versus automated, and discussion checks pick a helper by object type.
 */
using System;
using System.Collections.Generic;
using aqua.Dto;
using aqua.Dto.Interfaces;
using aqua.Dto.RightsManagement;
using aqua.DataAccess;
using aqua.Utils;
using aqua.LazyLoadSupport;


namespace aqua.BusinessLogic.ServerSide.Objects
{
    public class UserRightsForBaseObject : UserRightsProjectFolderAware, IUserRightsForBaseObject
    {
        Permissions _Permissions;
        int _ObjectProjectId;
        int _ObjectFolderId;
        ObjectType _ObjectType;
        int _OwnerId;
        int _AssignedId;
        int _ObjectId;


        public UserRightsForBaseObject(
            int _userId,
            string _sessionId,
            int _projectId,
            CustomerUserAssignment _customerAssignment,
            LicenseProfiles _licensedProfiles,
            IList<ProjectUserAssignment> _projectFolderAssignments,
            IaquaThinBaseObject _tbo)
            : base(
                  _userId,
                  _sessionId,
                  _projectId,
                  _customerAssignment,
                  _licensedProfiles,
                  _projectFolderAssignments)
        {
            // Lazy-load proxies are rejected with an ArgumentException naming the proxy's type and
            // Id, so no permissions are ever computed from one.
            if (_tbo is ILazyLoadProxy)
            {
                throw new ArgumentException(String.Format("Not possible to verify permission as passed object is lazy load proxy: {0} id={1}", _tbo.GetType(), _tbo.Id));
            }
            // Permissions are resolved for the object's own folder, not from anything the base
            // constructor received.
            _Permissions = GetPermissionsForFolderId(_tbo.ProjectFolderId);
            _ObjectProjectId = _tbo.ProjectId;
            _ObjectFolderId = _tbo.ProjectFolderId;
            _ObjectType = _tbo.ObjectType;
            // Owner and assignee are stored as ids through GetIdOrZero; these ids feed only the
            // edit and delete checks.
            _OwnerId = _tbo.Owner.GetIdOrZero();
            _AssignedId = _tbo.AssignedTo.GetIdOrZero();
            _ObjectId = _tbo.Id;
        }


        // need to implement interface members
        public int ProjectId
        {
            get { return _ObjectProjectId; }
        }
        public int FolderId
        {
            get { return _ObjectFolderId; }
        }
        public ObjectType ObjectType
        {
            get { return _ObjectType; }
        }
        public int ObjectId
        {
            get { return _ObjectId; }
        }

        public PermissionCheckResult AllowEditItem()
        {
            // Example: rights for project 5 and an object in project 7 give Denied without
            // consulting the permissions at all.
            if (RightsProjectId == _ObjectProjectId)
            {
                return this._AllowSaveItem(_Permissions, _ObjectType, _OwnerId, _AssignedId);
            }
            return PermissionCheckResult.Denied;
        }

        public PermissionCheckResult AllowBatchEditItem()
        {
            if (RightsProjectId == _ObjectProjectId)
            {
                return this._AllowBatchEditItem(_Permissions, _ObjectType);
            }
            return PermissionCheckResult.Denied;
        }

        public PermissionCheckResult AllowDeleteItem()
        {
            if (RightsProjectId == _ObjectProjectId)
            {
                return this._AllowDeleteItem(_Permissions, _ObjectType, _OwnerId, _AssignedId);
            }
            return PermissionCheckResult.Denied;
        }

        /// <summary>
        /// Unlike edit and delete, this check and the create, execution, finalize, relevance,
        /// discussion and dependency checks do not compare RightsProjectId with the object's
        /// project.
        /// </summary>
        public override PermissionCheckResult AllowViewContent()
        {
            return this._AllowViewContent(
                _Permissions,
                _ObjectType);
        }

        /// <summary>
        /// The type to create comes from the argument, not from the stored object type; only the
        /// folder permissions come from the object.
        /// </summary>
        public PermissionCheckResult AllowCreateItem(
            ObjectType _objectType)
        {
            return this._AllowCreateItem(
                _Permissions,
                _objectType);
        }

        public PermissionCheckResult AllowManualTestCaseExecution()
        {
            return this._AllowExecuteTestCaseManual(_Permissions);
        }
        public PermissionCheckResult AllowManualTestScenarioExecution()
        {
            return this._AllowExecuteTestScenarioManual(_Permissions);
        }
        public PermissionCheckResult AllowAutomatedTestCaseExecution()
        {
            return this._AllowExecuteTestCaseAutomated(_Permissions);
        }
        public PermissionCheckResult AllowAutomatedTestScenarioExecution()
        {
            return this._AllowExecuteTestScenarioAutomated(_Permissions);
        }

        /// <summary>
        /// Any TestJobExecutionType other than Manual or Automated throws an ArgumentException
        /// instead of returning a result; the scenario variant below behaves the same way.
        /// </summary>
        public PermissionCheckResult AllowTestCaseExecution(TestJobExecutionType _type)
        {
            if (_type == TestJobExecutionType.Manual)
            {
                return this.AllowManualTestCaseExecution();
            }
            else if (_type == TestJobExecutionType.Automated)
            {
                return this.AllowAutomatedTestCaseExecution();
            }
            else
            {
                throw new ArgumentException("Unsupported execution type: " + _type);
            }
        }
        public PermissionCheckResult AllowTestScenarioExecution(TestJobExecutionType _type)
        {
            if (_type == TestJobExecutionType.Manual)
            {
                return this.AllowManualTestScenarioExecution();
            }
            else if (_type == TestJobExecutionType.Automated)
            {
                return this.AllowAutomatedTestScenarioExecution();
            }
            else
            {
                throw new ArgumentException("Unsupported execution type: " + _type);
            }
        }

        public PermissionCheckResult AllowFinalizeTestExecution()
        {
            return this._AllowFinalizeTestExecution(_Permissions);
        }

        public PermissionCheckResult AllowSetRelevanceTestExecution()
        {
            return this._AllowSetRelevanceTestExecution(_Permissions);
        }

        /// <summary>
        /// Only requirements, test cases, test scenarios and data files have a discussion
        /// permission; every other object type gets Ok.
        /// </summary>
        public PermissionCheckResult AllowUseDiscussions()
        {
            switch (this.ObjectType)
            {
                case ObjectType.Requirement:
                    return this._AllowRQViewDiscussions(_Permissions);
                case ObjectType.TestCase:
                    return this._AllowTCViewDiscussions(_Permissions);
                case ObjectType.TestScenario:
                    return this._AllowTSViewDiscussions(_Permissions);
                case ObjectType.DataFile:
                    return this._AllowDFViewDiscussions(_Permissions);
                default:
                    return PermissionCheckResult.Ok;
            }
        }

        public PermissionCheckResult AllowCreateDependency()
        {
            return this._AllowCreateDependency(_Permissions, this.ObjectType);
        }
        public PermissionCheckResult AllowDeleteDependency()
        {
            return this._AllowDeleteDependency(_Permissions, this.ObjectType);
        }
    }
}
