using System;
using DevExpress.Data;
using DevExpress.Data.Filtering.Helpers;

namespace aqua.Fields
{
    /// <summary>
    /// A field that takes one value of a field value set (status, priority, custom drop-downs).
    /// </summary>
    public class FieldDictionary : AbstractField, aqua.SubTemplates.IFieldValueSetProvider
    {
        public FieldDictionary(string _propertyName, FilterableType _filterableType, string _searchPropertyName, SearchTabSource _searchTabSource,
                  BaseObjectFieldMapping _baseObjectFieldMapping, ReportItemFieldMapping _reportItemFieldMapping, DoObjectFieldMapping _doObjectFieldMapping,
                  HandleMode _handleMode, ITitleMode _titleMode, string _fieldSetUniqueId)
            : base(_propertyName, _filterableType, _searchPropertyName, _searchTabSource, _baseObjectFieldMapping, _reportItemFieldMapping, _doObjectFieldMapping, _handleMode, _titleMode)
        {
            FieldSetUniqueId = _fieldSetUniqueId;
        }

        /// <summary>
        /// Unique id of the project template's field value set whose values the field takes.
        /// </summary>
        public string FieldSetUniqueId { get; private set; }

        /// <summary>
        /// The query-only property of the base object that references the selected field value entity (the id
        /// property's name + "Value", e.g. "StatusValue"); queries join it to sort by the values' positions.
        /// </summary>
        public string QueryOnlyFieldValueProperty
        {
            get { return BaseObjectFieldMapping == null ? null : BaseObjectFieldMapping.Name + "Value"; }
        }

        public override FilterColumnClauseClass ClauseClass
        {
            get { return FilterColumnClauseClass.Lookup; }
        }

        public override Type FieldType
        {
            get { return typeof(int); }
        }

        public override UnboundColumnType UnboundColumnType
        {
            get { return DevExpress.Data.UnboundColumnType.Integer; }
        }
    }
}
