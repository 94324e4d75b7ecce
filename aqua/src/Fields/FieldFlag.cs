/*
 * Describes a yes/no field to grids and the filter editor: Generic clauses, bool values and a
 * Boolean unbound column.
 */
using System;
using DevExpress.Data;
using DevExpress.Data.Filtering.Helpers;

namespace aqua.Fields
{
    /// <summary>
    /// A yes/no field.
    /// </summary>
    public class FieldFlag : AbstractField
    {
        public FieldFlag(string _propertyName, FilterableType _filterableType, string _searchPropertyName, SearchTabSource _searchTabSource,
                  BaseObjectFieldMapping _baseObjectFieldMapping, ReportItemFieldMapping _reportItemFieldMapping, DoObjectFieldMapping _doObjectFieldMapping,
                  HandleMode _handleMode, ITitleMode _titleMode)
            : base(_propertyName, _filterableType, _searchPropertyName, _searchTabSource, _baseObjectFieldMapping, _reportItemFieldMapping, _doObjectFieldMapping, _handleMode, _titleMode)
        {
        }


        /// <summary>
        /// Generic clauses, the same class the number, id and time span fields use; flags get no
        /// clause class of their own.
        /// </summary>
        public override FilterColumnClauseClass ClauseClass
        {
            get { return FilterColumnClauseClass.Generic; }
        }

        public override Type FieldType
        {
            get { return typeof(bool); }
        }

        /// <summary>
        /// Boolean, matching the bool FieldType, so an unbound column holds the flag as true or
        /// false.
        /// </summary>
        public override UnboundColumnType UnboundColumnType
        {
            get { return DevExpress.Data.UnboundColumnType.Boolean; }
        }
    }
}
