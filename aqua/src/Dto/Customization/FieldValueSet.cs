using System;
using System.Collections.Generic;
using System.Linq;

namespace aqua.Dto.Customization
{
    /// <summary>
    /// The values a drop-down field can take (e.g. the statuses of test cases).
    /// </summary>
    [Serializable]
    public class FieldValueSet
    {
        public virtual int Id { get; set; }

        /// <summary>
        /// Identifies the set independent of its id, also across copies of a template.
        /// </summary>
        public virtual string UniqueId { get; set; }

        public virtual string Name { get; set; }

        /// <summary>
        /// The item property whose values the set holds.
        /// </summary>
        public virtual string PropertyName { get; set; }

        public virtual List<FieldValue> FieldValues { get; set; } = new List<FieldValue>();

        /// <summary>
        /// The value (not deleted) with exactly this name; null if there is none.
        /// </summary>
        public virtual FieldValue GetValueByName(string _name)
        {
            return FieldValues.FirstOrDefault(v => !v.Deleted && v.Name == _name);
        }

        /// <summary>
        /// All values with this name, deleted ones too.
        /// </summary>
        public virtual FieldValue[] GetValuesByName(string _name)
        {
            return FieldValues.Where(v => v.Name == _name).ToArray();
        }

        /// <summary>
        /// The value with the id, also if it is deleted; null if the set has none.
        /// </summary>
        public virtual FieldValue GetValueByIdIncludeDeleted(int _id)
        {
            return FieldValues.FirstOrDefault(v => v.Id == _id);
        }

        /// <summary>
        /// Compares the positions of two values of the set: negative if the first comes before the
        /// second, 0 if equal, positive if after. A value that is not in the set counts as
        /// coming before all others.
        /// </summary>
        public virtual int CompareValuePosition(int _firstValueId, int _secondValueId)
        {
            FieldValue first = GetValueByIdIncludeDeleted(_firstValueId);
            FieldValue second = GetValueByIdIncludeDeleted(_secondValueId);
            int firstPosition = first != null ? first.Position : int.MinValue;
            int secondPosition = second != null ? second.Position : int.MinValue;
            return firstPosition.CompareTo(secondPosition);
        }

        /// <summary>
        /// An unsaved copy with copies of the values; the unique id stays.
        /// </summary>
        public virtual FieldValueSet Clone()
        {
            return new FieldValueSet
            {
                UniqueId = UniqueId,
                Name = Name,
                PropertyName = PropertyName,
                FieldValues = FieldValues.Select(v => v.Clone()).ToList(),
            };
        }
    }
}
