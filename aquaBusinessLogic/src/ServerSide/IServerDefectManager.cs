using aqua.BusinessLogic.ServerSide.Objects;
using aqua.Dto;
using aqua.DI;

namespace aqua.BusinessLogic.ServerSide
{
	/// <summary>
	/// <para>Nur Methoden intern verwenden.</para>
	/// </summary>
	public interface IServerDefectManager : IConfigurableService
	{
		/// <summary>
		/// Wenn _finishEditMode = true, muss natuerlich das Locking auch schon gestartet sein.
		/// </summary>
		Defect Save(Defect _defect, bool _finishEditMode, IUserRightsInProject operationRights, bool batchImport = false);

		/// <summary>
		/// The out flag reports whether the client's version of the defect is outdated.
		/// </summary>
		Defect GetDefectById(int _defectId, ExtendedVersion _clientElementVersion, out bool _clientElementDeprecated, int _currentUserId);
	}
}
