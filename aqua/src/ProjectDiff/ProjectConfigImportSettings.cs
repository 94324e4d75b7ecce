using System;

namespace aqua.ProjectDiff
{
    /// <summary>
    /// How a project configuration is imported. The code only passes it on (to ServerProjectTemplateManager); no
    /// line reads its content.
    /// </summary>
    [Serializable]
    public class ProjectConfigImportSettings
    {
    }
}
