using System;
using System.Collections.Generic;

namespace aqua.Dto.TestCases
{
    /// <summary>
    /// Per test case, the related test cases the user may see, and how many exist in all.
    /// </summary>
    [Serializable]
    public class GetRelatedTestCasesResponse
    {
        public GetRelatedTestCasesResponse()
        {
        }

        public GetRelatedTestCasesResponse(IDictionary<int, IList<aquaThinBaseObject>> _relatedTestCases, int _totalExisting)
        {
            RelatedTestCases = _relatedTestCases;
            TotalExisting = _totalExisting;
        }

        public virtual IDictionary<int, IList<aquaThinBaseObject>> RelatedTestCases { get; set; }

        /// <summary>
        /// Number of related test cases, also those the user may not see.
        /// </summary>
        public virtual int TotalExisting { get; set; }
    }
}
