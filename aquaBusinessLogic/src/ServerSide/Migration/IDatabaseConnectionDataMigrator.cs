/*
 * Contract for migrating database connection data.
 */
namespace aqua.BusinessLogic.ServerSide.Migration
{
	public interface IDatabaseConnectionDataMigrator
	{
		void PerformMigration();
	}
}
