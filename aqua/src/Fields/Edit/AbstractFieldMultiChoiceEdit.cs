using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using aqua.Dto;
using aqua.Utils;
using aqua.Workflow;

namespace aqua.Fields.Edit
{
    /// <summary>
    /// A change of a multi-choice field (ids stored joined): each id must be allowed by the workflow.
    /// </summary>
    public abstract class AbstractFieldMultiChoiceEdit : AbstractFieldEdit
    {
        protected AbstractFieldMultiChoiceEdit(aquaBaseObject _item, AbstractField _field, string _propertyName, WorkflowBaseObjectModificationSupport _workflowSupport)
            : base(_item, _field, _propertyName, _workflowSupport)
        {
        }

        /// <summary>
        /// The value is the joined ids ("12; 34") or a list of ids.
        /// </summary>
        public override bool IsValueAllowed(object _value)
        {
            IEnumerable<int> ids = _value is IEnumerable<int> list ? list : Convert.ToString(_value, CultureInfo.InvariantCulture).ParseMultiValues();
            return ids.All(id => WorkflowSupport.IsValueAllowed(PropertyName, id));
        }

        /// <summary>
        /// True if the ids to add are allowed (removing is always allowed).
        /// </summary>
        public bool IsDifferentialUpdateAllowed(IList<int> _add, IList<int> _remove)
        {
            return (_add ?? new List<int>()).All(id => WorkflowSupport.IsValueAllowed(PropertyName, id));
        }
    }

    /// <summary>
    /// A change of a field that references several users.
    /// </summary>
    public class FieldUserMultiChoiceEdit : AbstractFieldMultiChoiceEdit
    {
        public FieldUserMultiChoiceEdit(aquaBaseObject _item, AbstractField _field, string _propertyName, WorkflowBaseObjectModificationSupport _workflowSupport)
            : base(_item, _field, _propertyName, _workflowSupport)
        {
        }
    }

    /// <summary>
    /// A change of a field that references several field values.
    /// </summary>
    public class FieldDictionaryMultiChoiceEdit : AbstractFieldMultiChoiceEdit
    {
        public FieldDictionaryMultiChoiceEdit(aquaBaseObject _item, AbstractField _field, string _propertyName, WorkflowBaseObjectModificationSupport _workflowSupport)
            : base(_item, _field, _propertyName, _workflowSupport)
        {
        }
    }
}
