using aqua.Dto;
using aqua.Dto.Customization;
using aqua.Fields;

namespace aqua.Workflow.Engine
{
    /// <summary>
    /// The fields of an item type in a project template, for the workflow checks.
    /// </summary>
    public class WorkflowBaseObjectFieldSetInfo : IWorkflowFieldSetInfo
    {
        private readonly ObjectType _objectType;
        private readonly ReferenceFieldSet _fieldSet;

        public WorkflowBaseObjectFieldSetInfo(ObjectType _objectType, ProjectTemplate _template)
        {
            this._objectType = _objectType;
            _fieldSet = new ReferenceFieldSet(_template);
        }

        public AbstractField GetField(string _propertyName)
        {
            return _fieldSet.GetFieldByPropertyName(_propertyName, _objectType);
        }
    }
}
