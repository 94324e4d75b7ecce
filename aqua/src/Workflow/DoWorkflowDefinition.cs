using System.Linq;
using aqua.Dto;
using aqua.Dto.Customization;
using aqua.Dto.Workflow;
using aqua.Fields;

namespace aqua.Workflow
{
    /// <summary>
    /// A workflow definition with its config read from the stored definition text.
    /// </summary>
    public class DoWorkflowDefinition
    {
        public DoWorkflowDefinition(WorkflowDefinition _workflowDefinition)
            : this(_workflowDefinition, WorkflowConfig.Parse(_workflowDefinition != null ? _workflowDefinition.Definition : null))
        {
        }

        private DoWorkflowDefinition(WorkflowDefinition _workflowDefinition, WorkflowConfig _workflowConfig)
        {
            WorkflowDefinition = _workflowDefinition;
            WorkflowConfig = _workflowConfig;
        }

        public WorkflowDefinition WorkflowDefinition { get; private set; }

        public WorkflowConfig WorkflowConfig { get; private set; }

        /// <summary>
        /// A copy whose config holds only the rules that apply to items of the type: rules of fields that the
        /// item type has in the project template.
        /// </summary>
        public DoWorkflowDefinition GetCopyWithDefaultRulesBaseObject(ReferenceFieldSet _fieldSet, ObjectType _objectType, BaseObjectTemplate _baseObjectTemplate)
        {
            var config = new WorkflowConfig
            {
                FieldRules = WorkflowConfig.FieldRules
                    .Where(rule => rule.PropertyName != null && _fieldSet.GetFieldByPropertyName(rule.PropertyName, _objectType) != null)
                    .ToList()
            };
            return new DoWorkflowDefinition(WorkflowDefinition, config);
        }
    }
}
