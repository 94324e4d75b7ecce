/*
 * Describes a single-user field to grids and the filter editor: it holds an int, filtered with
 * Lookup clauses in an Integer unbound column.
 */
using System;
using DevExpress.Data;
using DevExpress.Data.Filtering.Helpers;

namespace aqua.Fields
{
    /// <summary>
    /// A field that references one user (by id).
    /// </summary>
    public class FieldUser : AbstractField
    {
        public FieldUser(string _propertyName, FilterableType _filterableType, string _searchPropertyName, SearchTabSource _searchTabSource,
                  BaseObjectFieldMapping _baseObjectFieldMapping, ReportItemFieldMapping _reportItemFieldMapping, DoObjectFieldMapping _doObjectFieldMapping,
                  HandleMode _handleMode, ITitleMode _titleMode)
            : base(_propertyName, _filterableType, _searchPropertyName, _searchTabSource, _baseObjectFieldMapping, _reportItemFieldMapping, _doObjectFieldMapping, _handleMode, _titleMode)
        {
        }


        /// <summary>
        /// Lookup clauses, like FieldUserMultiChoice; the two differ in value type, an int here and
        /// a joined string there.
        /// </summary>
        public override FilterColumnClauseClass ClauseClass
        {
            get { return FilterColumnClauseClass.Lookup; }
        }

        public override Type FieldType
        {
            get { return typeof(int); }
        }

        /// <summary>
        /// Integer, matching the int FieldType.
        /// </summary>
        public override UnboundColumnType UnboundColumnType
        {
            get { return DevExpress.Data.UnboundColumnType.Integer; }
        }
    }
}
