/*
 * Holds the test job execution settings of a template: a name and an item-version field value set.
 * Clone copies the name and a clone of the set, which stays null when the source has none. It
 * leaves Id at its default of 0.
 */
using System;

namespace aqua.Dto.Customization
{
    /// <summary>
    /// The customization of test job executions in a project template.
    /// </summary>
    [Serializable]
    public class TestJobExecutionTemplate
    {
        public virtual int Id { get; set; }

        public virtual string Name { get; set; }

        public virtual FieldValueSet ItemVersionFieldValueSet { get; set; }

        public virtual TestJobExecutionTemplate Clone()
        {
            return new TestJobExecutionTemplate
            {
                Name = Name,
                ItemVersionFieldValueSet = ItemVersionFieldValueSet != null ? ItemVersionFieldValueSet.Clone() : null,
            };
        }
    }
}
