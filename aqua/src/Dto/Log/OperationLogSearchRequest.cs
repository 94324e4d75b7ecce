/*
 * Carries the filter and paging criteria of an operation log search as optional properties, most
 * of them nullable.
 */
using System;

namespace aqua.Dto.Log
{
    [Serializable]
    public class OperationLogSearchRequest
    {
        /// <summary>Null values do not filter, except ProjectId (null: logs without project).</summary>
        public virtual int? ProjectId { get; set; }
        public virtual int? FolderId { get; set; }
        public virtual string FolderPath { get; set; }
        public virtual int? OperationUserId { get; set; }
        public virtual DateTime? DateFromUTC { get; set; }
        public virtual DateTime? DateToUTC { get; set; }
        public virtual string Category { get; set; }
        /// <summary>
        /// FirstResults and MaxResults set the paging window, and the search response carries the
        /// same two fields next to the count of all matches.
        /// </summary>
        public virtual int? FirstResults { get; set; }
        public virtual int? MaxResults { get; set; }
    }
}
