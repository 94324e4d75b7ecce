/*
 * Contract for bulk operations on base objects: fetching thin or full objects by id, deleting,
 * copying into a target project folder, creating new versions, moving between projects, reordering
 * next to a target, listing distinct custom string field values, and recording a migration in
 * history. Delete, copy, new-version and move each take UserRightsInProject for every project
 * involved.
 */
using System.Collections.Generic;
using aqua.BusinessLogic.ServerSide.Objects;
using aqua.CrossProject;
using aqua.Dto;
using aqua.Dto.Attachments;
using aqua.Dto.BaseObject;
using aqua.Dto.RightsManagement;

namespace aqua.BusinessLogic.ServerSide
{
	public interface IServerBaseObjectManager
	{
		void DeleteBaseObjects(IList<aquaThinBaseObject> objectsToDelete, UserRightsInProject operationRights);
		aquaThinBaseObject GetThinBaseObject(int id);
		IList<aquaThinBaseObject> GetThinBaseObjects(IList<int> ids);

		IList<aquaBaseObject> GetObjects(IList<int> toFetch, int currentUserId, bool initializeTestDataInTestCases);

		/// <summary>
		/// CopyObjects returns three out dictionaries: target-to-source id mappings, target
		/// requirement ids mapped to parent source ids, and source ids mapped to their utility
		/// script ids.
		/// </summary>
		void CopyObjects(
			IList<int> _toCopy,
			UserRightsInProject _sourceProjectOperationRights,
			int _sourceProjectId,
			UserRightsInProject _targetProjectOperationRights,
			int _targetProjectFolderId,
			int _targetProjectId,
			CopyOptions? _copyOptions,
			ConversionConfiguration _conversionConfiguration,
			User _currentUser,
			bool _copyDependencies,
			bool _deduplicateNames,
			out IDictionary<int, int> _trgToSrcIdMappings,
			out IDictionary<int, int> _trgReqIdToParentSrcIds,
			out IDictionary<int, IList<int>> _sourceIdToSourceUtilScriptIds);

		void CreateNewVersionsOfObjects(
			int _projectId,
			UserRightsInProject _projectOperationRights,
			User _currentUser,
			IList<int> _objectIds,
			int _newVersionFieldValueId,
			CopyOptions? _options);

		void MoveBaseObjects(IList<int> _objectIds, int _srcProjectId, UserRightsInProject _srcProjectRights, int _dstProjectId, int _dstProjectFolderId, UserRightsInProject _dstProjectRights, int _currentUserId, bool _ignoreProblematic, ConversionConfiguration _conversionConfiguration);

		/// <summary>
		/// beforeTarget selects whether the given ids go before or after targetObjectId.
		/// </summary>
		ReorderBaseObjectsResponse ReorderBaseObjects(IList<int> ids, int targetObjectId, bool beforeTarget);

		IList<string> GetDistinctCustomStringFieldValues(UserRightsInCustomer rights, int projectId, int folderId, ObjectType type, string customFieldProperty);

		void RecordMigrationInHistory(IUserRightsForBaseObject operationRights, int baseObjectId, string systemInfo, HostedFile historyFile);
	}
}
