/*
 * Migrates execution RTF data in its own transaction and returns a bool.
 */
namespace aqua.BusinessLogic.ServerSide.Migration.ExecutionsRTF
{
	public interface IExecutionsRTFMigrator
	{
		bool MigrateExecutionsRTFInOwnTransaction();
	}
}
