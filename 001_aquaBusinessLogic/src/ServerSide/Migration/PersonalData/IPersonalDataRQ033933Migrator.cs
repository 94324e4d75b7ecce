namespace aqua.BusinessLogic.ServerSide.Migration.PersonalData
{
	public interface IPersonalDataRQ033933Migrator
	{
		/// <summary>
		/// History and enclosures are migrated by separate calls.
		/// </summary>
		void DoMigrationHistoryInOwnTransactions();
		void DoMigrationEnclosuresInOwnTransactions();
	}
}
