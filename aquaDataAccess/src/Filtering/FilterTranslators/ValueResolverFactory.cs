/*
 * Chooses how a raw filter value is turned into a database value, based on the field's type. It
 * lazily creates the user, sprint and dictionary resolvers it needs. Each resolver is built at
 * most once per factory and then reused. The user and sprint resolvers, whose constructors query
 * the session, are built only when a filter touches such a field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Fields;
using aqua.Dto.Customization;

namespace aqua.DataAccess.Filtering.FilterTranslators
{
	public class ValueResolverFactory
	{
		private int _ProjectId;
		private ProjectTemplate _Template;
		
		UserPropertyValueResolver _UserProperty;		
		SprintPropertyValueResolver _SprintProperty;		
		DictionaryPropertyValueResolver _DictionaryProperty;

		public ValueResolverFactory(int _ProjectId, ProjectTemplate _template)
		{
			this._ProjectId = _ProjectId;
			_Template = _template;
		}
	
		public object GetValue(AbstractField field, object value)
		{
			// Cases are tested top to bottom, so the first matching type decides. Strings, dates,
			// decimals, ids and string lists pass through unchanged, and a null result marks the
			// value as not convertible.
			switch (field) {
				case FieldUser _:
					return UserProperty.GetValue(value as string);
				case FieldSprint _:
					return SprintProperty.GetValue(value as string);
				case FieldString _:
					return value;
				case FieldDictionary dict:
					return DictionaryProperty.GetValue(dict, value as string);
				case FieldDateTime _:
				case FieldDecimal _:
				case FieldId _:
					return value;
				case FieldFlag _:
					// A string flag becomes true only for "true" in any letter case, so "yes" or
					// "1" becomes false. Non-string values are kept as they are.
					if (value is string) {
						return value.ToString().Equals("true", System.StringComparison.OrdinalIgnoreCase);
					} else {
						return value;
					}
				case FieldUserMultiChoice _:
					return GetFieldUserMultiChoiceValue(value);
				case FieldDictionaryMultiChoice f:
					return GetFieldDictionaryMultiChoiceValue(value, f);
				case FieldStringList _:
					return value;
				default:
					return null;
			}
		}

		/// <summary>
		/// Takes values separated by "; ". Each value that resolves is mapped to its id and the ids
		/// are joined again. For example, "A; B" becomes "12; 15". When a name matches several
		/// values, each of their ids is added.
		/// </summary>
		private string GetFieldDictionaryMultiChoiceValue(object value, FieldDictionaryMultiChoice fieldDictionaryMultiChoice)
		{
			string stringValue = value as string;
			if (stringValue != null)
			{
				List<string> filterValues = new List<string>();
				foreach (string val in stringValue.Split(new string[] { "; " }, StringSplitOptions.RemoveEmptyEntries))
				{
					object filterValue = DictionaryProperty.GetValue(fieldDictionaryMultiChoice, val);
					if (filterValue is Array ids)
					{
						foreach (object id in ids)
							if (id != null)
								filterValues.Add(id.ToString());
					}
					else if (filterValue != null && !String.IsNullOrEmpty(val) && filterValue.ToString() != "0")
					{
						filterValues.Add(filterValue.ToString());
                    }
				}
				return String.Join("; ", filterValues);
			}
			else
			{
				// A non-string value, such as null, asks for the "no value" case. A plain 0 result
				// turns into null, which callers read as not convertible.
				var filterValue = DictionaryProperty.GetValue(fieldDictionaryMultiChoice, "");
				if (filterValue != null && filterValue.ToString() != "0")
					return filterValue.ToString();
				else
					return null;
			}
		}

		private string GetFieldUserMultiChoiceValue(object value)
		{
			string stringValue = (string)value;
			// Yields the user id as text; unknown or empty names give the unknown user's id.
			object filterValue = UserProperty.GetValue(stringValue);
			if (filterValue != null)
				return filterValue.ToString();
			else
				return null;
		}
		
		private UserPropertyValueResolver UserProperty
		{
			get
			{
				// Built on first use only, because its constructor queries the project's users.
				// The sprint and dictionary resolvers below follow the same pattern.
				if (_UserProperty == null)
				{
					_UserProperty = new UserPropertyValueResolver(_ProjectId);
				}
				return _UserProperty;
			}
		}

		private SprintPropertyValueResolver SprintProperty
		{
			get 
			{
				if (_SprintProperty == null)
				{
					_SprintProperty = new SprintPropertyValueResolver(_ProjectId);
				}
				return _SprintProperty;
			}
		}

		private DictionaryPropertyValueResolver DictionaryProperty
		{
			get 
			{
				if (_DictionaryProperty == null)
				{
					_DictionaryProperty = new DictionaryPropertyValueResolver(_Template);
				}
				return _DictionaryProperty;
			}
		}
				
	}
}
