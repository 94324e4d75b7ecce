using System;
using System.Collections.Generic;

namespace aqua.Dto.FolderCaching
{
    [Serializable]
    public class GetBaseObjectsPlainTextDescriptionsResponse
    {
        /// <summary>Item id -> plain text of its description.</summary>
        public virtual IDictionary<int, string> PlainTextDescriptions { get; set; } = new Dictionary<int, string>();
    }
}
