using System;
using DevExpress.Data;
using DevExpress.Data.Filtering.Helpers;

namespace aqua.Fields.Filter
{
    /// <summary>
    /// A field whose values are the members of an enum (a fixed dictionary, e.g. an execution status); values are
    /// shown by their display names (see aqua.Utils.TypeStringHelper).
    /// </summary>
    public class FieldStaticDictionary : AbstractField
    {
        public FieldStaticDictionary(string _propertyName, FilterableType _filterableType, string _searchPropertyName, SearchTabSource _searchTabSource,
                  BaseObjectFieldMapping _baseObjectFieldMapping, ReportItemFieldMapping _reportItemFieldMapping, DoObjectFieldMapping _doObjectFieldMapping,
                  HandleMode _handleMode, ITitleMode _titleMode, Type _enumType)
            : base(_propertyName, _filterableType, _searchPropertyName, _searchTabSource, _baseObjectFieldMapping, _reportItemFieldMapping, _doObjectFieldMapping, _handleMode, _titleMode)
        {
            EnumType = _enumType;
        }

        /// <summary>
        /// The enum whose members are the field's values.
        /// </summary>
        public Type EnumType { get; private set; }

        public override FilterColumnClauseClass ClauseClass
        {
            get { return FilterColumnClauseClass.Lookup; }
        }

        public override Type FieldType
        {
            get { return EnumType; }
        }

        public override UnboundColumnType UnboundColumnType
        {
            get { return DevExpress.Data.UnboundColumnType.Integer; }
        }
    }
}
