using System;
using System.Collections.Generic;
using aqua.Dto.Tree;

namespace aqua.Dto.Dependencies
{
    [Serializable]
    public class GetDependencyHoldersResponse
    {
        public GetDependencyHoldersResponse() { }

        public GetDependencyHoldersResponse(Dictionary<int, IList<int>> _dependencyRootMap, Dictionary<int, IList<DependencyHolder>> _dependencyHoldersMap, Dictionary<int, int> _otherProjectsItemCounts)
        {
            DependencyRootMap = _dependencyRootMap;
            DependencyHoldersMap = _dependencyHoldersMap;
            OtherProjectsItemCounts = _otherProjectsItemCounts;
        }

        /// <summary>Holder id -> ids of the requested items it holds.</summary>
        public virtual Dictionary<int, IList<int>> DependencyRootMap { get; set; }
        /// <summary>Holder id -> its holder entries (one per held item).</summary>
        public virtual Dictionary<int, IList<DependencyHolder>> DependencyHoldersMap { get; set; }
        /// <summary>Project id -> number of holders in that other project.</summary>
        public virtual Dictionary<int, int> OtherProjectsItemCounts { get; set; }
    }
}
