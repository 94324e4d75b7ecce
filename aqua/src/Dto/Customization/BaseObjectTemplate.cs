using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Dto.ConfigCache;
using aqua.Fields;
using aqua.SubTemplates;

namespace aqua.Dto.Customization
{
    /// <summary>
    /// The customization of one item type in a project template: value sets, custom fields,
    /// field titles and the layouts of the item forms.
    /// </summary>
    [Serializable]
    public class BaseObjectTemplate
    {
        public virtual int Id { get; set; }

        public virtual ObjectType ObjectType { get; set; }

        public virtual FieldValueSet StatusFieldValueSet { get; set; }

        public virtual FieldValueSet ItemVersionFieldValueSet { get; set; }

        /// <summary>
        /// All value sets of the item type, the status set included.
        /// </summary>
        public virtual List<FieldValueSet> FieldValueSets { get; set; } = new List<FieldValueSet>();

        private List<CustomField> _CustomFields = new List<CustomField>();

        /// <summary>
        /// The custom fields of the item type; empty, not null, for a template stored without any.
        /// </summary>
        public virtual List<CustomField> CustomFields { get { return _CustomFields; } set { _CustomFields = value ?? new List<CustomField>(); } }

        /// <summary>
        /// Titles of the fields by item property name, where they differ from the default.
        /// </summary>
        public virtual IDictionary<string, string> FieldTitles { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Layout of the desktop item form.
        /// </summary>
        public virtual LongStringDataInfo LayoutXmlData { get; set; }

        /// <summary>
        /// Layout of the web item form.
        /// </summary>
        public virtual string LayoutWebJSON { get; set; }

        private IEnumerable<FieldValueSet> AllFieldValueSets()
        {
            IEnumerable<FieldValueSet> sets = (FieldValueSets ?? new List<FieldValueSet>()).AsEnumerable();
            if (StatusFieldValueSet != null)
            {
                sets = sets.Concat(new[] { StatusFieldValueSet });
            }
            if (ItemVersionFieldValueSet != null)
            {
                sets = sets.Concat(new[] { ItemVersionFieldValueSet });
            }
            return sets.Distinct();
        }

        public virtual IEnumerable<FieldValueSet> GetFieldValueSets()
        {
            return AllFieldValueSets().ToList();
        }

        public virtual FieldValueSet GetFieldValueSetByFVSUniqueId(string _uniqueId)
        {
            return AllFieldValueSets().FirstOrDefault(s => s.UniqueId == _uniqueId);
        }

        /// <summary>
        /// The value set of an item property: of a custom field through its FieldSetUniqueId,
        /// else the set bound to the property; null if the property has none.
        /// </summary>
        public virtual FieldValueSet GetFieldValueSetByPropertyName(string _propertyName)
        {
            CustomField customField = (CustomFields ?? new List<CustomField>()).FirstOrDefault(cf => cf.CustomProperty == _propertyName);
            if (customField != null && customField.FieldSetUniqueId != null)
            {
                return GetFieldValueSetByFVSUniqueId(customField.FieldSetUniqueId);
            }
            if (_propertyName == "Status" && StatusFieldValueSet != null)
            {
                return StatusFieldValueSet;
            }
            if (_propertyName == "ItemVersion" && ItemVersionFieldValueSet != null)
            {
                return ItemVersionFieldValueSet;
            }
            return AllFieldValueSets().FirstOrDefault(s => s.PropertyName == _propertyName);
        }

        public virtual CustomField GetCustomFieldByName(string _name)
        {
            return (CustomFields ?? new List<CustomField>()).FirstOrDefault(cf => cf.Name == _name);
        }

        /// <summary>
        /// The title of a field: the custom field's name for a custom property, else the title set
        /// for the property; null if there is none.
        /// </summary>
        public virtual string FieldPropertyNameToTitle(string _propertyName)
        {
            CustomField customField = (CustomFields ?? new List<CustomField>()).FirstOrDefault(cf => cf.CustomProperty == _propertyName);
            if (customField != null)
            {
                return customField.Name;
            }
            string title;
            return FieldTitles != null && _propertyName != null && FieldTitles.TryGetValue(_propertyName, out title) ? title : null;
        }

        /// <summary>
        /// The title of a field as <see cref="FieldTitle"/>: the one set for it, else its default
        /// title as the reference field set gives it; null for a custom property without its
        /// custom field.
        /// </summary>
        public virtual FieldTitle GetFieldTitleByPropertyName(string _propertyName)
        {
            string title = FieldPropertyNameToTitle(_propertyName)
                ?? (_propertyName.StartsWith(ReferenceFieldSet.CUSTOM_PROPERTY_PREFIX, StringComparison.Ordinal) ? null : FixedTitleMode.SplitWords(_propertyName));
            return title == null ? null : new FieldTitle { PropertyName = _propertyName, Title = title };
        }

        /// <summary>
        /// An unsaved copy with copies of the value sets and custom fields; the layout is loaded
        /// with <paramref name="_resolver"/> so the copy carries its own text.
        /// </summary>
        public virtual BaseObjectTemplate Clone(LongStringDataInfo.LongStringDataResolver _resolver)
        {
            Dictionary<FieldValueSet, FieldValueSet> copies = AllFieldValueSets().ToDictionary(s => s, s => s.Clone());
            BaseObjectTemplate copy = new BaseObjectTemplate
            {
                ObjectType = ObjectType,
                StatusFieldValueSet = StatusFieldValueSet != null ? copies[StatusFieldValueSet] : null,
                ItemVersionFieldValueSet = ItemVersionFieldValueSet != null ? copies[ItemVersionFieldValueSet] : null,
                FieldValueSets = (FieldValueSets ?? new List<FieldValueSet>()).Select(s => copies[s]).ToList(),
                CustomFields = (CustomFields ?? new List<CustomField>()).Select(cf => cf.Clone()).ToList(),
                FieldTitles = FieldTitles != null ? new Dictionary<string, string>(FieldTitles) : new Dictionary<string, string>(),
                LayoutWebJSON = LayoutWebJSON,
            };
            if (LayoutXmlData != null)
            {
                LongStringData source = LayoutXmlData as LongStringData ?? (_resolver != null ? _resolver(LayoutXmlData) : null);
                copy.LayoutXmlData = source != null ? new LongStringData { Data = source.Data } : null;
            }
            return copy;
        }
    }
}
