/*
 * Contract for test scenario work: saving manual test job executions and test scenarios,
 * scheduling an automated test case execution, resuming or starting scenario execution, and
 * pointing test job references at copied test cases.
 */
using System.Collections.Generic;
using aqua.BusinessLogic.ServerSide.Objects;
using aqua.Dto;
using aqua.Dto.ProcessEngine;
using aqua.Dto.TestCases;
using aqua.Dto.TestScenarios;
using aqua.DI;

namespace aqua.BusinessLogic.ServerSide
{
	public interface IServerTestScenarioManager : IConfigurableService
	{
		/// <summary>
		/// Neuer Weg den Testlaeufen zu speichern.
		/// </summary>
		/// <returns>Liste neuer TJE_ids</returns>
		System.Collections.Generic.IList<int> SaveTestJobExecutions(IList<ManualTestJobExecution> _testJobExecutions, string _sessionId, int _userId, bool _finishEditMode, bool _calculateStatus);

		/// <summary>
		/// Wenn _finishEditMode = true, muss natuerlich das Locking auch schon gestartet sein.
		/// </summary>
		TestScenario SaveTestScenario(TestScenario _testScenario, bool _finishEditMode, IUserRightsInProject _operationRights, bool _newTestScenario, bool batchImport = false);

		/// <summary>
		/// The test scenario and test job ids are nullable, so a test case can be scheduled without
		/// them.
		/// </summary>
		AutomatedTestJobExecution ScheduleAutomatedTestCaseExecution(TestCase testCase, AutomatedTestCaseExecution testCaseExecution, int? testScenarioId, int? testJobId, int userId, TestScenarioExecution testScenarioExecution);
		/// <summary>
		/// _limit is nullable, and the call returns an int.
		/// </summary>
		int ResumeAutomatedExecutionOfTestScenario(int _testScenarioExecutionId, int? _limit);
		/// <summary>
		/// Two overloads start a scenario: this one takes agent and schedule names, a user and a
		/// sequential flag and returns an int, and the other takes a TestScenarioSchedule.
		/// </summary>
		int ExecuteTestScenario(int _testScenarioId, string _agentName, string _scheduleName, int _userId, bool _sequentialExecution);
		void ExecuteTestScenario(int _testScenarioId, TestScenarioSchedule _schedule);
		/// <summary>
		/// The map goes from source ids to the target objects.
		/// </summary>
		void AdjustTestJobReferencesToTestCases(IDictionary<int, aquaBaseObject> sourceIdsToTargetObjects);
	}
}
