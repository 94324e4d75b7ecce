/*
 * Reloads customization plugins on every scheduled run and returns true, so JobBase never
 * re-triggers it.
 */
using aqua.BusinessLogic.ServerSide;
using Quartz;

namespace aqua.BusinessLogic.Jobs
{
	internal class CustomizationPluginsMaintenanceJob : JobBase
	{
		protected override bool ExecuteInternal(IJobExecutionContext context)
		{
			ServerProjectTemplateManager.LoadCustomizationPlugins();
			return true;
		}
	}
}
