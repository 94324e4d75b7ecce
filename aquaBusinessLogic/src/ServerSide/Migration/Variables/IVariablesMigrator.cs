/*
 * Declares one parameterless migration step that returns no result.
 */
namespace aqua.BusinessLogic.ServerSide.Migration.Variables
{
    public interface IVariablesMigrator
    {
        void MigrateVariablesInProjectInOwnTransactions();
    }
}
