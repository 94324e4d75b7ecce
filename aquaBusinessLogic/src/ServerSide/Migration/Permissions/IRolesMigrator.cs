/*
 * Migrates roles, with the work done in their own transactions.
 */
namespace aqua.BusinessLogic.ServerSide.Migration.Permissions
{
	public interface IRolesMigrator
	{
		void MigrateRolesInOwnTransactions();
	}
}
