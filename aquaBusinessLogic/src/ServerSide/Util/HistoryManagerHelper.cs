/*
 * Builds history entries for list changes by turning each element into a text description through
 * a delegate supplied by the caller. The Add methods attach an entry to a HistoryEntry, while the
 * Calculate methods only build it and return null for a null or empty list.
 */
using System.Collections.Generic;
using aqua.Dto;
using aqua.Dto.History;
using aqua.Dto.History.Elements;

namespace aqua.BusinessLogic.ServerSide.Util
{
	internal static class HistoryManagerHelper
	{
		public delegate string ElementDescriptor<T>(T t) where T : class;
		public delegate string ElementIdentifier<T>(T t) where T : class;

		public static void AddHistoryListValuesChangedEntry<T>(this HistoryEntry _historyEntry, IList<T> _elements, HistoryListValuesChangedType _type, ElementDescriptor<T> _elementDescriptor, string _attributeName) where T : class
		{
			var historyListValuesChanged = CalculateHistoryListValuesChangedEntry(_elements, _type, _elementDescriptor, _attributeName);
			// A null result means there were no elements, so nothing is recorded.
			if (historyListValuesChanged != null)
			{
				_historyEntry.ChangedElements.Add(historyListValuesChanged);
			}
		}

		public static void AddHistoryListValuesChangedEntryRearrangedElements<T>(HistoryEntry _historyEntry, HistoryListValuesChangedType _type, string _attributeName) where T : class
		{
			// Records the change with an empty element list, so only the change type and the
			// attribute name carry information.
			var historyListValuesChanged = new HistoryListValuesChanged(new List<string>(), _type, _attributeName);
			_historyEntry.ChangedElements.Add(historyListValuesChanged);
		}

		public static HistoryListValuesChanged CalculateHistoryListValuesChangedEntry<T>(IList<T> _elements, HistoryListValuesChangedType _type, ElementDescriptor<T> _elementDescriptor, string _attributeName) where T : class
		{
			if (_elements != null && _elements.Count > 0)
			{
				var elementList = new List<string>();
				foreach (var element in _elements)
				{
					elementList.Add(_elementDescriptor(element));
				}
				return new HistoryListValuesChanged(elementList, _type, _attributeName);
			}
			return null;
		}
		/// <summary>
		/// Like the overload without identifier, but elements whose descriptions coincide are told
		/// apart by their identifier ("name [id]").
		/// </summary>
		public static HistoryListValuesChanged CalculateHistoryListValuesChangedEntry<T>(IList<T> _elements, HistoryListValuesChangedType _type, ElementDescriptor<T> _elementDescriptor, string _attributeName, ElementIdentifier<T> _elementIdentifier) where T : class
		{
			if (_elements != null && _elements.Count > 0)
			{
				// All descriptions are computed up front so that each one can be checked against
				// the full list for duplicates.
				var descriptions = new List<string>();
				foreach (var element in _elements)
				{
					descriptions.Add(_elementDescriptor(element));
				}
				var elementList = new List<string>();
				for (int i = 0; i < _elements.Count; i++)
				{
					string description = descriptions[i];
					// Counts how often this description occurs among all of them. For example,
					// descriptions A, B, A with ids 1, 2, 3 give "A [1]", "B", "A [3]".
					bool ambiguous = descriptions.FindAll(d => d == description).Count > 1;
					elementList.Add(ambiguous ? description + " [" + _elementIdentifier(_elements[i]) + "]" : description);
				}
				return new HistoryListValuesChanged(elementList, _type, _attributeName);
			}
			return null;
		}
	}
}
