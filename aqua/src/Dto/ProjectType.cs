using System;

namespace aqua.Dto
{
    /// <summary>
    /// Kind of a project (native or connected to an external system).
    /// </summary>
    [Serializable]
    public enum ProjectType
    {
        ProjectTypeContent,
    }
}
