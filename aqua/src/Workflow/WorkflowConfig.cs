using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace aqua.Workflow
{
    /// <summary>
    /// The rules of a workflow that the server checks when fields are changed: for a field (by property name) and the
    /// statuses a rule applies to, the values the field may take.
    /// A <see cref="aqua.Dto.Workflow.WorkflowDefinition"/> stores its config in Definition as the XML of this class
    /// (<see cref="XmlSerializer"/>). The format is not defined anywhere else in the code; this is the plainest form that
    /// holds what the server reads. An empty definition is a workflow without rules.
    /// </summary>
    [Serializable]
    public class WorkflowConfig
    {
        private static readonly XmlSerializer _Serializer = new XmlSerializer(typeof(WorkflowConfig));

        public List<WorkflowFieldRule> FieldRules { get; set; } = new List<WorkflowFieldRule>();

        /// <summary>
        /// The config stored in a workflow definition's text (empty config for null or blank text).
        /// </summary>
        public static WorkflowConfig Parse(string _definition)
        {
            if (string.IsNullOrWhiteSpace(_definition))
            {
                return new WorkflowConfig();
            }
            using (var reader = new StringReader(_definition))
            {
                return (WorkflowConfig)_Serializer.Deserialize(reader) ?? new WorkflowConfig();
            }
        }

        /// <summary>
        /// The rules for the field in an item of the status.
        /// </summary>
        public IEnumerable<WorkflowFieldRule> GetRules(string _propertyName, int _status)
        {
            return (FieldRules ?? new List<WorkflowFieldRule>()).Where(rule => rule.PropertyName == _propertyName && rule.AppliesToStatus(_status));
        }

        /// <summary>
        /// True if every rule for the field in an item of the status allows the value (in its invariant text form).
        /// </summary>
        public bool IsValueAllowed(string _propertyName, int _status, string _value)
        {
            return GetRules(_propertyName, _status).All(rule => rule.AllowedValues == null || rule.AllowedValues.Contains(_value));
        }
    }

    /// <summary>
    /// The values a field may take in items of some statuses.
    /// </summary>
    [Serializable]
    public class WorkflowFieldRule
    {
        /// <summary>
        /// The field's property name (<see cref="aqua.Fields.ReferenceField.PropertyName"/>).
        /// </summary>
        public string PropertyName { get; set; }

        /// <summary>
        /// The statuses (status field value ids) the rule applies to; empty for every status.
        /// </summary>
        public List<int> Statuses { get; set; } = new List<int>();

        /// <summary>
        /// The allowed values in their invariant text form (ids for users and field values); null allows any value.
        /// </summary>
        public List<string> AllowedValues { get; set; }

        public bool AppliesToStatus(int _status)
        {
            return Statuses == null || Statuses.Count == 0 || Statuses.Contains(_status);
        }
    }
}
