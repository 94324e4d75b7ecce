/*
 * Migrates personal data in history and in enclosures, each in its own transactions.
 */
namespace aqua.BusinessLogic.ServerSide.Migration.PersonalData
{
	public interface IPersonalDataMigrator
	{
		void DoMigrationHistoryInOwnTransactions();
		void DoMigrationEnclosuresInOwnTransactions();
	}
}
