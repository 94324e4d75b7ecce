using System;
using System.Collections.Generic;
using aqua.Dto;
using aqua.Dto.Requirements;
using NHibernate;
using System.Linq;
using aqua.DataAccess.Util;
using NHibernate.Criterion;

namespace aqua.DataAccess
{
	/// <summary>
	/// Static data access for requirements; every method works on the session returned by
	/// NHibernateHelper.GetCurrentSession, so callers must have one open.
	/// </summary>
	public class RequirementDataManager
	{
		private RequirementDataManager()
		{
		}

        /// <summary>
        /// Returns null when no requirement has this id. Owner and AssignedTo are fetched in the
        /// same query.
        /// </summary>
        public static Requirement GetRequirementById(int _id)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            Requirement requirement = session
                .CreateCriteria(typeof(Requirement))
                .Add(NHibernate.Criterion.Restrictions.Eq("Id", _id))
                .Fetch(SelectMode.Fetch, "Owner")
                .Fetch(SelectMode.Fetch, "AssignedTo")
                .UniqueResult<Requirement>();

            // do not remove - this is just a hack replacing the invisible "Owner" association.
            if (requirement != null && requirement is RequirementLazyLoadProxy)
            {
                // Evicting the proxy makes the recursive call load a real Requirement instead of
                // the cached lazy proxy; without the evict the same proxy would come back and the
                // recursion would not end.
                session.Evict(requirement);
                return GetRequirementById(_id);
            }

            if (requirement != null)
            {
                // We need to read the attached mindmap datas manually because the column is inserted
                // into the inheritance table instead of the subclasses' tables.
                MindMapDataManager.InitializeMindMaps(requirement);
            }
            return requirement;
        }

		public static IList<Requirement> GetAllSubrequirements(int _parentRequirementId)
		{
			List<Requirement> requirements = new List<Requirement>();

			// Each id costs its own query, so a subtree of n requirements issues n + 1 or more
			// round trips.
			foreach (int requirementId in GetAllSubrequirementsIds(_parentRequirementId))
				requirements.Add(GetRequirementById(requirementId));

			return requirements;
		}

		/// <summary>
		/// [Experimental]
		/// This method is provided in order to support "lazy tree loading" in the GUI:
		/// it strives to fill a grid with supplementary elements when the assignment
		/// of those elements to the parent object is ambiguous.
		/// </summary>
		/// <param name="_requirementId">the requirement element which could not be assigned to the tree</param>
		/// <returns>the requirement element, its parent, and all other direct children of the parent in the (single) result set</returns>
		public static IList<RequirementsTreeElement> GetRequirementsTopLevelTree(int _requirementId)
		{
			List<RequirementsTreeElement> requirements = new List<RequirementsTreeElement>();

			// The parent passed on is the topmost ancestor, not the direct parent, so the result
			// holds the whole tree below that root.
			int parentId = FindTopRequirement(_requirementId);

			requirements.Add(GetRequirementsTreeElement(parentId));

			// Ids come depth first, each parent before its own children, as built by
			// GetAllSubrequirementsIds.
			foreach (int childrenId in GetAllSubrequirementsIds(parentId))
			{
				requirements.Add(GetRequirementsTreeElement(childrenId));
			}

			return requirements;
		}

		/// <summary>
		/// This method fetches the full hierarchy recursively from a requirement to its highest topmost parent (or itself if it does not have a parent).
		/// It is needed by the tree deep search. 
		/// </summary>
		public static IList<RequirementsTreeElement> GetRequirementsPathToTopLevel(int _requirementId)
		{
			List<RequirementsTreeElement> requirements = new List<RequirementsTreeElement>();

			int lastParentId = _requirementId;
			// A ParentId of 0 marks the root, so the list runs from the given requirement up to
			// the root, with the root last.
			while(lastParentId != 0)
			{
				// An id that matches no row makes the lookup return null, and the next line then
				// throws.
				RequirementsTreeElement requirement = GetRequirementsTreeElement(lastParentId);
				requirements.Add(requirement);
				lastParentId = requirement.ParentId;
			}
			return requirements;
		}

		/// <summary>
		/// Depth-first recursion over non-recycled children. For a parent 1 with children 2 and 3,
		/// where 2 has child 4, the result is 2, 4, 3. Recursion depth equals tree depth.
		/// </summary>
		public static IList<int> GetAllSubrequirementsIds(int _parentRequirementId)
		{
			List<int> result = new List<int>();

			foreach (int subrequirementId in GetDirectSubrequirementsIds(_parentRequirementId))
			{
				result.Add(subrequirementId);
				result.AddRange(GetAllSubrequirementsIds(subrequirementId));
			}

			return result;
		}

		public static IList<int> GetDirectSubrequirementsIds(int _parentRequirementId)
		{
			IQuery query = NHibernateHelper.GetCurrentSession()
                .CreateQuery("select requirement.Id from Requirement requirement where requirement.Parent.Id=:ParentId and requirement.InRecycleBin=:InRecycleBin order by requirement.ChildPosition");
			query.SetParameter<int>("ParentId", _parentRequirementId);
			query.SetParameter<bool>("InRecycleBin", false);
			return query.List<int>();
		}

		/// <summary>
		/// This resolves tree differences by querying a partial tree which contains the requirement element
		/// </summary>
		/// <param name="_requirementId">id of single requirement element to query</param>
		/// <returns>an array of objects, which is equivalent to a requirement, describing one element inside a tree structure</returns>
		private static RequirementsTreeElement GetRequirementsTreeElement(int _requirementId)
		{
			IQuery query = NHibernateHelper.GetCurrentSession()
                .CreateQuery("select new RequirementsTreeElement(req.Id, req.Name, req.Parent.Id, req.ChildPosition) from Requirement req where req.Id = :Id");
			query.SetParameter<int>("Id", _requirementId);
			// Returns null when the id does not exist.
			return query.UniqueResult<RequirementsTreeElement>();
		}

        /// <summary>
		/// This method takes the parameter requirementId and returns the top level requirement
		/// </summary>
		/// <param name="_requirementId">id of requirement, whose parents should be queried recursively</param>
		/// <returns>the id of the first element in the requirements tree (which has no parent)</returns>
		private static int FindTopRequirement(int _requirementId)
		{
			ISession session = NHibernateHelper.GetCurrentSession();

			int parentId = _requirementId;

			while (true)
			{
				IQuery query = session.CreateQuery("select req.Parent.Id from Requirement req where req.Id = :Id");
				query.SetParameter<int>("Id", parentId);
				// A missing parent is read as 0; this is the same convention that
				// GetRequirementsPathToTopLevel relies on.
				int requirementParentId = query.UniqueResult<int>();
				if (requirementParentId == 0)
				{
					break;
				}
				else
				{
					parentId = requirementParentId;
				}
			}
			return parentId;
		}

		/// <summary>
		/// This method is used by the custom business logic defined in RequirementValidator, AddDirectChild.
		/// It recalculates the Hierarchystatus of a requirement for which a child has just been added.
		/// This is necessary, because these two queries:
		/// 
		/// Requirement requirement = new Requirement();
		/// parent.AddDirectChild(requirement);
		/// session.Save(requirement);
		/// 
		/// flush the parent requirement to the database (i.e. the HierarchyStatus is set to something new), 
		/// however the new object is still not in the database because it has not been flushed yet. Therefore 
		/// a query to the respective database will give as a result "the parent has no children". Since this
		/// is due to the ORM layer rather than to the persistence layer, NHHibernate will not consider this
		/// as a violation of data consistency.
		/// </summary>
		/// <param name="_requirementId"></param>
		public static void RecalculateRequirementHierarchyStatus(int _requirementId)
		{
			// Children are counted from the database first; this happens before the status row is
			// read.
			int childrenCount = GetDirectSubrequirementsIds(_requirementId).Count;

			ISession session = NHibernateHelper.GetCurrentSession();

			// Native SQL is used so the stored status and parent are read from the table, not from
			// objects held in the session.
			string strQuery = @" SELECT baseObject.HierarchyStatus, requirement.ParentId " +
				" FROM Requirement requirement, BaseObject baseObject " +
				" where requirement.id = baseObject.id " +
				" and requirement.id=:Id ";

			ISQLQuery query = session.CreateSQLQuery(strQuery);
			query.SetParameter<int>("Id", _requirementId);
			object[] result = query.UniqueResult<object[]>();

			// An unknown id is ignored without an error.
			if (result == null)
				return;

			HierarchyStatus status = (HierarchyStatus)(result[0] == null ? HierarchyStatus.Unknown : 
                Enum.Parse(typeof(HierarchyStatus), result[0].ToString()));

			int? parentId = result[1] == null ? (int?)null : int.Parse(result[1].ToString());

			// With neither a parent nor children the status stays Unknown.
			HierarchyStatus newStatus = HierarchyStatus.Unknown;

			if (parentId.HasValue && childrenCount > 0)
				newStatus = HierarchyStatus.HasChildrenAndParent;
			else if (parentId.HasValue && childrenCount == 0)
				newStatus = HierarchyStatus.HasParent;
			else if (!parentId.HasValue && childrenCount > 0)
				newStatus = HierarchyStatus.HasChildren;

			if (newStatus != status)
			{
				// The HierarchyStatus must be updated manually, because of the reason explained in this method's
				// summary. We execute a DML query, which removes the row from the NHibernate's second level cache

				string strUpdate = "update BaseObject set HierarchyStatus=:NewStatus, OperationNumber=OperationNumber+1 where Id=:Id";
				ISQLQuery updateQuery = session.CreateSQLQuery(strUpdate);
				updateQuery.SetParameter<HierarchyStatus>("NewStatus", newStatus);
				updateQuery.SetParameter<int>("Id", _requirementId);
				int count = updateQuery.ExecuteUpdate();

				// Any count other than 1 means the id did not match exactly one BaseObject row.
				if (count != 1)
					throw new InvalidOperationException("expected to update 1 record, but updated " + count);
			}
		}
		
		public static int GetLastChildPosition(int _parentRequirementId)
		{
			IQuery query = NHibernateHelper.GetCurrentSession()
                .CreateQuery("select max(req.ChildPosition) from Requirement req where req.Parent.Id=:parentId");
			query.SetParameter<int>("parentId", _parentRequirementId);
			object pos = query.UniqueResult();
			// A parent with no children gives -1, so the next position at max plus 1 starts at 0.
			if (pos == null)
				return -1;
			else
				return (int)pos;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="_requirementId"></param>
		/// <returns>0, if the requirement has no parent</returns>
		public static int GetParentRequirementId(int _requirementId)
		{
			IQuery query = NHibernateHelper.GetCurrentSession().CreateQuery("select req.Parent.Id from Requirement req where req.Id = :Id");
			query.SetParameter<int>("Id", _requirementId);
			return query.UniqueResult<int>();
		}
		
		public static IList<Requirement> GetRequirementByIds(IList<int> _toFetch)
		{
			ISession session = NHibernateHelper.GetCurrentSession();

			// The ids are passed to InClauseHelper.RetrieveWithInClause in partial lists, each
			// fetched with its own IN query. Results are not returned in input order.
			return
				InClauseHelper.RetrieveWithInClause(_toFetch,
					(IList<int> partialIds) =>
					{
						return session.CreateCriteria(typeof(Requirement))
							.Add(Restrictions.In("Id", new List<int>(partialIds).ToArray()))
							.List<Requirement>();
					});
		}
	}
}
