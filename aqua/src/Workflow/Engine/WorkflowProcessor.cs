using System;
using System.Collections;
using aqua.Dto;
using aqua.Dto.Agile;
using aqua.Fields;
using aqua.SubTemplates;

namespace aqua.Workflow.Engine
{
    public static class WorkflowProcessor
    {
        /// <summary>
        /// True if the value counts as "no value" for the field: null, blank text, an empty list, and for
        /// references (users, sprints, field values) also the id 0 and the unknown user.
        /// </summary>
        public static bool CheckFieldIsEmpty(string _propertyName, object _value, IWorkflowFieldSetInfo _fieldSetInfo)
        {
            if (_value == null)
                return true;
            if (_value is string text)
                return string.IsNullOrWhiteSpace(text);
            if (_value is ICollection collection)
                return collection.Count == 0;

            AbstractField field = _fieldSetInfo?.GetField(_propertyName);
            bool isReference = field is FieldUser || field is FieldSprint || field is FieldDictionary || field is IFieldValueSetProvider;
            if (_value is User user)
                return user.Id == 0 || user.Id == User.UnknownUser.Id;
            if (_value is Sprint sprint)
                return Convert.ToInt64((object)sprint.Id ?? 0) == 0;
            if (isReference && (_value is int || _value is long))
                return Convert.ToInt64(_value) == 0;
            return false;
        }
    }
}
