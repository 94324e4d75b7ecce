/*
 * Resolves user rights at customer level, with or without project permissions, and at project and
 * base-object level, looked up by object, hosted file, project or project folder id. It also
 * checks whether a document repository item is allowed and sanitizes all role permissions.
 */
using aqua.BusinessLogic.ServerSide.Objects;
using aqua.Dto;
using aqua.Dto.Interfaces;

namespace aqua.BusinessLogic.ServerSide
{
	public interface IServerRightsManager
	{
		IUserRightsInCustomer GetUserRightsInCustomerWithoutProjectPermissions();

		IUserRightsInCustomer GetUserRightsInCustomer();

		IUserRightsForBaseObject GetUserRightsForBaseObjectByHostedFile(int _hostedFileId);
		IUserRightsForBaseObject GetUserRightsForBaseObjectById(int objectId);

		/// <summary>
		/// Returns a bool, and through out parameters gives the test case rights, the test scenario
		/// rights and the execution type for a test job execution's hosted file.
		/// </summary>
		bool GetUserRightsForBaseObjectByTestJobExecutionHostedFileId(
			int _hostedFileId,
			out IUserRightsForBaseObject _userRightsTestCase,
			out IUserRightsForBaseObject _userRightsTestScenario,
			out TestJobExecutionType _testJobExecutionType);

		UserRightsInProject GetUserRightsInProjectByBaseObjectId(int objectId);

		UserRightsInProject GetUserRightsInProject(int projectId);

		UserRightsInProject GetUserRightsInProjectByProjectFolder(int projectFolderId);

		bool IsDocumentRepositoryItemAllowed(int _hostedFileId);

		void SanitizeAllRolePermissions();

		IUserRightsInProject GetUserRightsInProjectWithoutCheckingNoSession(int _projectId);
	}
}
