/*
 * Answer to a dependent-objects request: the requested items keyed by id, the full dependent
 * items, and the holder maps and other-project counts shaped like those of
 * GetDependencyHoldersResponse.
 */
using System;
using System.Collections.Generic;

namespace aqua.Dto.Dependencies
{
    [Serializable]
    public class GetDependentObjectsResponse
    {
        /// <summary>
        /// Leaves all five properties null.
        /// </summary>
        public GetDependentObjectsResponse() { }

        /// <summary>
        /// Stores the given collections by reference without copying, so later changes to them show
        /// through this response.
        /// </summary>
        public GetDependentObjectsResponse(Dictionary<int, aquaThinBaseObject> _requestedObjects, List<aquaBaseObject> _dependentObjects, Dictionary<int, IList<int>> _dependencyRootMap, Dictionary<int, IList<DependencyHolder>> _dependencyHoldersMap, Dictionary<int, int> _otherProjectsItemCounts)
        {
            RequestedObjects = _requestedObjects;
            DependentObjects = _dependentObjects;
            DependencyRootMap = _dependencyRootMap;
            DependencyHoldersMap = _dependencyHoldersMap;
            OtherProjectsItemCounts = _otherProjectsItemCounts;
        }

        public virtual Dictionary<int, aquaThinBaseObject> RequestedObjects { get; set; }
        public virtual List<aquaBaseObject> DependentObjects { get; set; }
        public virtual Dictionary<int, IList<int>> DependencyRootMap { get; set; }
        public virtual Dictionary<int, IList<DependencyHolder>> DependencyHoldersMap { get; set; }
        public virtual Dictionary<int, int> OtherProjectsItemCounts { get; set; }
    }
}
