/*
 * Request naming a project and the item ids whose dependent items are wanted.
 */
using System;
using System.Collections.Generic;

namespace aqua.Dto.Dependencies
{
    [Serializable]
    public class GetDependentObjectsRequest
    {
        public virtual int ProjectId { get; set; }
        public virtual IList<int> IdList { get; set; }
    }
}
