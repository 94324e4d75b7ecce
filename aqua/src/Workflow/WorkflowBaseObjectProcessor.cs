using System.Collections.Generic;
using System.Linq;
using aqua.Dto;
using aqua.Dto.Customization;
using aqua.Dto.Interfaces;

namespace aqua.Workflow
{
    /// <summary>
    /// The workflow of items of one type, applied to changes of those items by a user. Without a config (no
    /// active workflow) nothing is restricted.
    /// </summary>
    public class WorkflowBaseObjectProcessor
    {
        public WorkflowBaseObjectProcessor(IEnumerable<aquaThinBaseObject> _items, WorkflowConfig _workflowConfig, ProjectTemplate _projectTemplate, IUserRightsInCustomer _userRights)
        {
            Items = _items != null ? _items.ToList() : new List<aquaThinBaseObject>();
            WorkflowConfig = _workflowConfig;
            ProjectTemplate = _projectTemplate;
            UserRights = _userRights;
        }

        public IList<aquaThinBaseObject> Items { get; private set; }

        /// <summary>
        /// The workflow's rules; null if the item type has no active workflow.
        /// </summary>
        public WorkflowConfig WorkflowConfig { get; private set; }

        public ProjectTemplate ProjectTemplate { get; private set; }

        public IUserRightsInCustomer UserRights { get; private set; }
    }
}
