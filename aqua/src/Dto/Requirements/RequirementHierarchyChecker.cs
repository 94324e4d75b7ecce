using System;
using System.Collections.Generic;
using System.Linq;

namespace aqua.Dto.Requirements
{
    /// <summary>
    /// Checks a requirement subtree before it is saved.
    /// </summary>
    public static class RequirementHierarchyChecker
    {
        /// <summary>
        /// Throws RequirementHierarchyException (ParentRequirementUsedAsChildRequirement) if the
        /// root appears among its own subrequirements, a subrequirement appears twice, or following
        /// the parents of a subrequirement runs into a cycle instead of ending at the root or
        /// outside the subtree.
        /// </summary>
        public static void EnsureHierarchyConsistency(RequirementHierarchyInfo _root, IList<RequirementHierarchyInfo> _subrequirements)
        {
            List<RequirementHierarchyInfo> subs = (_subrequirements ?? new List<RequirementHierarchyInfo>()).ToList();
            if (subs.Any(s => s.Id == _root.Id && _root.Id != 0))
            {
                throw new RequirementHierarchyException(RequirementHierarchyExceptionType.ParentRequirementUsedAsChildRequirement);
            }
            if (subs.Where(s => s.Id != 0).GroupBy(s => s.Id).Any(g => g.Count() > 1))
            {
                throw new RequirementHierarchyException(RequirementHierarchyExceptionType.ParentRequirementUsedAsChildRequirement);
            }
            Dictionary<int, int> parents = subs.Where(s => s.Id != 0).ToDictionary(s => s.Id, s => s.ParentId);
            foreach (RequirementHierarchyInfo sub in subs)
            {
                HashSet<int> seen = new HashSet<int> { sub.Id };
                int parent = sub.ParentId;
                while (parent != 0 && parent != _root.Id && parents.ContainsKey(parent))
                {
                    if (!seen.Add(parent))
                    {
                        throw new RequirementHierarchyException(RequirementHierarchyExceptionType.ParentRequirementUsedAsChildRequirement);
                    }
                    parent = parents[parent];
                }
            }
        }
    }
}
