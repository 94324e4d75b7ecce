/*
 * Declares one parameterless migration step that returns no result.
 */
namespace aqua.BusinessLogic.ServerSide.Migration.Variables
{
    public interface ITestJobExecutionTemplateMigrator
    {
        void MigrateTestJobExecutionTemplate();
    }
}
