/*
 * Gives tests a remotable (MarshalByRefObject) entry point into the running server: it resets
 * server state through the ITestService taken from the global ServiceLocator, saves project
 * templates, reads and overwrites application settings in memory, and flushes agent statuses.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Reflection;

using aqua.DataAccess.Caching;
using aqua.DI;
using aqua.Dto.Customization;
using aqua.Dto.Workflow;
using Microsoft.Extensions.DependencyInjection;

namespace aqua.BusinessLogic.ServerSide.Test
{
  public class TestManager : MarshalByRefObject, aqua.Interfaces.ITestManager
  {
    public TestManager()
    {
    }

    public void Reinitialize()
    {
      ServiceProviderServiceExtensions.GetRequiredService<ITestService>(ServiceLocator.ServiceProvider).Reinitialize();
    }

    public void SaveProjectTemplate(ProjectTemplate _projectTemplate)
    {
      // Passes an empty workflow definition list, so only the template itself is handed over.
      ServerProjectTemplateManager.SaveProjectTemplate(_projectTemplate, new List<WorkflowDefinition>());
    }

    public void SetApplicationProperty(string property, string value)
    {
      NameValueCollection settings = ConfigurationManager.AppSettings;
      // AppSettings is read-only at runtime; clearing the non-public IsReadOnly flag of
      // NameObjectCollectionBase lets the indexer below change the in-memory value.
      PropertyInfo readOnly = typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.Instance | BindingFlags.NonPublic);
      readOnly.SetValue(settings, false, null);
      try
      {
        settings[property] = value;
      }
      finally
      {
        // Runs in finally so the collection is read-only again even if the assignment throws.
        readOnly.SetValue(settings, true, null);
      }
    }

    public string GetApplicationProperty(string property)
    {
      return ConfigurationManager.AppSettings[property];
    }

    public void FlushAgentStatuses()
    {
      AgentStatusManager.Instance.Flush();
    }
  }
}
