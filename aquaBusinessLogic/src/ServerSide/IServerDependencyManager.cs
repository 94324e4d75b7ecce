/*
 * Maintains dependencies between base objects. It can link originals to their copies or copy the
 * originals' dependencies, taking the copies as an int-keyed map, and it batch-updates a test
 * case's nested and test-data dependencies.
 */
using System.Collections.Generic;
using aqua.Dto;
using aqua.Dto.TestCases;

namespace aqua.BusinessLogic.ServerSide
{
	public interface IServerDependencyManager
	{
		void CreateDependenciesToCopies(IList<aquaBaseObject> original, IDictionary<int, aquaBaseObject> copies);

		void CopyDependencies(IList<aquaBaseObject> original, IDictionary<int, aquaBaseObject> copies);

		void BatchUpdateDependenciesTestCaseToNested(TestCase tc, IList<int> currentNestedTestCaseIds);

		void BatchUpdateDependenciesTestCaseToRefrencedTestData(TestCase tc);
	}
}
