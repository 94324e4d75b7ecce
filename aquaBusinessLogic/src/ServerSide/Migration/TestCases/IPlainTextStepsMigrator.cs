/*
 * Runs the plain-text steps migration for test cases and returns a bool.
 */
namespace aqua.BusinessLogic.ServerSide.Migration.TestCases
{
	public interface IPlainTextStepsMigrator
	{
		bool PerformMigrationInternal();
	}
}
