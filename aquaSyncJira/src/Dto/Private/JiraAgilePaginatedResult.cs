/*
 * Generic page of values with startAt, maxResults and an isLast flag, but no total.
 */
using System.Collections.Generic;

namespace aqua.SyncJira.Dto.Private
{
	public class JiraAgilePaginatedResult<T>
	{
		public int maxResults { get; set; }

		public int startAt { get; set; }

		public bool isLast { get; set; }

		public List<T> values { get; set; }
	}
}
