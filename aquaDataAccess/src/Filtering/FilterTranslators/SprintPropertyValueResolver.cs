/*
 * Resolves a sprint name to its id within one project for filtering. The constructor loads the
 * project's sprints once and splits them by recycle-bin state. Lookups then run only in memory,
 * preferring live sprints over deleted ones.
 */
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using aqua.Dto;
using aqua.Dto.Agile;
using aqua.LazyLoadSupport;

namespace aqua.DataAccess.Filtering.FilterTranslators
{
	public class SprintPropertyValueResolver
	{
		private IList<Sprint> _DeletedSprints;
		private IList<Sprint> _NonDeletedSprints;

		public SprintPropertyValueResolver(int _projectId)
		{
			ISession session = NHibernateHelper.GetCurrentSession();

			List<Sprint> sprints = new List<Sprint>();
			IDictionary<int, IList<Sprint>> sprintList = AgileDataManager.GetSprintsForMultipleProjects(new int[] { _projectId }, true);

			if (sprintList.ContainsKey(_projectId))
				foreach (var spr in sprintList[_projectId])
				{
					// Lazy-load proxies are evicted from the session and fetched again by id, so
					// the stored lists hold the objects returned by session.Get.
					if (spr is ILazyLoadProxy)
					{
						session.Evict(spr);
						sprints.Add(session.Get<Sprint>(spr.Id));
					}
					else
						sprints.Add(spr);
				}
			_DeletedSprints = sprints.Where(sprint => sprint.InRecycleBin).ToList();
			_NonDeletedSprints = sprints.Where(sprint => !sprint.InRecycleBin).ToList();
		}

		public object GetValue(string _sprintName)
		{
			
			// A live sprint wins over a deleted one with the same name, and a name matching
			// neither gives -1.
			Sprint sprint = _NonDeletedSprints.FirstOrDefault(spr => spr.Name == _sprintName);
			if (sprint != null)
			{
				return sprint.Id;
			}
			sprint = _DeletedSprints.FirstOrDefault(spr => spr.Name == _sprintName);
			if (sprint != null)
			{
				return sprint.Id;
			}
			return -1;
		}
	}
}
