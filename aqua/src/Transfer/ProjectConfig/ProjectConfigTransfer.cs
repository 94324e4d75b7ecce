using System;

namespace aqua.Transfer.ProjectConfig
{
    /// <summary>
    /// A project configuration as a client hands it to the server to create a project from it or to import it into a
    /// project. The code only passes it on (to ServerProjectTemplateManager); no line reads its content.
    /// </summary>
    [Serializable]
    public class ProjectConfigTransfer
    {
    }
}
