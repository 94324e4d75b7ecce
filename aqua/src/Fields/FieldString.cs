/*
 * Describes a text field to grids and the filter editor: String clauses, string values, a String
 * unbound column and natural sorting switched on.
 */
using System;
using DevExpress.Data;
using DevExpress.Data.Filtering.Helpers;

namespace aqua.Fields
{
    /// <summary>
    /// A single-line or rich text field.
    /// </summary>
    public class FieldString : AbstractField
    {
        /// <summary>
        /// Takes no extra arguments; all nine go unchanged to AbstractField.
        /// </summary>
        public FieldString(string _propertyName, FilterableType _filterableType, string _searchPropertyName, SearchTabSource _searchTabSource,
                  BaseObjectFieldMapping _baseObjectFieldMapping, ReportItemFieldMapping _reportItemFieldMapping, DoObjectFieldMapping _doObjectFieldMapping,
                  HandleMode _handleMode, ITitleMode _titleMode)
            : base(_propertyName, _filterableType, _searchPropertyName, _searchTabSource, _baseObjectFieldMapping, _reportItemFieldMapping, _doObjectFieldMapping, _handleMode, _titleMode)
        {
        }

        /// <summary>
        /// Texts (names) are sorted with numbers inside compared by value.
        /// </summary>
        public override bool NaturalSorting
        {
            // A constant, so every FieldString sorts naturally: "Test 2" comes before "Test 10"
            // rather than after it.
            get { return true; }
        }

        /// <summary>
        /// String clauses, shared only with FieldStringList among these fields.
        /// </summary>
        public override FilterColumnClauseClass ClauseClass
        {
            get { return FilterColumnClauseClass.String; }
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
