using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using aqua.DataAccess.Filtering.HQLGenerators;
using aqua.DataFetch;
using aqua.Fields;
using aqua.Glossary;
using aqua.Utils.Touples;
using NHibernate;

namespace aqua.DataAccess.DataFetch
{
    public partial class BaseObjectDataFetchManager
    {
        /// <summary>
        /// Binds one named parameter: collections (except strings) as a parameter list, a null
        /// value as a null of type string, anything else by its type.
        /// </summary>
        public static void SetParameterValue(IQuery _query, Pair<string, object> _parameter)
        {
            object value = _parameter.FieldL;
            if (value == null)
            {
                _query.SetParameter(_parameter.FieldK, null, NHibernateUtil.String);
            }
            else if (value is IEnumerable && !(value is string) && !(value is byte[]))
            {
                _query.SetParameterList(_parameter.FieldK, ((IEnumerable)value).Cast<object>().ToList());
            }
            else
            {
                _query.SetParameter(_parameter.FieldK, value);
            }
        }

        /// <summary>
        /// The order by clause of the sort entries, e.g. "aquaObject.Name ASC, aquaObject.Id ASC".
        /// A field that has an outer join (dictionary, user, sprint) is sorted by the joined
        /// object (dictionary position, user name, sprint name); a time span by its length in
        /// seconds; dates by date and time. Sort entries whose title names no field of any project
        /// are left out, except the id entry.
        /// </summary>
        private string GenerateOrderByClause(IDictionary<string, OuterJoinInfo> _outerJoinMap)
        {
            var parts = new List<string>();
            var used = new HashSet<string>();
            foreach (DataFetchSortInfo sort in _Sort)
            {
                string expression = GetSortExpression(sort, _outerJoinMap);
                if (expression == null || !used.Add(expression))
                {
                    continue;
                }
                parts.Add(expression + (sort.Ascending ? " ASC" : " DESC"));
            }
            return string.Join(", ", parts);
        }

        private string GetSortExpression(DataFetchSortInfo _sort, IDictionary<string, OuterJoinInfo> _outerJoinMap)
        {
            AbstractField field = null;
            foreach (IDataFetchProjectInfo project in _Projects)
            {
                field = _RFSByProjectId[project.ProjectId].GetFieldForTitle(_ObjectType, _sort.PropertyTitle);
                if (field != null && field.BaseObjectFieldMapping != null)
                {
                    break;
                }
            }
            if (field == null || field.BaseObjectFieldMapping == null)
            {
                return _sort.PropertyTitle == GlobalValues.IdFieldName ? "aquaObject.Id" : null;
            }
            string propertyName = field.BaseObjectFieldMapping.Name;
            OuterJoinInfo join;
            if (_outerJoinMap != null && _outerJoinMap.TryGetValue(propertyName, out join))
            {
                switch (join.OuterObjectName)
                {
                    case "FieldValue":
                        return join.GeneratedName + ".Position";
                    case "User":
                        return join.GeneratedName + ".FullName";
                    case "Sprint":
                        return join.GeneratedName + ".Name";
                }
            }
            var timeSpanMapping = field.BaseObjectFieldMapping as BaseObjectTimeSpanWithUnitFieldMapping;
            if (timeSpanMapping != null)
            {
                return TimeSpanWithUnitOperatorHQLGenerator.GetHQLStringForNormalization("aquaObject." + timeSpanMapping.TimeSpanName, "aquaObject." + timeSpanMapping.UnitName);
            }
            return "aquaObject." + propertyName;
        }
    }
}
