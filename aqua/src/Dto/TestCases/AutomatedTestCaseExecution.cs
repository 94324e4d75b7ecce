using System;
using System.Collections.Generic;
using aqua.Dto.Label;

namespace aqua.Dto.TestCases
{
    /// <summary>
    /// How to run a test case automatically: agent, tested version, value set, labels and custom
    /// field values of the execution.
    /// </summary>
    [Serializable]
    public class AutomatedTestCaseExecution
    {
        public virtual string AgentName { get; set; }

        public virtual string TestedVersion { get; set; }

        /// <summary>
        /// Guid of the value set of the test case's test data to run with.
        /// </summary>
        public virtual string ValueSetKey { get; set; }

        public virtual List<LabelAttached> Labels { get; set; }

        /// <summary>
        /// Values of the custom fields of the execution, by field name.
        /// </summary>
        public virtual IDictionary<string, string> CustomFields { get; set; }
    }
}
