/*
 * Returns the found items; the list constructor keeps the given list itself, and the parameterless
 * one leaves Items null.
 */
using System;
using System.Collections.Generic;

namespace aqua.Dto.Dynamic
{
    [Serializable]
    public class GetItemBrowserItemsResponse
    {
        public GetItemBrowserItemsResponse() { }

        public GetItemBrowserItemsResponse(List<aquaBaseObject> _items)
        {
            Items = _items;
        }

        public virtual List<aquaBaseObject> Items { get; set; }
    }
}
