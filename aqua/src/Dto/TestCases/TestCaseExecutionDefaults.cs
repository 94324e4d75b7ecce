using System;
using System.Collections.Generic;

namespace aqua.Dto.TestCases
{
    /// <summary>
    /// What new executions of a test case start with: the value set and the custom field values.
    /// </summary>
    [Serializable]
    public class TestCaseExecutionDefaults
    {
        public virtual int Id { get; set; }

        public virtual int TestCaseId { get; set; }

        /// <summary>
        /// Guid of the value set executions use by default.
        /// </summary>
        public virtual string ValueSet { get; set; }

        /// <summary>
        /// Values of the custom fields by field name; stored as <see cref="CustomFieldsJSON"/>.
        /// </summary>
        public virtual IDictionary<string, string> CustomFields { get; set; }

        /// <summary>
        /// The custom field values as stored (JSON).
        /// </summary>
        public virtual string CustomFieldsJSON { get; set; }
    }
}
