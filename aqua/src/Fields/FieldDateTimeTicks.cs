/*
 * Defines a field whose values are treated as DateTime. It passes every mapping, filter and title
 * setting unchanged to AbstractField and overrides three properties, so the reported type and
 * DevExpress unbound columns both see a date.
 */
using System;
using System.Linq;

using DevExpress.Data;
using DevExpress.Data.Filtering;

using System.Xml.Serialization;
using DevExpress.Data.Filtering.Helpers;
using aqua.Dto;


namespace aqua.Fields
{
    public class FieldDateTimeTicks : AbstractField
    {

        #region Constructor

        public FieldDateTimeTicks(string _propertyName, FilterableType _filterableType, string _searchPropertyName, SearchTabSource _searchTabSource,
                                  BaseObjectFieldMapping _baseObjectFieldMapping, ReportItemFieldMapping _reportItemFieldMapping, DoObjectFieldMapping _doObjectFieldMapping,
                                  HandleMode _handleMode, ITitleMode _titleMode)
            : base(_propertyName, _filterableType, _searchPropertyName, _searchTabSource, _baseObjectFieldMapping, _reportItemFieldMapping, _doObjectFieldMapping, _handleMode, _titleMode)
        {
        }


        #endregion

        /**************************************************/

        public override FilterColumnClauseClass ClauseClass
        {
            // Filter clauses come from the lookup class even though FieldType is DateTime.
            get { return FilterColumnClauseClass.Lookup; }
        }

        public override Type FieldType
        {
            get { return typeof(DateTime); }
        }

        public override UnboundColumnType UnboundColumnType
        {
            // Matches FieldType, so computed grid columns hold DateTime values.
            get { return UnboundColumnType.DateTime; }
        }

        
    }
}
