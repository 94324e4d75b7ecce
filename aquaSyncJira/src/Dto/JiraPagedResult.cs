/*
 * Generic page of values with startAt, maxResults and total, plus two separate end-of-list flags,
 * isLast and last.
 */
using System.Collections.Generic;

namespace aqua.SyncJira.Dto
{
	public class JiraPagedResult<T>
	{
		public int startAt { get; set; }

		public int maxResults { get; set; }

		public int total { get; set; }

		public bool isLast { get; set; }

		public bool last { get; set; }

		public List<T> values { get; set; }
	}
}
