using System.Collections.Generic;
using aqua.BusinessLogic.ServerSide.Objects;
using aqua.Dto;
using aqua.Dto.Requirements;
using aqua.DI;

namespace aqua.BusinessLogic.ServerSide
{
	/// <summary>
	/// <para>Nur Methoden intern verwenden.</para>
	/// </summary>
	public interface IServerRequirementManager : IConfigurableService
	{
		/// <summary>
		/// Bei _subrequirements == null, nur _requirement speichern.
		/// </summary>
		void SaveRequirementWithSubrequirements(Requirement _requirement, bool _finishEditMode, IList<Requirement> _subrequirements, IList<Requirement> _subrequirementsToDelete, bool _saveHistory, UserRightsInProject _operationRights, out int _outRequirementId, out IList<int> _outSubrequirementsIds);

		/// <summary>
		/// Wenn _finishEditMode = true, muss natuerlich das Locking auch schon gestartet sein.
		/// </summary>
		Requirement SaveRequirementReacquire(Requirement _requirement, bool _finishEditMode, int _userId, string _sessionId, bool batchImport = false);

		/// <summary>
		/// The out flag reports whether the client's copy of the requirement is outdated.
		/// </summary>
		Requirement GetRequirementById(int _id, ExtendedVersion _clientElementVersion, out bool _clientElementDeprecated, int _currentUserId);

		/// <summary>
		/// Takes the same target-requirement-to-parent map that CopyObjects hands out, with copies
		/// keyed by int.
		/// </summary>
		void CopyHierarchy(IDictionary<int, aquaBaseObject> copies, IDictionary<int, int> trgReqIdToParentSrcIds);
	}
}
