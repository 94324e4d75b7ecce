using System;
using System.Collections.Generic;

namespace aqua.Dto.Log
{
    [Serializable]
    public class OperationLogSearchResponse
    {
        public virtual IList<OperationLog> Entries { get; set; }
        /// <summary>Number of all matches, not only of this page.</summary>
        public virtual int Count { get; set; }
        public virtual int? FirstResults { get; set; }
        public virtual int? MaxResults { get; set; }
    }
}
