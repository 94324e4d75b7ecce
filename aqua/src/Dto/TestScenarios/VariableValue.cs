using System;
using System.Collections.Generic;
using System.Linq;

namespace aqua.Dto.TestScenarios
{
    /// <summary>
    /// The value of a test data variable handed to an automated run, either for all steps or for
    /// one step.
    /// </summary>
    [Serializable]
    public class VariableValue
    {
        public virtual string Name { get; set; }

        public virtual string Value { get; set; }

        /// <summary>
        /// Index of the step the value is meant for; null for a value of all steps.
        /// </summary>
        public virtual int? StepIndex { get; set; }

        /// <summary>
        /// The values a step sees: those given for the step, and those given for all steps whose
        /// name has no value for the step. The order of the list is kept.
        /// </summary>
        public static IList<VariableValue> GetVariableValuesForStep(IList<VariableValue> _variableValues, int _stepIndex)
        {
            if (_variableValues == null)
            {
                return new List<VariableValue>();
            }
            HashSet<string> stepNames = new HashSet<string>(_variableValues.Where(v => v.StepIndex == _stepIndex).Select(v => v.Name));
            return _variableValues
                .Where(v => v.StepIndex == _stepIndex || (v.StepIndex == null && !stepNames.Contains(v.Name)))
                .ToList();
        }
    }
}
