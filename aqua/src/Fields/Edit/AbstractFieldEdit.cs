using aqua.Dto;
using aqua.Workflow;

namespace aqua.Fields.Edit
{
    /// <summary>
    /// A change of one field of one item, checked against what the workflow allows for the item.
    /// </summary>
    public abstract class AbstractFieldEdit
    {
        protected AbstractFieldEdit(aquaBaseObject _item, AbstractField _field, string _propertyName, WorkflowBaseObjectModificationSupport _workflowSupport)
        {
            Item = _item;
            Field = _field;
            PropertyName = _propertyName;
            WorkflowSupport = _workflowSupport;
        }

        public aquaBaseObject Item { get; private set; }

        /// <summary>
        /// The field; null if the item type has no field of the property name.
        /// </summary>
        public AbstractField Field { get; private set; }

        public string PropertyName { get; private set; }

        public WorkflowBaseObjectModificationSupport WorkflowSupport { get; private set; }

        /// <summary>
        /// The edit for the field of the property name (<see cref="ReferenceField.PropertyName"/>): multi-choice users
        /// and field values get their own edits, which check each id.
        /// </summary>
        public static AbstractFieldEdit CreateByPropertyName(aquaBaseObject _item, string _propertyName, WorkflowBaseObjectModificationSupport _workflowSupport, AbstractFieldEditContext _context)
        {
            AbstractField field = _context.GetReferenceFieldSet(_workflowSupport.ProjectTemplate).GetFieldByPropertyName(_propertyName, _item.ObjectType);
            if (field is FieldUserMultiChoice)
            {
                return new FieldUserMultiChoiceEdit(_item, field, _propertyName, _workflowSupport);
            }
            if (field is FieldDictionaryMultiChoice)
            {
                return new FieldDictionaryMultiChoiceEdit(_item, field, _propertyName, _workflowSupport);
            }
            return new SingleValueFieldEdit(_item, field, _propertyName, _workflowSupport);
        }

        /// <summary>
        /// True if the workflow lets the field take the value.
        /// </summary>
        public abstract bool IsValueAllowed(object _value);

        /// <summary>
        /// A field that holds one value.
        /// </summary>
        private sealed class SingleValueFieldEdit : AbstractFieldEdit
        {
            public SingleValueFieldEdit(aquaBaseObject _item, AbstractField _field, string _propertyName, WorkflowBaseObjectModificationSupport _workflowSupport)
                : base(_item, _field, _propertyName, _workflowSupport)
            {
            }

            public override bool IsValueAllowed(object _value)
            {
                return WorkflowSupport.IsValueAllowed(PropertyName, _value);
            }
        }
    }
}
