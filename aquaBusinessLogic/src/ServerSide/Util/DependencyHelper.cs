using System.Linq;
using aqua.Dto.Relations;
using NHibernate;
using NHibernate.Linq;

using aqua.Dto;
using aqua.Dto.Requirements;
using aqua.Dto.Interfaces;

namespace aqua.BusinessLogic.ServerSide.Util
{
	public class DependencyHelper
	{
		private readonly ISession _session;

		public DependencyHelper(ISession session)
		{
			_session = session;
		}

		/// <summary>
		/// For an item in the recycle bin, any dependency counts. Otherwise only dependencies whose
		/// other side is not in the recycle bin count. Relation.SourceId is a string and is
		/// compared with the id's text form.
		/// </summary>
		public bool CalculateHasDependencyForObject(IaquaThinBaseObject _item)
		{
			var hasDependency = false;
			if (_item.InRecycleBin)
			{
				//check if this item is contained in a non deleted dependency list
				hasDependency = _session.Query<Dependency>().Any(d => d.ItemA.Id == _item.Id || d.ItemB.Id == _item.Id);
				if (!hasDependency)
				{
					//check if this item is contained in a non deleted relation list
					hasDependency = _session.Query<Relation>().Any(r => r.SourceId == _item.Id.ToString());
				}
			}
			else
			{
				//check if this item is contained in a deleted dependency list from a deleted object and a non deleted list from a non deleted object
				hasDependency = _session.Query<Dependency>().Any(d => d.ItemA.Id == _item.Id && !d.ItemB.InRecycleBin);
				if (!hasDependency)
				{
					/*
					 * CaSe:
					 * Requirement A is in the recycle bin and has Dependency to a valid Requirement B.
					 * Requirement B does not have dependencies and will show no Dependency in Workview and Reqview
					 * Solution: Second check if Requirement B is listed in a dependency to a valid Requirement A (or other objectType as well)
					 */
					hasDependency = _session.Query<Dependency>().Any(d => d.ItemB.Id == _item.Id && !d.ItemA.InRecycleBin);
				}
				if (!hasDependency)
				{
					//check if this item is contained in a non deleted relation list
					hasDependency = _session.Query<Relation>().Any(r => r.SourceId == _item.Id.ToString());
				}
			}

			return hasDependency;
		}

		/// <summary>
		/// Same checks as the branch for items not in the recycle bin in
		/// CalculateHasDependencyForObject; the item's own recycle bin state is not read.
		/// </summary>
		public bool CalculateHasDependencyOnObjectSave(int _itemId)
		{
			//check if this item is contained in a deleted dependency list from a deleted object and a non deleted list from a non deleted object
			var hasDependency = _session.Query<Dependency>().Any(d => d.ItemA.Id == _itemId && !d.ItemB.InRecycleBin);
			if (!hasDependency)
			{
				/*
				 * CaSe:
				 * Requirement A is in the recycle bin and has Dependency to a valid Requirement B.
				 * Requirement B does not have dependencies and will show no Dependency in Workview and Reqview
				 * Solution: Second check if Requirement B is listed in a dependency to a valid Requirement A (or other objectType as well)
				 */
				hasDependency = _session.Query<Dependency>().Any(d => d.ItemB.Id == _itemId && !d.ItemA.InRecycleBin);
			}
			if (!hasDependency)
			{
				//check if this item is contained in a non deleted relation list
				hasDependency = _session.Query<Relation>().Any(r => r.SourceId == _itemId.ToString());
			}

			return hasDependency;
		}

		/// <summary>
		/// An item is covered when it is linked in either direction to a TestIssue or TestSpecSpan
		/// that is not in the recycle bin.
		/// </summary>
		public bool CalculateHasTestCoverage(int _itemId)
		{
			return _session.Query<Dependency>().Any(p => (p.ItemA.Id == _itemId
				&& (p.ItemB.ObjectType == ObjectType.TestIssue || p.ItemB.ObjectType == ObjectType.TestSpecSpan) && !p.ItemB.InRecycleBin) || (p.ItemB.Id == _itemId
				&& (p.ItemA.ObjectType == ObjectType.TestIssue || p.ItemA.ObjectType == ObjectType.TestSpecSpan) && !p.ItemA.InRecycleBin));
		}

		public void UpdateDependentRequirementsHasTestCoverage(Dependency dependency)
		{
			//only for Requirements - and check also for the otherObjectTypes - Trace test issues to requirements for each change
			var itemsToVerifyRequirementCoverage = new[] { dependency.ItemA, dependency.ItemB };
			foreach (var item in itemsToVerifyRequirementCoverage)
			{
				if (item.ObjectType == ObjectType.Requirement)
				{
					// Coverage is recomputed by query rather than adjusted, so it reflects
					// whatever dependencies the query can see at this point.
					bool hasTestCoverage = CalculateHasTestCoverage(item.Id);

					// Update hasTestCoverage
					_session.Query<aquaBaseObject>()
						.Where(r => r.Id == item.Id)
						.UpdateBuilder()
						.Set(r => ((Requirement)r).HasTestCoverage, (_) => hasTestCoverage)
						.Update();

					// If hasTestCoverage, it is gurenteed to have dependency
					if (hasTestCoverage)
					{
						// HasDependency is only ever raised here. Losing coverage does not clear
						// it, because other links may remain.
						item.HasDependency = true;
					}
				}
			}
		}
	}
}
