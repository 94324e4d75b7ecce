using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Dto;
using aqua.Dto.Customization;

namespace aqua.BusinessLogic.ServerSide.CrossProject
{
    /// <summary>
    /// Matches fields and values by name: a custom field goes to the target custom field of the
    /// same name, a value to the target value of the same name (exact, ordinal).
    /// </summary>
    public class FieldMatchingBaseObjectCrossProjectConverter : AbstractBaseObjectCrossProjectConverter
    {
        public FieldMatchingBaseObjectCrossProjectConverter(ProjectTemplate _sourceProjectTemplate, ProjectTemplate _targetProjectTemplate, IList<User> _users)
            : base(_sourceProjectTemplate, _targetProjectTemplate, _users)
        {
        }

        protected override CustomField FindTargetCustomField(CustomField _sourceField, BaseObjectTemplate _target)
        {
            return _target.GetCustomFieldByName(_sourceField.Name);
        }

        protected override FieldValue FindTargetValue(FieldValue _sourceValue, FieldValueSet _targetSet)
        {
            return (_targetSet.FieldValues ?? new List<FieldValue>())
                .Where(v => !v.Deleted)
                .FirstOrDefault(v => string.Equals(v.Name, _sourceValue.Name, StringComparison.Ordinal));
        }
    }
}
