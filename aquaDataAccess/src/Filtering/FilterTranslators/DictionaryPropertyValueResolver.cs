/*
 * Turns a dictionary value name into the id or ids stored in the project template's field value
 * set, for use as a filter value. Both public overloads pass the field's set id to one shared
 * lookup.
 */
using System.Collections.Generic;
using System.Linq;
using aqua.Dto.Customization;
using aqua.Fields;

namespace aqua.DataAccess.Filtering.FilterTranslators
{
	public class DictionaryPropertyValueResolver
	{
		private ProjectTemplate _Template;

		public DictionaryPropertyValueResolver(ProjectTemplate _template)
		{
			_Template = _template;
		}

		public object GetValue(FieldDictionary _field, string _valueName)
		{
			return GetValueInternal(_field.FieldSetUniqueId, _valueName);
		}

		public object GetValue(FieldDictionaryMultiChoice _field, string _valueName)
		{
			return GetValueInternal(_field.FieldSetUniqueId, _valueName);
		}

		private object GetValueInternal(string _fvsUniqueId, string _valueName) 
		{
			FieldValueSet fvs = _Template.GetFieldValueSetByFVSUniqueId(_fvsUniqueId);
			if (fvs == null)
			{
				// An unknown value set yields 0, the same result as a name that matches nothing.
				return 0;
			}
			List<int> result = new List<int>();
			if (_valueName == "") // special case - filtering for "no value", we need to find those which have null as a value
			{
				result.Add(0);
			}
			FieldValue[] values = fvs.GetValuesByName(_valueName);
			if (values != null)
			{
				result.AddRange(values.Select(fv => fv.Id));
			}
			// The shape of the result depends on how many matches there are: none gives 0, one
			// gives that int, and more give an int array. For example, "High" matching ids 4 and 9
			// gives {4, 9}, while "" with no named match gives just 0.
			if (result.Count == 0)
			{
				return 0;
			}
			else if (result.Count == 1)
			{
				return result[0];
			}
			else
			{
				return result.ToArray();
			}
		}
	}
}
