using System.Collections.Generic;
using aqua.BusinessLogic.ServerSide.Objects;
using aqua.Dto;
using aqua.Dto.ProcessEngine;

namespace aqua.BusinessLogic.ServerSide
{
	/// <summary>
	/// <para>Nur Methoden intern verwenden.</para>
	/// </summary>
	public interface IServerScriptManager
	{
		/// <summary>
		/// Wenn _finishEditMode = true, muss natuerlich das Locking auch schon gestartet sein.
		/// Dieser oeffnet auch selbst eine eigene NHibernate-Session.
		/// </summary>
		Script Save(Script _script, IList<Dependency> _usedScriptsToAdd, IList<Dependency> _usedScriptsToRemove, bool _finishEditMode, UserRightsInProject operationRights);

		/// <summary>
		/// The out flag reports whether the client's version of the script is outdated.
		/// </summary>
		Script GetScriptById(int _scriptId, ExtendedVersion _clientElementVersion, out bool _clientElementDeprecated, int _currentUserId, bool _initlizeProcessElementLazyCollections);

		/// <summary>
		/// isSameProject defaults to true, so cross-project callers must set it explicitly.
		/// </summary>
		void AdjustReferencesToUtilityScripts(IDictionary<int, aquaBaseObject> _srcIdToTargetObject, IDictionary<int, IList<int>> _sourceIdToSourceUtilScriptIds, bool isSameProject = true);
	}
}
