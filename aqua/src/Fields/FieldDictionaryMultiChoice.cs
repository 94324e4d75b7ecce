using System;
using DevExpress.Data;
using DevExpress.Data.Filtering.Helpers;

namespace aqua.Fields
{
    /// <summary>
    /// A field that takes several values of a field value set (ids stored joined).
    /// </summary>
    public class FieldDictionaryMultiChoice : AbstractField, aqua.SubTemplates.IFieldValueSetProvider
    {
        public FieldDictionaryMultiChoice(string _propertyName, FilterableType _filterableType, string _searchPropertyName, SearchTabSource _searchTabSource,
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

        public override bool IsMultiChoice
        {
            get { return true; }
        }

        public override FilterColumnClauseClass ClauseClass
        {
            get { return FilterColumnClauseClass.Lookup; }
        }

        public override Type FieldType
        {
            get { return typeof(string); }
        }

        public override UnboundColumnType UnboundColumnType
        {
            get { return DevExpress.Data.UnboundColumnType.String; }
        }
    }
}
