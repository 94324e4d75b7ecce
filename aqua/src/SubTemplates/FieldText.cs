/*
 * Describes a rich text field to the filter and grid code. It passes every setting through the
 * base constructor and only fixes how the field is typed: as a string value that filters treat as
 * a Blob column.
 */
using System;
using aqua.Fields;
using DevExpress.Data;
using DevExpress.Data.Filtering.Helpers;

namespace aqua.SubTemplates
{
    /// <summary>
    /// A rich text field (description, long texts).
    /// </summary>
    public class FieldText : AbstractField
    {
        public FieldText(string _propertyName, FilterableType _filterableType, string _searchPropertyName, SearchTabSource _searchTabSource,
                  BaseObjectFieldMapping _baseObjectFieldMapping, ReportItemFieldMapping _reportItemFieldMapping, DoObjectFieldMapping _doObjectFieldMapping,
                  HandleMode _handleMode, ITitleMode _titleMode)
            : base(_propertyName, _filterableType, _searchPropertyName, _searchTabSource, _baseObjectFieldMapping, _reportItemFieldMapping, _doObjectFieldMapping, _handleMode, _titleMode)
        {
        }

        /// <summary>
        /// Filters build their clauses for this field as for a Blob column.
        /// </summary>
        public override FilterColumnClauseClass ClauseClass
        {
            get { return FilterColumnClauseClass.Blob; }
        }

        public override Type FieldType
        {
            get { return typeof(string); }
        }

        /// <summary>
        /// Unbound grid columns for this field hold strings, which matches FieldType.
        /// </summary>
        public override UnboundColumnType UnboundColumnType
        {
            get { return DevExpress.Data.UnboundColumnType.String; }
        }
    }
}
