/*
 * Customer data migration with a main Execute run and a late migration step.
 */
namespace aqua.BusinessLogic.ServerSide.Migration
{
	public interface ICustomerDataMigrator
	{
		void PerformLateMigrations();
		void Execute();
	}
}
