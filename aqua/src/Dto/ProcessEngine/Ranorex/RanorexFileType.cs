/*
 * Kinds of Ranorex project file a script file can be.
 */
using System;

namespace aqua.Dto.ProcessEngine.Ranorex
{
    [Serializable]
    public enum RanorexFileType
    {
        SourceCode,
        EmbeddedResource,
        IncludedInProject,
    }
}
