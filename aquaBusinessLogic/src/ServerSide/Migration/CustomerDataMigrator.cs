/*
 * Runs the startup data migrations for a customer in a fixed order: database connection data,
 * project variables, personal data in enclosures and history, roles, rich text in executions,
 * plain-text test steps and, when configured, a clean-up of role permissions. Steps that finished
 * before a failure are not undone here. Any exception is logged once and rethrown, which stops the
 * remaining steps. PerformLateMigrations is a separate entry point that runs only the test job
 * execution template migration.
 */
using aqua.DI;
using log4net;

using aqua.BusinessLogic.ServerSide.Migration.Permissions;
using aqua.BusinessLogic.ServerSide.Migration.PersonalData;
using aqua.BusinessLogic.ServerSide.Migration.Variables;
using aqua.BusinessLogic.ServerSide.Migration.ExecutionsRTF;
using aqua.BusinessLogic.ServerSide.Migration.TestCases;
using aqua.DataAccess.NHibernateSupport;
using aqua.Dto.History.Elements;
using aqua.Exceptions;
using aqua.Fields;
using NHibernate.Linq;

namespace aqua.BusinessLogic.ServerSide.Migration
{
  public class CustomerDataMigrator : ICustomerDataMigrator
  {
    private readonly ILog _Log = LogManager.GetLogger(typeof(CustomerDataMigrator));
    private readonly IVariablesMigrator _variablesMigrator;
    private readonly IPersonalDataMigrator _personalDataMigrator;
    private readonly IRolesMigrator _rolesMigrator;
    private readonly IExecutionsRTFMigrator _executionsRTFMigrator;
    private readonly IPlainTextStepsMigrator _plainTextStepsMigrator;
    private readonly IServerRightsManager _serverRightsManager;
    private readonly IDatabaseConnectionDataMigrator _databaseConnectionDataMigrator;
    private readonly ITestJobExecutionTemplateMigrator _testJobExecutionTemplateMigrator;


    /// <summary>
    /// None of the collaborators is checked for null, so a missing one fails only when Execute or
    /// PerformLateMigrations reaches it.
    /// </summary>
    public CustomerDataMigrator(IVariablesMigrator variablesMigrator, IPersonalDataMigrator personalDataMigrator, IRolesMigrator rolesMigrator, IExecutionsRTFMigrator executionsRTFMigrator, IPlainTextStepsMigrator plainTextStepsMigrator, IServerRightsManager serverRightsManager, IDatabaseConnectionDataMigrator databaseConnectionDataMigrator, ITestJobExecutionTemplateMigrator testJobExecutionTemplateMigrator)
    {
      _variablesMigrator = variablesMigrator;
      _personalDataMigrator = personalDataMigrator;
      _rolesMigrator = rolesMigrator;
      _executionsRTFMigrator = executionsRTFMigrator;
      _plainTextStepsMigrator = plainTextStepsMigrator;
      _serverRightsManager = serverRightsManager;
      _databaseConnectionDataMigrator = databaseConnectionDataMigrator;
      _testJobExecutionTemplateMigrator = testJobExecutionTemplateMigrator;
    }

    public void Execute()
    {
      try
      {
        _databaseConnectionDataMigrator.PerformMigration();

        _variablesMigrator.MigrateVariablesInProjectInOwnTransactions();
        
        _personalDataMigrator.DoMigrationEnclosuresInOwnTransactions();
        _personalDataMigrator.DoMigrationHistoryInOwnTransactions();

        _rolesMigrator.MigrateRolesInOwnTransactions();
        
        // The two migrators below report failure through their return value rather than an
        // exception. A false result is therefore turned into a DataAccessException, so it stops
        // the run the same way an exception would.
        if (!_executionsRTFMigrator.MigrateExecutionsRTFInOwnTransaction())
          throw new DataAccessException("Migration of richtext in executions failed");

        //execute migration after _executionsRTFMigrator running, if TestRuns are empty
        if (!_plainTextStepsMigrator.PerformMigrationInternal())
          throw new DataAccessException("Migration of plaintext in test steps failed");

        // Sanitizing runs only when the app setting exists and parses as a boolean true.
        // bool.TryParse ignores case, so "True" and "true" turn it on, while a missing setting,
        // "1" or "yes" leave it off.
        if (bool.TryParse(System.Configuration.ConfigurationManager.AppSettings["SanitizeRolePermissionsOnStartup"], out bool sanitizerOn) && sanitizerOn)
        {
          this._serverRightsManager.SanitizeAllRolePermissions();
        }
      }
      catch
      {
        // The bare throw keeps the original exception and its stack trace. The log line itself
        // does not include the exception.
        _Log.ErrorFormat("WARNING! Problem occurred during data migration for a customer. Please keep all the logs and contact aqua support.");
        throw;
      }
    }

    /// <summary>
    /// Runs separately from Execute. Errors are logged with the same message and rethrown.
    /// </summary>
    public void PerformLateMigrations()
    {
      try
      {
        _testJobExecutionTemplateMigrator.MigrateTestJobExecutionTemplate();
      }
      catch
      {
        _Log.ErrorFormat("WARNING! Problem occurred during data migration for a customer. Please keep all the logs and contact aqua support.");
        throw;
      }
    }
  }
}
