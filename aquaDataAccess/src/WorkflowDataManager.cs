/*
 * Reads, saves and deletes WorkflowDefinition entities through the current NHibernate session from
 * NHibernateHelper. Queries filter by project template ID and optionally by object type ID. Writes
 * go through SaveOrUpdate, Merge or Delete and reach the database when the session is flushed.
 */
using System.Collections.Generic;
using NHibernate;
using NHibernate.Criterion;
using aqua.Dto.Workflow;
using aqua.Dto;
using log4net;
using NHibernate.Criterion.Lambda;

namespace aqua.DataAccess
{
	public static class WorkflowDataManager
	{
		#region EventLog

		private static ILog _Log = LogManager.GetLogger(typeof(WorkflowDataManager));

		#endregion EventLog

		#region Workflow

		/// <summary>
		/// Gets all workflows in the project template.
		/// </summary>
		/// <param name="_projectTemplateId">The project template id.</param>
		/// <returns></returns>
		public static IList<WorkflowDefinition> GetAllWorkflowsInProjectTemplate(int _projectTemplateId)
		{
			return NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(WorkflowDefinition))
				.Add(Restrictions.Eq("ProjectTemplateId", _projectTemplateId))
				.List<WorkflowDefinition>();
		}

		/// <summary>
		/// Both restrictions are ANDed, so only definitions of the given template that are also for
		/// the given object type are returned.
		/// </summary>
		public static IList<WorkflowDefinition> GetWorkflowsForObjectType(int _projectTemplateId, int _objectTypeId)
		{
			return NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(WorkflowDefinition))
				.Add(Restrictions.Eq("ProjectTemplateId", _projectTemplateId))
				.Add(Restrictions.Eq("ObjectTypeId", _objectTypeId))
				.List<WorkflowDefinition>();
		}

		/// <summary>
		/// Deletes the workflow.
		/// </summary>
		/// <param name="_workflow">The workflow.</param>
		public static void DeleteWorkflow(WorkflowDefinition _workflow)
		{
			ISession session = NHibernateHelper.GetCurrentSession();
			session.Delete(_workflow);
		}

		/// <summary>
		/// Saves the workflow.
		/// </summary>
		/// <param name="_workflow">The workflow.</param>
		public static void SaveWorkflow(WorkflowDefinition _workflow)
		{
			ISession session = NHibernateHelper.GetCurrentSession();
			// SaveOrUpdate attaches _workflow itself to the session, which fails if another
			// instance with the same ID is already loaded there; SaveWorkflowByMerging avoids that
			// conflict.
			session.SaveOrUpdate(_workflow);
		}

		public static void SaveWorkflowByMerging(WorkflowDefinition _workflow)
		{
			ISession session = NHibernateHelper.GetCurrentSession();
			// Merge copies the state of _workflow onto the session's persistent instance and
			// returns that instance. The returned instance is discarded here, so later changes to
			// _workflow are not tracked.
			session.Merge(_workflow);
		}

		#endregion Workflow

	}
}
