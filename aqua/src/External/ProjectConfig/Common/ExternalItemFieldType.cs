/*
 * Kinds of value an external item field holds, with Special set apart.
 */
using System;

namespace aqua.External.ProjectConfig.Common
{
    public enum ExternalItemFieldType
    {
        String = 0,
        Numeric = 1,
        DateTime = 2,
        Lookup = 3,

        Special = 100
    }
}
