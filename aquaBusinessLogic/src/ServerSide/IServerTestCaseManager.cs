using System.Collections.Generic;
using aqua.BusinessLogic.ServerSide.Objects;
using aqua.Dto;
using aqua.Dto.TestCases;
using aqua.DI;

namespace aqua.BusinessLogic.ServerSide
{
	public interface IServerTestCaseManager : IConfigurableService
	{
		/// <summary>
		/// Ermittelt für ein Array von Testfall-Id, für jeden Testfall, ob er Schritte hat.
		/// </summary>
		IDictionary<int, bool> TestCasesHaveSteps(int[] testCaseIds);

		/// <summary>
		/// Neuer Weg den Testdaten zu speichern.
		/// </summary>
		void SaveCopiedTestCase(TestCase testCase, User user);

		/// <summary>
		/// isSameProject defaults to true, so cross-project callers must set it explicitly.
		/// </summary>
		void AdjustReferencesInTestSteps(IDictionary<int, aquaBaseObject> srcIdToTargetObject, bool isSameProject = true);

		/// <summary>
		/// batchImport defaults to false. _newTestCase tells the save whether the case is new.
		/// </summary>
		TestCase Save(TestCase _testCase, bool _finishEditMode, IUserRightsInProject operationRights, bool _newTestCase, bool batchImport = false);
		/// <summary>
		/// Deprecation comes back as an info object rather than the bool flag the other managers
		/// use.
		/// </summary>
		TestCase GetTestCaseById(int _id, bool _complete, bool _initlizeProcessElementLazyCollections, ExtendedVersion _clientElementVersion, out TestCaseDeprecationInfo _clientElementDeprecationInfo, int _currentUserId);
	}
}
