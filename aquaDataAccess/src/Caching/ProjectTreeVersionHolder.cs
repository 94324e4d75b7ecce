using System;
using aqua.Dto.Tree;

namespace aqua.DataAccess.Caching
{
    /// <summary>
    /// Serves as a structure to hold a ProjectTree and it's version at the same time. This is a requirement for version pre-loading methods
    /// as cache is filled. 
    /// </summary>
    public class ProjectTreeVersionHolder
    {
        public ProjectTree ProjectTree;
        public ProjectTree ProjectTreeWithoutFolders;
        public int Version;

        public ProjectTreeVersionHolder(ProjectTree _projectTree, int _version)
        {
            ProjectTree = _projectTree;
            // The copy is taken before folders are cleared so that ProjectTree keeps its folders;
            // setting them to null on the shared instance would strip both fields.
            ProjectTreeWithoutFolders = _projectTree.GetCopy();
            ProjectTreeWithoutFolders.ProjectFolders = null;
            Version = _version;
        }
    }
}
