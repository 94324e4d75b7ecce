using System;

namespace aqua.Dto.Tree
{
    /// <summary>
    /// Parts of a project that are loaded or sent separately; combined as flags.
    /// </summary>
    [Serializable]
    [Flags]
    public enum ProjectContainers
    {
        None = 0,
        ProjectTree = 1,
        ProjectSubTemplates = 2,
        ProjectUsers = 4,
        ProjectTemplate = 8,
        CompleteProjectTemplate = 16,
        Classes = ProjectTree | ProjectSubTemplates | ProjectTemplate,
        Folders = 64,
        ProjectContainer_None = None,
    }
}
