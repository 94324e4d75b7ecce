using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using aqua.Dto;
using aqua.Fields.Update;
using aqua.Utils;

namespace aqua.Fields.Edit
{
    /// <summary>
    /// Changes a multi-choice field (users or field values, stored as joined ids) by adding and removing ids
    /// instead of replacing the whole value; the other ids of the item stay.
    /// </summary>
    [Serializable]
    public class FieldMultiChoiceExtendedDifferentialUpdater : FieldUpdater
    {
        public FieldMultiChoiceExtendedDifferentialUpdater()
        {
        }

        public FieldMultiChoiceExtendedDifferentialUpdater(string _fieldName, IList<int> _add, IList<int> _remove)
            : base(_fieldName, null)
        {
            Add = _add ?? new List<int>();
            Remove = _remove ?? new List<int>();
        }

        public IList<int> Add { get; set; } = new List<int>();

        public IList<int> Remove { get; set; } = new List<int>();

        /// <summary>
        /// The item's ids without the removed ones, followed by the added ones it did not have yet.
        /// </summary>
        public string GetUpdatedValue(string _currentValue)
        {
            List<int> ids = MultiValuesHelper.ParseMultiValues(_currentValue).Where(id => !Remove.Contains(id)).ToList();
            List<int> added = Add.Distinct().Where(id => !ids.Contains(id)).ToList();
            ids.AddRange(added);
            return MultiValuesHelper.FormatMultiValues(ids);
        }

        public override void ApplyUpdate(aquaBaseObject _item, IFieldUpdaterItemResolver _resolver)
        {
            PropertyInfo property = _item.GetType().GetProperty(FieldName, BindingFlags.Public | BindingFlags.Instance);
            if (property == null || !property.CanWrite || property.PropertyType != typeof(string))
                throw new ArgumentException("Field " + FieldName + " is no multi-choice field of " + _item.ObjectType);
            property.SetValue(_item, GetUpdatedValue((string)property.GetValue(_item, null)), null);
        }
    }
}
