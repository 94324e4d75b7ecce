/*
 * Loads, replaces and copies the workflow definitions of project templates through
 * WorkflowDataManager. Saving treats the given list as the complete new set: stored workflows
 * missing from it are deleted, and the rest are inserted or merged. Any save that touches
 * workflows is written to the operation log and announced to cached clients through a SignalR
 * event. Copying builds transient copies and sends them through the same save path.
 */
using System.Collections.Generic;

using aqua.DataAccess;
using aqua.Dto.Log;
using aqua.Dto.Workflow;
using aqua.DataAccess.SignalR;
using aqua.SignalR.BackEnd;

using log4net;

namespace aqua.BusinessLogic.ServerSide
{
	internal static class ServerWorkflowManager
	{
		public static IDictionary<int, IList<WorkflowDefinition>> GetAllWorkflowsInProjectTemplates(IList<int> _projectTemplateIds)
		{
			var result = new Dictionary<int, IList<WorkflowDefinition>>();
			foreach (var _projectTemplateId in _projectTemplateIds)
			{
				// Dictionary.Add throws if the same template id is listed twice.
				result.Add(_projectTemplateId, WorkflowDataManager.GetAllWorkflowsInProjectTemplate(_projectTemplateId));
			}
			return result;
		}

		public static void SaveAllWorkflowsInProjectTemplate(int _projectTemplateId, IList<WorkflowDefinition> _workflows)
		{
			var oldWorkflows = new List<WorkflowDefinition>(WorkflowDataManager.GetAllWorkflowsInProjectTemplate(_projectTemplateId));
			// A null list counts as empty, which deletes every stored workflow of the template.
			var newWorkflows = _workflows != null ? new List<WorkflowDefinition>(_workflows) : new List<WorkflowDefinition>();

			foreach (var existingWorkflow in oldWorkflows)
			{
				// Workflows are matched by Id only. For example, stored ids 3 and 5 against
				// incoming ids 5 and 0 delete 3, merge 5 and insert the new one.
				var foundWorkflow = newWorkflows.Find(elem => elem.Id == existingWorkflow.Id);
				if (foundWorkflow == null)
				{
					WorkflowDataManager.DeleteWorkflow(existingWorkflow);
				}
			}

			foreach (var workflow in newWorkflows)
			{
				workflow.ProjectTemplateId = _projectTemplateId;

				if (workflow.Id == 0)
				{
					WorkflowDataManager.SaveWorkflow(workflow);
				}
				else
				{
					WorkflowDataManager.SaveWorkflowByMerging(workflow);
				}
			}

			// Logging and the change event are skipped when the template had no workflows before
			// and has none now.
			if (oldWorkflows.Count != 0 || newWorkflows.Count != 0)
			{
				// The log entry and the event are both scoped to the customer of the project that
				// owns the template.
				var project = ProjectDataManager.GetProjectById(ProjectDataManager.GetProjectTemplateOwnerProjectId(_projectTemplateId), false);
				ServerOperationLogManager.SaveOperationLog(OperationLog.PrepareLogAdminProjectWorkflowUpdate(ServerOperationLogManager.LogUserResolver, project.CustomerId, project.Id));

				var changeManager = SignalRCachedContentChangedManager.GetInstanceInCallContext();
				var evt = new CachedContentChangedWorkflowSignalREvent(project.CustomerId) { ProjectTemplateIds = new[] { _projectTemplateId } };
				changeManager.RegisterEvent(evt);
			}
		}

		public static void CopyWorkflowsToNewProject(int _newProjectTemplate, int _oldProjectTemplate)
		{
			var projectTemplateWorkflows = GetAllWorkflowsInProjectTemplates(new[] { _oldProjectTemplate });
			var newTransientWorkflows = new List<WorkflowDefinition>();

			foreach (var oldWorkflow in projectTemplateWorkflows[_oldProjectTemplate])
			{
				var newTransientWorkflow = oldWorkflow.GetTransientCopy();
				newTransientWorkflow.ProjectTemplateId = _newProjectTemplate;

				newTransientWorkflows.Add(newTransientWorkflow);
			}

			SaveAllWorkflowsInProjectTemplate(_newProjectTemplate, newTransientWorkflows);
		}

		private static readonly ILog _Log = LogManager.GetLogger(typeof(ServerWorkflowManager));
	}
}
