using System;
using DevExpress.Data;
using DevExpress.Data.Filtering.Helpers;

namespace aqua.Fields
{
    /// <summary>
    /// Base of the typed fields: adds what a grid/filter editor needs to show the field's values.
    /// </summary>
    public abstract class AbstractField : ReferenceField
    {
        protected AbstractField(string _propertyName, FilterableType _filterableType, string _searchPropertyName, SearchTabSource _searchTabSource,
                                BaseObjectFieldMapping _baseObjectFieldMapping, ReportItemFieldMapping _reportItemFieldMapping, DoObjectFieldMapping _doObjectFieldMapping,
                                HandleMode _handleMode, ITitleMode _titleMode)
            : base(_propertyName, _filterableType, _searchPropertyName, _searchTabSource, _baseObjectFieldMapping, _reportItemFieldMapping, _doObjectFieldMapping, _handleMode, _titleMode)
        {
        }

        /// <summary>
        /// Which filter clauses the filter editor offers.
        /// </summary>
        public abstract FilterColumnClauseClass ClauseClass { get; }

        /// <summary>
        /// Type of the field's value.
        /// </summary>
        public abstract Type FieldType { get; }

        public abstract UnboundColumnType UnboundColumnType { get; }
    }
}
