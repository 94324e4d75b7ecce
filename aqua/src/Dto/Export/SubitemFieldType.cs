using System;

namespace aqua.Dto.Export
{
    [Serializable]
    public enum SubitemFieldType
    {
        /// <summary>How a sub item column is written: a property value, rich text (file in the archive) or the name of a dependent test case.</summary>
        Default,
        Rtf,
        DependencyTestCaseName,
    }
}
