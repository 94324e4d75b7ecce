/*
 * Remoting-exposed access point for workflow definitions of project templates. Both methods check
 * rights for every given project first. They then collect the distinct template ids in first-seen
 * order and pass them to ServerWorkflowManager in one read-only session scope. The template-holder
 * variant also rejects the whole request with PermissionException if any holder's template id
 * differs from the template of its cached project.
 */
using System.Collections.Generic;
using System.Linq;
using aqua.BusinessLogic.ServerSide;
using aqua.DataAccess;
using aqua.DataAccess.Caching;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess.SignalR;
using aqua.Dto;
using aqua.Dto.Customization;
using aqua.Dto.RightsManagement;
using aqua.Dto.Tree;
using aqua.Dto.Workflow;
using aqua.Exceptions;
using aqua.Interfaces;
using aqua.SignalR.BackEnd;

namespace aqua.BusinessLogic
{
    using System;
    using Remoting;
    using BusinessLogic.ServerSide;
    using DataAccess.Application;
    using ServerSide.Objects;

    /// <summary>
    /// Authorized manager for Workflow types.
    /// </summary>
    [ExposeRemoting(SoapUrl = "WorkflowManager.soap")]
    class WorkflowManager : MarshalByRefObject, IWorkflowManager
    {
        public IDictionary<int, IList<WorkflowDefinition>> GetAllWorkflowsInProjectTemplates(IList<ProjectIdAndProjectTemplateIdHolder> _projectTemplateHolders)
        {
            foreach (var holder in _projectTemplateHolders)
            {
                // Each holder gets its own read-only scope for the cache lookup. A mismatch throws
                // before the rights check for that holder, and any holders after it are not
                // checked.
                using (new ReadOnlySessionScope())
                {
                    if (holder.ProjectTemplateId != ProjectCache.Instance.GetProjectById(holder.ProjectId).ProjectTemplate.Id)
                    {
                        throw new PermissionException("Project template does not correlate to project", 0);
                    }
                }

                ServerRightsManager.GetUserRightsInProject(holder.ProjectId);
            }

            using (new ReadOnlySessionScope())
            {
                var templateIds = new List<int>();
                // The Where filter is evaluated during the loop, so it sees ids added in earlier
                // passes. Holders with templates 3, 5, 3 yield [3, 5].
                foreach (var holder in _projectTemplateHolders.Where(holder => !templateIds.Contains(holder.ProjectTemplateId)))
                {
                    templateIds.Add(holder.ProjectTemplateId);
                }

                return ServerWorkflowManager.GetAllWorkflowsInProjectTemplates(templateIds);
            }
        }

        public IDictionary<int, IList<WorkflowDefinition>> GetAllWorkflowsInProjects(IList<int> _projectIds)
        {
            foreach (var projectId in _projectIds)
            {
                ServerRightsManager.GetUserRightsInProject(projectId);
            }

            using (new ReadOnlySessionScope())
            {
                var templateIds = new List<int>();
                foreach (var projectId in _projectIds)
                {
                    // Each project's template comes from ProjectCache; projects sharing a template
                    // contribute its id only once.
                    var project = ProjectCache.Instance.GetProjectById(projectId);
                    if (!templateIds.Contains(project.ProjectTemplate.Id))
                    {
                        templateIds.Add(project.ProjectTemplate.Id);
                    }
                }

                return ServerWorkflowManager.GetAllWorkflowsInProjectTemplates(templateIds);
            }
        }
    }
}
