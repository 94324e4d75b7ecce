using System.Globalization;
using aqua.Dto;
using aqua.Dto.Customization;
using aqua.Dto.Workflow;

namespace aqua.Workflow
{
    /// <summary>
    /// What the workflow allows when a field of one item is changed: the item, the status it has before the
    /// change and the rules of the item type's active workflow (none without one).
    /// </summary>
    public class WorkflowBaseObjectModificationSupport
    {
        private WorkflowBaseObjectModificationSupport(ProjectTemplate _projectTemplate, WorkflowConfig _workflowConfig, aquaBaseObject _item, int _status)
        {
            ProjectTemplate = _projectTemplate;
            WorkflowConfig = _workflowConfig;
            Item = _item;
            Status = _status;
        }

        /// <summary>
        /// The support for changes of the item in the status; _workflowDefinition null or inactive for an item type
        /// without workflow.
        /// </summary>
        public static WorkflowBaseObjectModificationSupport CreateForItem(ProjectTemplate _projectTemplate, WorkflowDefinition _workflowDefinition, aquaBaseObject _item, int _status)
        {
            WorkflowConfig config = _workflowDefinition != null && _workflowDefinition.Active
                ? new DoWorkflowDefinition(_workflowDefinition).WorkflowConfig
                : new WorkflowConfig();
            return new WorkflowBaseObjectModificationSupport(_projectTemplate, config, _item, _status);
        }

        public ProjectTemplate ProjectTemplate { get; private set; }

        public WorkflowConfig WorkflowConfig { get; private set; }

        public aquaBaseObject Item { get; private set; }

        /// <summary>
        /// The item's status before the change.
        /// </summary>
        public int Status { get; private set; }

        /// <summary>
        /// True if the workflow lets the field take the value (null always allowed: clearing is no value to check).
        /// </summary>
        public bool IsValueAllowed(string _propertyName, object _value)
        {
            if (_value == null)
            {
                return true;
            }
            return WorkflowConfig.IsValueAllowed(_propertyName, Status, System.Convert.ToString(_value, CultureInfo.InvariantCulture));
        }
    }
}
