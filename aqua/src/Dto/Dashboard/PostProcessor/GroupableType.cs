/*
 * The kind of grouping that GetGroupableProperty picks for a property.
 */
using System;

namespace aqua.Dto.Dashboard.PostProcessor
{
    [Serializable]
    public enum GroupableType
    {
        Simple,
        DateTime,
        Component,
        User,
    }
}
