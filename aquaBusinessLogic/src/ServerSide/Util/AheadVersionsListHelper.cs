/*
 * Collects distinct, non-blank strings and returns them sorted by NaturalSortComparer. Empty and
 * whitespace-only values are dropped, and duplicates collapse in the set.
 */
using System.Collections.Generic;

using aqua.Utils;

namespace aqua.BusinessLogic.ServerSide.Util
{
	public class AheadVersionsListHelper
	{
		public AheadVersionsListHelper()
		{
		}

		private ISet<string> _Values = new HashSet<string>();

		public void AddValues(IEnumerable<string> _newValues)
		{
			foreach (var value in _newValues)
			{
				if (string.IsNullOrWhiteSpace(value)) continue;
				_Values.Add(value);
			}
		}

		public IList<string> GetSortedList()
		{
			var result = new List<string>();
			result.AddRange(_Values);

			IComparer<string> comparer = new NaturalSortComparer<string>();
			result.Sort(comparer);
			return result;
		}
	}
}
