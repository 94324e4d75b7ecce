/*
 * Asks for items by id, type and extended version, optionally with their text.
 */
using System;
using System.Collections.Generic;

namespace aqua.Dto.Dynamic
{
    [Serializable]
    public class GetItemBrowserItemsRequest
    {
        public virtual IList<IdExtendedVersionObjectTypeHolder> Holders { get; set; }
        public virtual bool FetchText { get; set; }
    }
}
