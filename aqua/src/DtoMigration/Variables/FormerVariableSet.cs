using System;
using System.Collections.Generic;
using System.Linq;

namespace aqua.DtoMigration.Variables
{
    /// <summary>
    /// The variables and value sets of a test case in the former variable model.
    /// </summary>
    [Serializable]
    public class FormerVariableSet
    {
        public virtual int Id { get; set; }

        public virtual IList<FormerVariable> Variables { get; set; } = new List<FormerVariable>();

        public virtual IList<FormerValueSet> ValueSets { get; set; } = new List<FormerValueSet>();

        /// <summary>
        /// Checks the set before it is migrated and repairs what can be repaired: values without
        /// variable are dropped, value sets without guid get one. NoVariableSets if there are no
        /// variables or value sets; Broken if two variables share a name or a value belongs to a
        /// variable that is not in the set; else Valid.
        /// </summary>
        public virtual VariableSetValidationResult ConsistencyCheckAndFix()
        {
            if (Variables == null || ValueSets == null || Variables.Count == 0 || ValueSets.Count == 0)
            {
                return VariableSetValidationResult.NoVariableSets;
            }
            if (Variables.Any(v => v == null || v.Name == null) || Variables.GroupBy(v => v.Name).Any(g => g.Count() > 1))
            {
                return VariableSetValidationResult.Broken;
            }
            HashSet<string> names = new HashSet<string>(Variables.Select(v => v.Name));
            foreach (FormerValueSet valueSet in ValueSets)
            {
                if (valueSet.Values == null)
                {
                    valueSet.Values = new List<FormerValue>();
                }
                foreach (FormerValue orphan in valueSet.Values.Where(v => v == null || v.Variable == null).ToList())
                {
                    valueSet.Values.Remove(orphan);
                }
                if (valueSet.Values.Any(v => !names.Contains(v.Variable.Name)))
                {
                    return VariableSetValidationResult.Broken;
                }
                if (string.IsNullOrEmpty(valueSet.Guid))
                {
                    valueSet.Guid = System.Guid.NewGuid().ToString();
                }
            }
            return VariableSetValidationResult.Valid;
        }
    }
}
