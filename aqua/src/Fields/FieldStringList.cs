/*
 * Describes a joined list of texts to grids and the filter editor: it is multi-choice, but its
 * value stays one string with String clauses and a String unbound column.
 */
using System;
using DevExpress.Data;
using DevExpress.Data.Filtering.Helpers;

namespace aqua.Fields
{
    /// <summary>
    /// A list of texts (e.g. labels), stored joined.
    /// </summary>
    public class FieldStringList : AbstractField
    {
        public FieldStringList(string _propertyName, FilterableType _filterableType, string _searchPropertyName, SearchTabSource _searchTabSource,
                  BaseObjectFieldMapping _baseObjectFieldMapping, ReportItemFieldMapping _reportItemFieldMapping, DoObjectFieldMapping _doObjectFieldMapping,
                  HandleMode _handleMode, ITitleMode _titleMode)
            : base(_propertyName, _filterableType, _searchPropertyName, _searchTabSource, _baseObjectFieldMapping, _reportItemFieldMapping, _doObjectFieldMapping, _handleMode, _titleMode)
        {
        }

        /// <summary>
        /// Multi-choice, yet AbstractFieldEdit.CreateByPropertyName gives special edits only to
        /// FieldUserMultiChoice and FieldDictionaryMultiChoice, so a change of this field is
        /// checked as one whole value by SingleValueFieldEdit.
        /// </summary>
        public override bool IsMultiChoice
        {
            get { return true; }
        }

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
