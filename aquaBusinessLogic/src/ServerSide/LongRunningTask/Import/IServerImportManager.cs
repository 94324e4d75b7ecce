/*
 * Import steps that share an ImportWorkspace: the full file import, per-type imports of
 * requirements, test scenarios, test cases and defects, and follow-up steps that build hierarchy,
 * dependencies and test jobs. Most steps also take string-keyed dictionaries of saved thin
 * objects, and scenario import and CreateTestJobs both take a string-keyed map of TestJobHolder
 * lists, which links those two steps.
 */
using System.Collections.Generic;
using aqua.BusinessLogic.ServerSide.Util;
using aqua.Dto;
using aqua.Dto.Import;

namespace aqua.BusinessLogic.ServerSide.LongRunningTask.Import
{
	/// <summary>
	/// nur Methoden intern verwenden.
	/// methoden die als LongRunningTask aufgerufen werden kommen aus der Klasse
	/// <see cref="aqua.BusinessLogic.ServerSide.LongRunningTask.Import.ImportTask"/>
	/// </summary>
	public interface IServerImportManager
	{
		void ImportFromFile(ImportWorkspace _workspace);
		void CreateHierarchy(Dictionary<string, aquaThinBaseObject> _savedObjectWithTheirOldIdDict, ImportWorkspace _workspace);
		void CreateDependenciesForAllObjectType(Dictionary<string, aquaThinBaseObject> _dictPrepareForImportDependencies, ImportWorkspace _workspace);
		void CreateTestJobs(Dictionary<string, aquaThinBaseObject> _savedObjectDict, Dictionary<string, List<TestJobHolder>> _importTestJobDictionary, ImportWorkspace _workspace);
		void ImportRequirements(ImportWorkspace _workspace, Dictionary<string, aquaThinBaseObject> _dictPrepareForImportDependencies);
		void ImportTestScenario(ImportWorkspace _workspace, Dictionary<string, aquaThinBaseObject> _dictPrepareForImportDependencies, Dictionary<string, List<TestJobHolder>> _importTestJobDictionary);
		void ImportTestCase(ImportWorkspace _workspace, Dictionary<string, aquaThinBaseObject> _dictPrepareForImportDependencies);
		void ImportDefects(ImportWorkspace _workspace, Dictionary<string, aquaThinBaseObject> _dictPrepareForImportDependencies);
	}
}
